/*
 * Wraps System.IO.Directory calls behind IFolderProvider. Each method passes its arguments
 * straight through, except Delete, which checks that the folder exists first.
 */
using System.IO;

namespace galvadex.Client.COMAddin.OL.Implementation.Storage
{
    public class FolderProvider : IFolderProvider
    {
        /// <summary>
        /// A missing folder is a no-op. With recursive false, Directory.Delete throws if the folder
        /// still holds files or subfolders.
        /// </summary>
        public void Delete(string path, bool recursive = false)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public System.IO.DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }

        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetDirectories(path, searchPattern, searchOption);
        }
    }
}
