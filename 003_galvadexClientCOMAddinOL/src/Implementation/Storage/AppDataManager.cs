using System;
using System.IO;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Storage
{
    /// <summary>
    /// The add-in's folders under the PelleMex data folders: "Toolbar" holds "data" (legacy data,
    /// upload queue), "cache" (service answers, drafts) and "logs" on this machine, and "Toolbar"
    /// in the roaming profile holds the caches that follow the user. Logs are never deleted here,
    /// so a problem can still be reported after the data was cleared.
    /// </summary>
    public class AppDataManager : IAppDataManager
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IFolderUtils folderUtils;
        private readonly string localFolder;
        private readonly string roamingFolder;

        /// <param name="localFolder">The machine's PelleMex folder.</param>
        /// <param name="roamingFolder">The roaming profile's PelleMex folder.</param>
        public AppDataManager(IFolderUtils folderUtils, string localFolder, string roamingFolder)
        {
            this.folderUtils = folderUtils;
            this.localFolder = localFolder;
            this.roamingFolder = roamingFolder;
        }

        public string Toolbar_Local_FolderPath => Path.Combine(localFolder, "Toolbar");

        /// <summary>
        /// The folder of AddinModule.DraftCache ("Toolbar\cache\drafts").
        /// </summary>
        public string Drafts_Cache_Toolbar_Local_FolderPath => Path.Combine(Toolbar_Local_FolderPath, "cache", "drafts");

        private string Toolbar_Local_DataFolderPath => Path.Combine(Toolbar_Local_FolderPath, "data");

        private string Toolbar_Roaming_FolderPath => Path.Combine(roamingFolder, "Toolbar");

        /// <summary>
        /// Only folders inside the local Toolbar folder are emptied; any other path is refused, so
        /// a wrong argument can't delete the user's files.
        /// </summary>
        public void DeleteLocalCacheFolderContent(string folder)
        {
            if (!IsInside(folder, Toolbar_Local_FolderPath))
            {
                logger.Warn($"Not emptying {folder}: not a folder of the add-in.");
                return;
            }
            logger.Info($"Emptying {folder}.");
            folderUtils.DeleteFolderContent(folder);
        }

        public void CleanLocalDataFolder()
        {
            logger.Info($"Deleting the files of {Toolbar_Local_DataFolderPath}.");
            folderUtils.DeleteFiles(Toolbar_Local_DataFolderPath);
        }

        public void DeleteAppFolderContent()
        {
            logger.Info($"Emptying {Toolbar_Roaming_FolderPath}.");
            folderUtils.DeleteFolderContent(Toolbar_Roaming_FolderPath);
        }

        private static bool IsInside(string folder, string parent)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }
            var full = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var root = Path.GetFullPath(parent).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}
