using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace SecureMessaging.Messaging.API.ServiceModel.Entities
{
    /// <summary>
    /// One tracked event on a message. TrackingType is a TrackingTypeEnum name, or "MessageSent" /
    /// "MyMessageSent"; ClientName is the program the actor used ("WebApp" for the web app).
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class TrackingDetail
    {
        [DataMember]
        public virtual Guid? MessageGuid { get; set; }
        [DataMember]
        public virtual Guid ActorUserGuid { get; set; }
        [DataMember]
        public virtual string ActorUserEmail { get; set; }
        [DataMember]
        public virtual string TrackingType { get; set; }
        [DataMember]
        public virtual DateTime Date { get; set; }
        [DataMember]
        public virtual string ClientName { get; set; }
    }

    /// <summary>
    /// Status is an AttachmentStatusEnum name; InProgress and Processed mean still uploading.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class AttachmentProgress
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
        [DataMember]
        public virtual string Status { get; set; }
    }

    /// <summary>
    /// Empty lists and nulls do not filter. Types are status names such as "Sent".
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class SearchMessagesFilter
    {
        [DataMember]
        public virtual List<Guid> MessageGuids { get; set; }
        [DataMember]
        public virtual List<string> Types { get; set; }
    }

    /// <summary>
    /// Empty lists and nulls do not filter. Types are tracking types such as "MessageSent".
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class MessageTrackingFilter
    {
        [DataMember]
        public virtual List<Guid> MessageGuids { get; set; }
        [DataMember]
        public virtual List<string> Types { get; set; }
    }

    /// <summary>
    /// HashAlgorithm is "SHA2_256", "SHA3_256", "SHA2_512" or "SHA3_512"; HashValue is hex text.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class SearchAttachmentFilter
    {
        [DataMember]
        public virtual string HashAlgorithm { get; set; }
        [DataMember]
        public virtual string HashValue { get; set; }
    }

    /// <summary>
    /// Type names the field ("sentOn"); Direction is "asc" or "desc".
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class SearchAttachmentSort
    {
        [DataMember]
        public virtual string Type { get; set; }
        [DataMember]
        public virtual string Direction { get; set; }
    }
}
