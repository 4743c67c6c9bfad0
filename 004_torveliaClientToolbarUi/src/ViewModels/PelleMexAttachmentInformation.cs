/*
 * Records a file on disk together with its creation time, so a later check can tell whether the
 * same file is still present and unchanged.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace torvelia.Client.ToolbarUi.ViewModels
{
    public class PelleMexAttachmentInformation
    {
        public string FullFileName { get; set; }
        public DateTime CreationTimeUtc { get; set; }
        public int Id { get; set; }
        public bool IsDownloaded { get; set; }

        /// <summary>
        /// The file counts as valid only if it exists and its UTC creation time equals the recorded
        /// one exactly. A null or missing path gives false.
        /// </summary>
        public bool CheckIfFileValid()
        {
            if (!File.Exists(FullFileName))
            {
                return false;
            }
            if (File.GetCreationTimeUtc(FullFileName) != CreationTimeUtc)
            {
                return false;
            }
            return true;
        }

        public PelleMexAttachmentInformation()
        {
            
        }
        /// <summary>
        /// Captures the creation time at construction, so CheckIfFileValid compares against the
        /// file as it was at that moment and marks it as downloaded.
        /// </summary>
        public PelleMexAttachmentInformation(string path)
        {
            FullFileName = path;
            CreationTimeUtc = File.GetCreationTimeUtc(path);
            IsDownloaded = true;
        }

        /// <summary>
        /// Excluded from Newtonsoft.Json serialization, so this flag is not persisted and reads
        /// false after deserialization.
        /// </summary>
        [JsonIgnore]
        public bool IsEmbedded { get; set; }
    }
}
