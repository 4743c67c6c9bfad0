/*
 * DELETE that detaches a label from an attachment, with LabelGuid and AttachmentGuid bound from
 * the URL. The properties are declared in a different order from the route, which does not matter
 * because binding goes by name.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/v1/labels/{LabelGuid}/attachments/{AttachmentGuid}", "DELETE")]
    [DataContract]
    public class RemoveAttachmentLabel
        : IReturn<RemoveAttachmentLabelResponse>
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
        [DataMember]
        public virtual Guid LabelGuid { get; set; }
    }

    [DataContract]
    public class RemoveAttachmentLabelResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
