/*
 * Empties a folder in two passes: its top-level files are deleted one at a time, then each
 * subfolder is removed whole, and a subfolder that can't be removed has its remaining files
 * deleted at any depth while its folders stay. Both public methods delete files through
 * DeleteFile.
 */
using System;
using System.IO;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Storage
{
    /// <summary>
    /// Empties folders through the file and folder providers. A file or folder in use (a log
    /// being written, a queue file held open) is logged and left, and the rest is still deleted.
    /// </summary>
    public class FolderUtils : IFolderUtils
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IFileProvider fileProvider;
        private readonly IFolderProvider folderProvider;

        public FolderUtils(IFileProvider fileProvider, IFolderProvider folderProvider)
        {
            this.fileProvider = fileProvider;
            this.folderProvider = folderProvider;
        }

        public void DeleteFolderContent(string folder)
        {
            // A null, empty or missing folder is a no-op, so callers can pass a folder that was
            // never created.
            if (string.IsNullOrEmpty(folder) || !folderProvider.Exists(folder))
            {
                return;
            }

            // Only top-level files here, because the subfolders are handled whole by the loop
            // below.
            foreach (var file in folderProvider.GetFiles(folder, "*", SearchOption.TopDirectoryOnly))
            {
                DeleteFile(file);
            }
            foreach (var subFolder in folderProvider.GetDirectories(folder, "*", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    folderProvider.Delete(subFolder, true);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    logger.Warn(ex, $"Can't delete folder {subFolder}; emptying what can be emptied.");
                    // The recursive delete may have removed part of the subfolder before failing;
                    // each file still left is tried once more.
                    DeleteFiles(subFolder);
                }
            }
        }

        public void DeleteFiles(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !folderProvider.Exists(folder))
            {
                return;
            }

            // AllDirectories reaches files at any depth, but no folder is removed.
            foreach (var file in folderProvider.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                DeleteFile(file);
            }
        }

        private void DeleteFile(string file)
        {
            try
            {
                // Only IOException and UnauthorizedAccessException are caught; any other exception
                // stops the caller's loop.
                fileProvider.Delete(file);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                logger.Warn(ex, $"Can't delete {file}.");
            }
        }
    }
}
