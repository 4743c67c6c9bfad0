/*
 * Declares a GET request, routed both with and without the /v1 prefix, that names a folder by a
 * string token in the URL.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/attachments/folder/{Token}", "GET")]
    [Route("/v1/attachments/folder/{Token}", "GET")]
    [DataContract]
    public class DownloadFolder : IReturn<DownloadFolderResponse>
    {
        [DataMember]
        public virtual String Token { get; set; }
    }
}
