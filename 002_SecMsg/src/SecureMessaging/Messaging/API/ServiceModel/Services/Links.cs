/*
 * Starts a chunked hash calculation. The client posts the total byte length, and the response
 * returns a HashToken that identifies the calculation, a TotalBytesLength value and the list of
 * HashCalculationChunk ranges that the data is split into.
 */
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using SecureMessaging.Messaging.API.ServiceModel.Entities;

namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    #region PreCreateHashCalculation

    [Route("/v1/hash", "POST")]
    [DataContract]
    public class PreCreateHashCalculation : IReturn<PreCreateHashCalculationResponse>
    {
        /// <summary>
        /// A long, so inputs larger than two gigabytes still fit.
        /// </summary>
        [DataMember]
        public virtual long TotalBytesLength { get; set; }
    }

    [DataContract]
    public class PreCreateHashCalculationResponse
    {
        public PreCreateHashCalculationResponse()
        {
            // Chunks starts empty, so a response built without any ranges still enumerates cleanly
            // instead of throwing on null.
            Chunks = new List<HashCalculationChunk>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }

        [DataMember]
        public virtual Guid HashToken { get; set; }

        [DataMember]
        public virtual long TotalBytesLength { get; set; }

        [DataMember]
        public virtual List<HashCalculationChunk> Chunks { get; set; }
    }  
    
    #endregion
}
