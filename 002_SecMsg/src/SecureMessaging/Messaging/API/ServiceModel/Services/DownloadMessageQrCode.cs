using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// The QR code of a message's tracking number; the answer is the PNG bytes.
    /// </summary>
    [Route("/v1/messages/{MessageGuid}/qrcode", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class DownloadMessageQrCode
        : IReturn<DownloadMessageQrCodeResponse>
    {
        [DataMember]
        public virtual Guid MessageGuid { get; set; }
    }

    /// <summary>
    /// The image comes back as the HTTP body itself, so the answer has no members.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class DownloadMessageQrCodeResponse
    {
    }
}
