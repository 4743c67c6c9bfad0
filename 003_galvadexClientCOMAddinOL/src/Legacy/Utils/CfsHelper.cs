using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using NLog;

namespace galvadex.Client.COMAddin.OL.Legacy.Utils
{
    /// <summary>
    /// File helpers of the legacy model: temporary folders, text files, the numbered storage
    /// folders of the message records and the records themselves (encrypted CEncoding files).
    /// </summary>
    public static class CfsHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>Creates a new, empty folder of its own under the user's temporary folder and returns its path.</summary>
        public static string CreateTempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "PelleMex", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Creates the folder and its parents if needed. With bEmptyIfExists, the files and sub
        /// folders of an existing folder are deleted first.
        /// </summary>
        public static void CreateFolder(string sFolder, bool bEmptyIfExists)
        {
            if (bEmptyIfExists && Directory.Exists(sFolder))
            {
                foreach (var file in Directory.GetFiles(sFolder))
                    File.Delete(file);
                foreach (var dir in Directory.GetDirectories(sFolder))
                    Directory.Delete(dir, true);
            }
            Directory.CreateDirectory(sFolder);
        }

        /// <summary>Writes the text to the file as UTF-8, creating its folder and replacing an existing file.</summary>
        public static void SaveFileContent(string sFileName, string sContent)
        {
            var folder = Path.GetDirectoryName(sFileName);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllText(sFileName, sContent ?? string.Empty, Encoding.UTF8);
        }

        /// <summary>
        /// The storage folder for a new file of the given group, created: the first numbered
        /// folder ("0", "1", ...) under sRoot\sGroup that holds fewer than iMaxFiles files.
        /// </summary>
        public static string GetStorageFolder(string sRoot, string sGroup, int iMaxFiles)
        {
            var folder = GetStorageSubFolder(sRoot, sGroup, iMaxFiles);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The path of the storage folder GetStorageFolder would use, without creating it: the
        /// first numbered folder under sRoot\sGroup that is missing or holds fewer than iMaxFiles
        /// files.
        /// </summary>
        public static string GetStorageSubFolder(string sRoot, string sGroup, int iMaxFiles)
        {
            var groupFolder = Path.Combine(sRoot, string.IsNullOrEmpty(sGroup) ? "default" : sGroup.ToLower());
            for (var i = 0; ; i++)
            {
                var folder = Path.Combine(groupFolder, i.ToString());
                if (!Directory.Exists(folder) || iMaxFiles <= 0 || Directory.GetFiles(folder).Length < iMaxFiles)
                    return folder;
            }
        }

        /// <summary>Every file under the folder and its sub folders, as full paths.</summary>
        public static List<string> GenerateFileList(string sFolder)
        {
            return Directory.GetFiles(sFolder, "*", SearchOption.AllDirectories).ToList();
        }

        /// <summary>
        /// Updates a stored record: the named values of oValues (all of them when no key is given)
        /// are set in the record kept in the file (a key oValues lacks is removed from it); the file
        /// is created when missing. A file that
        /// cannot be read is started again.
        /// </summary>
        public static void UpdateEncoding(string sFileName, CEncoding oValues, string[] asKeys)
        {
            var record = ReadEncoding(sFileName) ?? new CEncoding();
            if (oValues != null)
            {
                var keys = asKeys != null && asKeys.Length > 0 ? asKeys : oValues.keys.ToArray();
                foreach (var key in keys)
                    record.SetValue(key, oValues.GetRawValue(key));
            }
            SaveFileContent(sFileName, CCryptoEngine.EncryptBase(record.Encode()));
        }

        /// <summary>The record stored in the file by UpdateEncoding, or null when there is none or it cannot be read.</summary>
        internal static CEncoding ReadEncoding(string sFileName)
        {
            if (string.IsNullOrEmpty(sFileName) || !File.Exists(sFileName))
                return null;
            try
            {
                return new CEncoding(CCryptoEngine.DecryptBase(File.ReadAllText(sFileName, Encoding.UTF8)));
            }
            catch (Exception ex)
            {
                logger.Info(ex, "CfsHelper.ReadEncoding :: Cannot read the record '{0}'.", sFileName);
                return null;
            }
        }
    }
}
