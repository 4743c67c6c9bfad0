/*
 * Declares the GET request for the signatures recorded on an attachment, keyed by the GUID in its
 * route, and the response that carries them as a Signature list with ResponseStatus.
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
    /// The signers' answers on a document sent for approval.
    /// </summary>
    [Route("/v1/attachments/{AttachmentGuid}/signatures", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class GetSignatures
        : IReturn<GetSignaturesResponse>
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class GetSignaturesResponse
        : ISecureMessagingResponse
    {
        /// <summary>
        /// Signatures is never null after construction, so an attachment with no answers yields an
        /// empty list.
        /// </summary>
        public GetSignaturesResponse()
        {
            Signatures = new List<Signature>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<Signature> Signatures { get; set; }
    }
}
