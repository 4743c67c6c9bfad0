/*
 * Placeholder handshake for attachments. The client posts a message Guid, one placeholder per file
 * giving its name and size, and an optional folder Guid. It receives a list of
 * AttachmentPlaceholder entries and a flag saying whether the upload service is to be used.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [DataContract]
    [ComVisible(false)]
    public class PreCreateAttachmentPlaceholder
    {
        [DataMember]
        public virtual string FileName { get; set; }
        /// <summary>
        /// A byte count held as a long, so files past two gigabytes still fit.
        /// </summary>
        [DataMember]
        public virtual long TotalBytesLength { get; set; }
    }

    [Route("/attachments/precreate", "POST")]
    [Route("/v1/attachments/precreate", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class PreCreateAttachments
        : IReturn<PreCreateAttachmentsResponse>
    {
        public PreCreateAttachments()
        {
            // Initialized to an empty list, so a caller can add placeholders straight after
            // construction.
            AttachmentPlaceholders = new List<PreCreateAttachmentPlaceholder>{};
        }

        [DataMember]
        public virtual Guid MessageGuid { get; set; }
        /// <summary>
        /// Defaults to true through the property initializer, so a newly built request sends true
        /// unless the caller turns it off.
        /// </summary>
        [DataMember]
        public virtual bool CanUseUploadService { get; set; } = true;
        [DataMember]
        public virtual List<PreCreateAttachmentPlaceholder> AttachmentPlaceholders { get; set; }
        /// <summary>
        /// Nullable, so leaving FolderGuid out is distinct from sending Guid.Empty.
        /// </summary>
        [DataMember]
        public virtual Guid? FolderGuid { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class PreCreateAttachmentsResponse
        : ISecureMessagingResponse
    {
        public PreCreateAttachmentsResponse()
        {
            AttachmentPlaceholders = new List<AttachmentPlaceholder>{};
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<AttachmentPlaceholder> AttachmentPlaceholders { get; set; }
        [DataMember]
        public virtual bool UseUploadService { get; set; }
    }
}
