/*
 * Plain data holder for a folder's guid and name, a file's guid and path, a count of bytes
 * uploaded, the folder size and an attachment status. It has no logic of its own.
 */
using System;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;

namespace SecMsg.ClientLib.Models
{
    public class FolderFileProgress
    {
        public Guid FolderGuid { get; set;} 
        public string FolderName { get; set; }
        public Guid FolderFileGuid { get; set; }
        public string FolderFilePath { get; set; }
        public long BytesUploaded { get; set; }
        public long FolderSize { get; set; }
        public AttachmentStatusEnum Status { get; set; }
    }
}
