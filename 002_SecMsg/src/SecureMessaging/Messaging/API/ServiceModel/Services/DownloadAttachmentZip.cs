using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// The zip made by CreateAttachmentZip; the answer is its bytes.
    /// </summary>
    [Route("/v1/attachments/zip/{ZipFileGuid}", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class DownloadAttachmentZip
        : IReturn<DownloadAttachmentZipResponse>
    {
        [DataMember]
        public virtual Guid ZipFileGuid { get; set; }
    }

    /// <summary>
    /// The zip is streamed as the HTTP body, so the answer has no members.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class DownloadAttachmentZipResponse
    {
    }
}
