/*
 * Contracts for asking the upload state of a set of attachments by their GUIDs. The response
 * returns AttachmentProgress entries, each pairing an attachment GUID with an AttachmentStatusEnum
 * name.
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
    /// The upload state of attachments of a read message.
    /// </summary>
    [Route("/v1/attachments/uploadProgress", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class GetAttachmentsUploadProgress
        : IReturn<GetAttachmentsUploadProgressResponse>
    {
        /// <summary>
        /// No constructor sets this list, so it stays null until the caller fills it.
        /// </summary>
        [DataMember]
        public virtual List<Guid> AttachmentGuids { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class GetAttachmentsUploadProgressResponse
        : ISecureMessagingResponse
    {
        public GetAttachmentsUploadProgressResponse()
        {
            // A response built with new reads as an empty list rather than null.
            AttachmentProgresses = new List<AttachmentProgress>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<AttachmentProgress> AttachmentProgresses { get; set; }
    }
}
