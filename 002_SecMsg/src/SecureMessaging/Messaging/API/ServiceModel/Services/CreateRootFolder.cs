/*
 * Contracts for making the shared folder of a message. The request names the message, the folder
 * and a size, and the response returns the FolderGuid for later uploads, next to ResponseStatus.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Creates the shared folder of a message; its files are then uploaded into FolderGuid.
    /// </summary>
    [Route("/v1/attachments/folder", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class CreateRootFolder
        : IReturn<CreateRootFolderResponse>
    {
        [DataMember]
        public virtual Guid MessageGuid { get; set; }
        [DataMember]
        public virtual string Name { get; set; }
        /// <summary>
        /// This is an int, unlike the long FileSize of attachments, so it holds values only up to
        /// int.MaxValue.
        /// </summary>
        [DataMember]
        public virtual int Size { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class CreateRootFolderResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual Guid FolderGuid { get; set; }
    }
}
