namespace galvadex.Client.COMAddin.OL.Implementation.Storage
{
    /// <summary>
    /// The add-in's data folders on this machine and in the user's roaming profile.
    /// </summary>
    public interface IAppDataManager
    {
        /// <summary>
        /// The add-in's folder on this machine ("...\Local\PelleMex\Toolbar").
        /// </summary>
        string Toolbar_Local_FolderPath { get; }

        /// <summary>
        /// Where compose drafts are cached on this machine.
        /// </summary>
        string Drafts_Cache_Toolbar_Local_FolderPath { get; }

        /// <summary>
        /// Empties one of the add-in's local cache folders.
        /// </summary>
        void DeleteLocalCacheFolderContent(string folder);

        /// <summary>
        /// Deletes the files of the local data folder, keeping its folders.
        /// </summary>
        void CleanLocalDataFolder();

        /// <summary>
        /// Empties the add-in's folder in the roaming profile.
        /// </summary>
        void DeleteAppFolderContent();
    }
}
