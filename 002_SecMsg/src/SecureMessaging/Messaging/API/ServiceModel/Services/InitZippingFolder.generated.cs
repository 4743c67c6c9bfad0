/*
 * POST contract that starts zipping a folder. FolderGuid identifies the folder as a string, and
 * FolderStructure holds the nested Folder tree to pack. The response carries only ResponseStatus.
 */
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/attachments/initZipping", "POST")]
    [Route("/v1/attachments/initZipping", "POST")]
    [DataContract]
    public class InitZippingFolder
        : IReturn<InitZippingFolderResponse>
    {
        [DataMember]
        public virtual string FolderGuid { get; set; }
        public Folder FolderStructure { get; set; }
    }

    [DataContract]
    public class InitZippingFolderResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
