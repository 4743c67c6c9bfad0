using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Empty body: the file bytes come back as the HTTP response itself, so this type only gives
    /// the request a typed return.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class DownloadAttachmentResponse
    {
    }



    /// <summary>
    /// Download an attachment where the token is use instead of the message GUID and Attachment GUID
    /// Download all doesn't include the attachmentGuid so we need another way to request an attachment.
    /// </summary>
    [Route("/v1/attachments/download/{DownloadToken}", "GET")]
    [DataContract]
    public class DownloadAttachmentWithToken : IReturn<DownloadAttachmentResponse>
    {
        /// <summary>
        /// Bound from the route segment, so it must parse as a Guid or the route will not bind.
        /// </summary>
        [DataMember]
        public virtual Guid DownloadToken { get; set; }

        /// <summary>
        /// This can either be progressive or streaming
        /// </summary>
        [DataMember]
        public virtual string DownloadType { get; set; }

        [DataMember]
        public virtual string DownloadFileType { get; set; }

        /// <summary>
        /// Nullable, so leaving it out is different from sending false.
        /// </summary>
        [DataMember]
        public virtual bool? Preview { get; set; }
    }
}
