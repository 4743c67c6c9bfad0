/*
 * Holds the details of one file attached to a message, set either through property setters or from
 * a local path. It also carries folder grouping and a callback to run before creation.
 */
using Newtonsoft.Json;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;
using System.IO;

namespace SecMsg.ClientLib.Models
{
    public class SecMsgAttachment
    {
        public SecMsgAttachment()
        {
            IsTemporaryFile = false;
        }

        /// <summary>
        /// Reads the file name and current length from disk once, so later changes to the file are
        /// not reflected; if the file is missing, FileInfo.Length throws.
        /// </summary>
        public SecMsgAttachment(string fullPath) : this()
        {
            SourceFileFullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            var fi = new FileInfo(fullPath);
            FileLength = fi.Length;
        }

        public Guid MessageGuid { get; set; }
        public Guid AttachmentGuid { get; set; }
        public string BindingKey { get; set; }
        public AttachmentTypeEnum AttachmentType { get; set; }

        public string SourceFileFullPath { get; set; }
        public string FileName { get; set; }
        public bool IsTemporaryFile { get; set; }
        public long FileLength { get; set; }

        public int StartChunk { get; set; }

        public DateTime? Deadline { get; set; }

        public Guid? FolderGuid { get; set; }
        public string FolderName { get; set; }
        public List<SecMsgAttachment> FolderFilesAttachment { get; set; }

        public AttachmentPlaceholder Placeholder { get; set; }

        /// <summary>
        /// Kept out of JSON so the callback is not serialized with the data.
        /// </summary>
        [JsonIgnore]
        public Action<SecMsgAttachment> PreCreateAction { get; set; }
    }
}
