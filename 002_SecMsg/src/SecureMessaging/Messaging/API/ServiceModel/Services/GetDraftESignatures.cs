/*
 * Declares the GET request that reads, by attachment GUID, the signature fields drafted on a
 * document, and the response that returns them as SignatureDraft entries alongside ResponseStatus.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;
using SecureMessaging.Messaging.API.ServiceModel.Entities;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// The signature fields placed on a draft's document in the design step, per signer.
    /// </summary>
    [Route("/v1/attachments/{AttachmentGuid}/signatures/draft", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class GetDraftESignatures
        : IReturn<GetDraftESignaturesResponse>
    {
        /// <summary>
        /// Filled from the {AttachmentGuid} segment of the route.
        /// </summary>
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class GetDraftESignaturesResponse
        : ISecureMessagingResponse
    {
        /// <summary>
        /// Signatures starts empty, so a document with no drafted fields yields an empty list
        /// rather than null.
        /// </summary>
        public GetDraftESignaturesResponse()
        {
            Signatures = new List<SignatureDraft>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<SignatureDraft> Signatures { get; set; }
    }
}
