/*
 * Request and response contracts for starting a "download all" job, plus a Folder and FolderFile
 * tree shape. The client posts InitDownloadAll with a message identifier and a type string. It
 * gets back a Guid that names the new job, and ResponseStatus carries any error details.
 */
using System.Runtime.Serialization;
using System;
using ServiceStack;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    public class FolderFile
    {
        public Guid Guid { get; set; }
    }

    /// <summary>
    /// Recursive tree node: Directories holds child Folder instances, and Files holds the file
    /// entries at this level, each identified only by a Guid.
    /// </summary>
    public class Folder
    {
        [DataMember]
        public string Name { get; set; }
        public List<FolderFile> Files { get; set; }
        public List<Folder> Directories { get; set; }
    }

    [Route("/v1/downloadAll/init", "POST")]
    [DataContract]
    public class InitDownloadAll : IReturn<InitDownloadAllResponse>
    {
        [DataMember]
        public virtual string MessageGuid { get; set; }
        [DataMember]
        public virtual string Type { get; set; }
    }

    [DataContract]
    public class InitDownloadAllResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual Guid DownloadAllGuid { get; set; }
    }
    
}
