/*
 * DELETE contract that removes an attachment from a message. Both Guids come from route segments
 * with matching names, and the same type is bound to the unversioned and the /v1 paths. The
 * response exposes only ResponseStatus.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/messages/{MessageGuid}/attachments/{AttachmentGuid}", "DELETE")]
    [Route("/v1/messages/{MessageGuid}/attachments/{AttachmentGuid}", "DELETE")]
    [DataContract]
    [ComVisible(false)]
    public class RemoveAttachment
        : IReturn<RemoveAttachmentResponse>
    {
        [DataMember]
        public virtual Guid MessageGuid { get; set; }
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
    }

    [ComVisible(false)]
    public class RemoveAttachmentResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
