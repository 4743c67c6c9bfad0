using System.Collections.Generic;
using SecMsg.ClientLib.Models;

namespace SecMsg.QueueMonitor.Queue
{
    /// <summary>
    /// The upload progress of each file of the folders being uploaded.
    /// </summary>
    public static class FolderProgress
    {
        public static List<FolderFileProgress> ListFolderFilesProgress { get; } = new List<FolderFileProgress>();
    }
}
