using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// A one-time token that lets the web app show an attachment of a message protected by a
    /// password; Password is that password, or null.
    /// </summary>
    [Route("/v1/attachments/{AttachmentGuid}/downloadToken", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class CreateAttachmentDownloadToken
        : IReturn<CreateAttachmentDownloadTokenResponse>
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
        [DataMember]
        public virtual string Password { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class CreateAttachmentDownloadTokenResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Taken by DownloadAttachmentWithToken.
        /// </summary>
        [DataMember]
        public virtual Guid DownloadToken { get; set; }
    }
}
