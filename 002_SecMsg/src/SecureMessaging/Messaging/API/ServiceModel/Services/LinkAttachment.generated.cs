/*
 * PUT contract that links an attachment to a message. Both Guids appear as route variables, so
 * ServiceStack fills MessageGuid and AttachmentGuid from the URL segments of the same names. The
 * response carries only ResponseStatus.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/messages/{MessageGuid}/attachments/{AttachmentGuid}/link", "PUT")]
    [Route("/v1/messages/{MessageGuid}/attachments/{AttachmentGuid}/link", "PUT")]
    [DataContract]
    [ComVisible(false)]
    public class LinkAttachment
        : IReturn<LinkAttachmentResponse>
    {
        [DataMember]
        public virtual Guid MessageGuid { get; set; }
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class LinkAttachmentResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
