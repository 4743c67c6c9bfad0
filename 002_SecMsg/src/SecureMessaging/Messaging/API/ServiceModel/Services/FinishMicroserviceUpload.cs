/*
 * Declares a POST request that marks an attachment's upload as finished, keyed by the attachment
 * GUID in the path under both the bare and /v1 routes. Its response holds only a status.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/attachments/{AttachmentGuid}/finishUpload", "POST")]
    [Route("/v1/attachments/{AttachmentGuid}/finishUpload", "POST")]
    [DataContract]
    public class FinishMicroserviceUpload : IReturn<FinishMicroserviceUploadResponse>
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
    }

    [DataContract]
    public class FinishMicroserviceUploadResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
