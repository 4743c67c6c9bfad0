using System.IO;

namespace galvadex.Client.COMAddin.OL.Implementation.Storage
{
    /// <summary>
    /// Directory operations of the add-in's storage code, so that callers can substitute them.
    /// </summary>
    public interface IFolderProvider
    {
        void Delete(string path, bool recursive = false);

        bool Exists(string path);

        DirectoryInfo CreateDirectory(string path);

        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);

        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption);
    }
}
