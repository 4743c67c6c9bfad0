using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// What is needed to download an attachment: its size and how many chunks it comes in.
    /// </summary>
    [Route("/v1/attachments/{AttachmentGuid}", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class GetAttachment
        : IReturn<GetAttachmentResponse>
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class GetAttachmentResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual long FileSize { get; set; }
        [DataMember]
        public virtual int ChunkCount { get; set; }
        [DataMember]
        public virtual string OriginalFileExtension { get; set; }
    }

    /// <summary>
    /// One chunk of an attachment's bytes, numbered from 1; the answer is the raw bytes.
    /// DownloadType and DownloadFileType name the form wanted (an AttachmentDownloadType, and
    /// "Pdf" or nothing).
    /// </summary>
    [Route("/v1/attachments/{AttachmentGuid}/chunks/{ChunkNumber}", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class DownloadAttachmentChunk
        : IReturn<DownloadAttachmentChunkResponse>
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
        [DataMember]
        public virtual int ChunkNumber { get; set; }
        [DataMember]
        public virtual string DownloadType { get; set; }
        [DataMember]
        public virtual string DownloadFileType { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class DownloadAttachmentChunkResponse
    {
    }
}
