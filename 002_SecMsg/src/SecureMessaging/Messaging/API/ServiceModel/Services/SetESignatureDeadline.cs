using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Sets the date by which a document is to be signed; null removes it.
    /// </summary>
    [Route("/v1/attachments/{AttachmentGuid}/deadline", "PUT")]
    [DataContract]
    [ComVisible(false)]
    public class SetESignatureDeadline
        : IReturn<SetESignatureDeadlineResponse>
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
        [DataMember]
        public virtual DateTime? ESignatureDeadline { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class SetESignatureDeadlineResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
