namespace galvadex.Client.COMAddin.OL.Implementation.Storage
{
    /// <summary>
    /// Emptying folders of the add-in's data.
    /// </summary>
    public interface IFolderUtils
    {
        /// <summary>
        /// Deletes the files and subfolders in the folder; the folder itself stays.
        /// </summary>
        void DeleteFolderContent(string folder);

        /// <summary>
        /// Deletes the files in the folder and its subfolders; the folders stay, for code that
        /// still writes into them.
        /// </summary>
        void DeleteFiles(string folder);
    }
}
