using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Records that the reader downloads a download-all zip; the zip itself is then fetched from
    /// its DownloadLink.
    /// </summary>
    [Route("/v1/downloadAll/{DownloadAllGuid}/tracking", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class UpdateDownloadAllTracking
        : IReturn<UpdateDownloadAllTrackingResponse>
    {
        [DataMember]
        public virtual Guid DownloadAllGuid { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class UpdateDownloadAllTrackingResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
