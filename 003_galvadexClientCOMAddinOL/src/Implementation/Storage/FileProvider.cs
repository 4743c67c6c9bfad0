/*
 * Deletes a file through File.Delete behind IFileProvider.
 */
using System.IO;

namespace galvadex.Client.COMAddin.OL.Implementation.Storage
{
    public class FileProvider : IFileProvider
    {
        public void Delete(string path)
        {
            File.Delete(path);
        }
    }
}
