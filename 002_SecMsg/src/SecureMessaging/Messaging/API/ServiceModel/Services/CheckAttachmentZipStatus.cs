/*
 * Contracts for polling a zip job started by CreateAttachmentZip. The request puts the ZipFileGuid
 * from that job's response into the route, and the answer gives a status text and a percentage.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// How far the zipping has come; the zip is ready at PercentComplete 100.
    /// </summary>
    [Route("/v1/attachments/zip/{ZipFileGuid}/status", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class CheckAttachmentZipStatus
        : IReturn<CheckAttachmentZipStatusResponse>
    {
        [DataMember]
        public virtual Guid ZipFileGuid { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class CheckAttachmentZipStatusResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Free text; no enum here fixes its values.
        /// </summary>
        [DataMember]
        public virtual string Status { get; set; }
        [DataMember]
        public virtual int PercentComplete { get; set; }
    }
}
