using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace SecureMessaging.Messaging.API.ServiceModel.Entities
{
    /// <summary>
    /// A message as the service lists it. Status and BodyFormat carry enum names as text
    /// (MessageStatusEnum, MessageBodyFormatEnum).
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class MessageSummary
    {
        public MessageSummary()
        {
            To = new List<User>();
            Cc = new List<User>();
            Bcc = new List<User>();
            Attachments = new List<AttachmentSummary>();
        }

        [DataMember]
        public virtual Guid Guid { get; set; }
        [DataMember]
        public virtual Guid ConversationGuid { get; set; }
        [DataMember]
        public virtual string Subject { get; set; }
        [DataMember]
        public virtual string BodyFormat { get; set; }
        [DataMember]
        public virtual string Status { get; set; }
        [DataMember]
        public virtual DateTime Date { get; set; }
        [DataMember]
        public virtual DateTime? ExpiryDate { get; set; }
        [DataMember]
        public virtual DateTime? LastArchiveDate { get; set; }
        [DataMember]
        public virtual DateTime? RetentionDate { get; set; }
        [DataMember]
        public virtual User Sender { get; set; }
        [DataMember]
        public virtual List<User> To { get; set; }
        [DataMember]
        public virtual List<User> Cc { get; set; }
        [DataMember]
        public virtual List<User> Bcc { get; set; }
        [DataMember]
        public virtual List<AttachmentSummary> Attachments { get; set; }
        [DataMember]
        public virtual MessageOptions MessageOptions { get; set; }
    }

    /// <summary>
    /// An attachment of a message. Type and Status carry enum names as text (AttachmentTypeEnum,
    /// AttachmentStatusEnum).
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class AttachmentSummary
    {
        [DataMember]
        public virtual Guid Guid { get; set; }
        [DataMember]
        public virtual string FileName { get; set; }
        [DataMember]
        public virtual string OriginalFileExtension { get; set; }
        [DataMember]
        public virtual string Type { get; set; }
        [DataMember]
        public virtual string Status { get; set; }
        [DataMember]
        public virtual long FileSize { get; set; }
        [DataMember]
        public virtual string UploadedBy { get; set; }
        [DataMember]
        public virtual DateTime UploadDate { get; set; }
        [DataMember]
        public virtual DateTime? ESignatureDeadline { get; set; }
    }

    /// <summary>
    /// What the recipients may do with a message. FYEOType is "UniquePassword", "AccountPassword"
    /// or "Disabled".
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class MessageOptions
    {
        [DataMember]
        public virtual bool AllowForward { get; set; }
        [DataMember]
        public virtual bool AllowReply { get; set; }
        [DataMember]
        public virtual bool AllowTracking { get; set; }
        [DataMember]
        public virtual bool ShareTracking { get; set; }
        [DataMember]
        public virtual string FYEOType { get; set; }
    }

    /// <summary>
    /// A share of a message with one participant; UnshareReason says why it ended, e.g. "User
    /// deleted message".
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class MessageShare
    {
        [DataMember]
        public virtual string UnshareReason { get; set; }
    }

    /// <summary>
    /// A download-all zip the service prepared for a message. Type is "SecureMessage" (files) or
    /// "ESignature" (documents for approval).
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class DownloadAllSummary
    {
        [DataMember]
        public virtual string Type { get; set; }
        [DataMember]
        public virtual Guid? DownloadAllGuid { get; set; }
        [DataMember]
        public virtual string DownloadLink { get; set; }
    }
}
