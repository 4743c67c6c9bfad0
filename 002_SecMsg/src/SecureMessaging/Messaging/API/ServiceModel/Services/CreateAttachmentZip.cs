using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Starts zipping the given attachments; CheckAttachmentZipStatus follows the work and
    /// DownloadAttachmentZip fetches the zip.
    /// </summary>
    [Route("/v1/attachments/zip", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class CreateAttachmentZip
        : IReturn<CreateAttachmentZipResponse>
    {
        public CreateAttachmentZip()
        {
            AttachmentGuids = new List<Guid>();
        }

        [DataMember]
        public virtual List<Guid> AttachmentGuids { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class CreateAttachmentZipResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Null when no zip was started.
        /// </summary>
        [DataMember]
        public virtual Guid? ZipFileGuid { get; set; }
    }
}
