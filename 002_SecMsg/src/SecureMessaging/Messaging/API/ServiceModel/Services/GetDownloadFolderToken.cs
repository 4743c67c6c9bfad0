/*
 * Declares a POST request that sends a folder GUID from the path, together with a password, to
 * obtain a download token. Both the bare and /v1 routes are mapped, and the response carries the
 * token string or a status.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/attachments/folder/{FolderGuid}/downloadToken", "POST")]
    [Route("/v1/attachments/folder/{FolderGuid}/downloadToken", "POST")]
    [DataContract]
    public class GetDownloadFolderToken : IReturn<GetDownloadFolderTokenResponse>
    {
        [DataMember]
        public virtual Guid FolderGuid { get; set; }

        [DataMember]
        public string Password { get; set; }
    }

    [DataContract]
    public class GetDownloadFolderTokenResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }

        [DataMember]
        public virtual string Token { get; set; }
    }
}
