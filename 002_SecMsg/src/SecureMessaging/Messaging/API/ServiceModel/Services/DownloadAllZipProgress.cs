/*
 * Defines a GET request for polling a download-all zip job, identified by the GUID in the URL
 * path. Its response carries a status, an integer progress value, an availability time and a
 * download link.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/v1/downloadAll/zipProgress/{downloadAllGuid}", "GET")]
    public class DownloadAllZipProgress : IReturn<DownloadAllZipProgressResponse>
    {
        [DataMember]
        public virtual Guid DownloadAllGuid { get; set; }
    }

    public class DownloadAllZipProgressResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }

        [DataMember]
        public virtual int Progress { get; set; }

        /// <summary>
        /// The availability time is sent as a string, so its format depends on whatever code fills
        /// it.
        /// </summary>
        [DataMember]
        public virtual string AvailableUntil { get; set; }

        [DataMember]
        public virtual string DownloadLink { get; set; }
    }
}
