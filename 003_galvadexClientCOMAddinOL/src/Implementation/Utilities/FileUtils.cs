using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// File helpers for attaching and saving secure files.
    /// </summary>
    public static class FileUtils
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Names of files that are never worth uploading: folder settings and thumbnails that
        /// Windows and macOS leave in folders.
        /// </summary>
        private static readonly HashSet<string> IgnoredNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "desktop.ini", "thumbs.db", "ehthumbs.db", ".ds_store"
        };

        /// <summary>
        /// Keeps the files that exist and can be sent: each path once, no hidden or system files,
        /// no Office lock files ("~$name") and none of the folder files above. The order is kept.
        /// </summary>
        public static IEnumerable<string> FilterFiles(IEnumerable<string> fileNames)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var fileName in fileNames ?? Enumerable.Empty<string>())
            {
                if (string.IsNullOrWhiteSpace(fileName) || !seen.Add(fileName))
                {
                    continue;
                }

                var name = LastSegment(fileName);
                if (IgnoredNames.Contains(name) || name.StartsWith("~$", StringComparison.Ordinal))
                {
                    logger.Debug($"Skipping {fileName}: not a file to send.");
                    continue;
                }

                FileAttributes attributes;
                try
                {
                    if (!File.Exists(fileName))
                    {
                        logger.Info($"Skipping {fileName}: file does not exist.");
                        continue;
                    }
                    attributes = File.GetAttributes(fileName);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, $"Skipping {fileName}: can't read its attributes.");
                    continue;
                }

                if ((attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0)
                {
                    logger.Debug($"Skipping {fileName}: hidden or system file.");
                    continue;
                }

                yield return fileName;
            }
        }

        /// <summary>
        /// A path for the file name in the folder, which is created when missing. Characters not
        /// allowed in file names become '_', and an existing file is never overwritten: "a.pdf"
        /// becomes "a (1).pdf", "a (2).pdf" and so on.
        /// </summary>
        public static string GetTempAttachmentPath(string folder, string fileName)
        {
            Directory.CreateDirectory(folder);

            var safeName = MakeSafeFileName(fileName);
            var baseName = Path.GetFileNameWithoutExtension(safeName);
            var extension = Path.GetExtension(safeName);
            var path = Path.Combine(folder, safeName);
            for (var i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(folder, $"{baseName} ({i}){extension}");
            }
            return path;
        }

        /// <summary>
        /// A path for the file name in a new folder of its own under the user's temp folder, so the
        /// file keeps its name (Outlook names an attachment after its file).
        /// </summary>
        public static string GetTempAttachmentPath(string fileName)
        {
            var folder = Path.Combine(Path.GetTempPath(), "PelleMex", Guid.NewGuid().ToString("N"));
            return GetTempAttachmentPath(folder, fileName);
        }

        /// <summary>
        /// The part after the last '\' or '/'; unlike Path.GetFileName it accepts any character.
        /// </summary>
        private static string LastSegment(string path)
        {
            return (path ?? string.Empty).Split('\\', '/').Last();
        }

        private static string MakeSafeFileName(string fileName)
        {
            var name = LastSegment(fileName);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "attachment";
            }
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }
    }
}
