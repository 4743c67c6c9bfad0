using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// One chunk of an attachment's bytes, numbered from 1, sent as the file part "upload".
    /// </summary>
    [Route("/v1/attachments/{AttachmentGuid}/chunks/{ChunkNumber}", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class UploadAttachmentChunk
        : IReturn<UploadAttachmentChunkResponse>
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
        [DataMember]
        public virtual int ChunkNumber { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class UploadAttachmentChunkResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Drops an attachment and the chunks it has, as when its upload is cancelled.
    /// </summary>
    [Route("/v1/attachments/{AttachmentGuid}", "DELETE")]
    [DataContract]
    [ComVisible(false)]
    public class DeleteAttachment
        : IReturn<DeleteAttachmentResponse>
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class DeleteAttachmentResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
