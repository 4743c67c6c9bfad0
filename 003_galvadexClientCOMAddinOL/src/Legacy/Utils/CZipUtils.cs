using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace galvadex.Client.COMAddin.OL.Legacy.Utils
{
    /// <summary>
    /// Static helpers for zipping a folder and unpacking an archive from a file path or a stream.
    /// Every method writes to disk directly and shares one error policy.
    /// </summary>
    public class CZipUtils
    {
        /// <summary>
        /// When true, every zip and unzip method logs the failure and rethrows it. When false, it
        /// logs the failure and returns false instead. The setting is global to the process.
        /// </summary>
        public static bool raiseExceptionOnZipErrors = true;

        /// <summary>
        /// Zip all the files in 'inputFolderPath' and output to
        /// 'outputPathAndFile'. Password is optional
        /// </summary>
        /// <param name="inputFolderPath">The directory to zip</param>
        /// <param name="outputPathAndFile">The output file path</param>
        /// <param name="password">An optional password</param>
        /// <returns>true on success</returns>
        public static bool ZipFolder(
            string inputFolderPath,
            string outputPathAndFile,
            string password)
        {
            // For backwards compatabilities sake, don't zip with parent folder.
            return ZipFolder(inputFolderPath, outputPathAndFile, false, password);
        }


        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The check passes only if the resolved path starts with the resolved folder plus a
        /// trailing separator. This keeps entries such as "..\x" out of the target folder, and the
        /// trailing separator keeps "C:\out2" from matching "C:\out". A null or empty folder
        /// resolves against the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            // The comparison ignores case, because Windows paths are case-insensitive.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        // OVERLOADED to include option to zip files with the parent folder included.  
        // They will be shown under the outputPathandFile, if the parent folder is included.
        public static bool ZipFolder(
           string inputFolderPath,
           string outputPathAndFile,
           bool bIncludeParentFolder,
           string password)
        {
            // Check folder exists
            if (!Directory.Exists(inputFolderPath))
                return false;

            try
            {
                // generate original list of file paths
                var files = CfsHelper.GenerateFileList(inputFolderPath);

                // This is the number of characters cut from the front of each file path to form
                // the entry name. For example, with "C:\a\b" and no parent folder, the offset is 6
                // + 1 = 7, so "C:\a\b\f.txt" becomes "f.txt". With the parent folder, the offset
                // is 4 + 1 = 5, giving "b\f.txt".
                var fileStartPath = 0;
                if (!bIncludeParentFolder)
                    fileStartPath = inputFolderPath.Length;
                else
                    fileStartPath = Directory.GetParent(inputFolderPath).ToString().Length;

                // Account for the extra directory divider
                fileStartPath++;

                byte[] buffer;
                using (var zipOutput =
                        new ZipOutputStream(File.Create(outputPathAndFile)))
                {
                    // Password optional
                    if (!string.IsNullOrEmpty(password))
                        zipOutput.Password = password;

                    // Use strongest (level = 9) compression
                    zipOutput.SetLevel(9);

                    // Each entry name keeps the path below the cut, so subfolders survive in the
                    // archive. Paths ending in "/" get an entry with no data written.
                    foreach (var file in files)
                    {
                        // Remove the root path form the entry
                        var e = new ZipEntry(file.Remove(0, fileStartPath));

                        // Date Time-Stamp
                        e.DateTime = File.GetLastWriteTime(file);

                        // Write path and Time-Stamp
                        zipOutput.PutNextEntry(e);

                        // If the detail is not a diretcory
                        if (!file.EndsWith("/"))
                        {
                            // Open file
                            using (var fileReader = File.OpenRead(file))
                            {
                                // Read file
                                buffer = new byte[fileReader.Length];
                                // The whole file is loaded into memory at once, so memory use
                                // grows with the largest file.
                                fileReader.Read(buffer, 0, buffer.Length);

                                // Write zip output stream
                                zipOutput.Write(buffer, 0, buffer.Length);
                            }
                        }
                    }

                    // Close stream
                    zipOutput.Finish();
                    // Finish writes the central directory, so the archive is unreadable if the
                    // stream closes without it.
                    zipOutput.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged at Info level, not Error.
                logger.Info(ex);
                if (raiseExceptionOnZipErrors) throw;
                return false;
            }
        }

        /// <summary>
        /// Given an archive, unzip all the files to the outputFolder
        /// </summary>
        /// <param name="zipPathAndFile">Path pointing to archive</param>
        /// <param name="outputFolder">Path to decompress to</param>
        /// <param name="password">If the archive is password protected</param>
        /// <param name="deleteZipFile">If the ZIP should be deleted</param>
        /// <returns>true on success</returns>
        public static bool UnZipFiles(
            string zipPathAndFile,
            string outputFolder,
            string password,
            bool deleteZipFile)
        {
            // Check archive exists
            if (!File.Exists(zipPathAndFile))
                return false;

            try
            {
                // Open archive
                using (var zipStream = new ZipInputStream(File.OpenRead(zipPathAndFile)))
                {
                    // Password optional
                    if (!string.IsNullOrEmpty(password))
                        zipStream.Password = password;

                    string directoryName = outputFolder;

                    // Create directory if needed
                    if (directoryName != "")
                        Directory.CreateDirectory(directoryName);

                    // Decompress each entry
                    ZipEntry outZipEntry;
                    while ((outZipEntry = zipStream.GetNextEntry()) != null)
                    {
                        // Entries with no file name part are skipped, so directory entries create
                        // nothing on their own. Their folders are made when a file inside them is
                        // written.
                        if (Path.GetFileName(outZipEntry.Name) != string.Empty)
                        {
                            // Any entry whose name contains ".ini" anywhere is skipped, for
                            // example "a.ini.txt" as well as "x.ini".
                            if (outZipEntry.Name.IndexOf(".ini") < 0)
                            {
                                string fullZipToPath = Path.Combine(directoryName, outZipEntry.Name);

                                // This removes one space after each backslash, so "out\ docs\f"
                                // becomes "out\docs\f". The folder check below runs on the changed
                                // path.
                                fullZipToPath = fullZipToPath.Replace("\\ ", "\\");

                                // Entries that would resolve outside the output folder are skipped
                                // silently rather than failing the whole archive.
                                if (!IsInsideFolder(directoryName, fullZipToPath))
                                    continue;
                                
                                string directoryToCreate = Path.GetDirectoryName(fullZipToPath);

                                // If the directory doesn't exist in the zip. We'll make it. 
                                if (!Directory.Exists(directoryToCreate))
                                {
                                    Directory.CreateDirectory(directoryToCreate);
                                }

                                // When attachments are returned by the server, they live at the same exact path, which triggers this exception. 
                                // We're going to delete them to avoid the crash. 
                                if (File.Exists(fullZipToPath))
                                {
                                    // Existing files at the target are overwritten, because a
                                    // later entry with the same path replaces an earlier one.
                                    File.Delete(fullZipToPath);
                                }

                                // Write decompressed file
                                using (FileStream streamWriter = File.Create(fullZipToPath))
                                {
                                    int size = 2048;
                                    byte[] data = new byte[2048];
                                    while (true)
                                    {
                                        // This reads the current entry until Read returns 0, which
                                        // marks the end of that entry and not of the archive.
                                        size = zipStream.Read(data, 0, data.Length);
                                        if (size > 0)
                                            streamWriter.Write(data, 0, size);
                                        else
                                            break;
                                    }

                                    // Close file and update the date
                                    streamWriter.Close();
                                    // The timestamp is set after the stream is closed, because
                                    // writing through the open handle would update it again.
                                    File.SetLastWriteTime(fullZipToPath, outZipEntry.DateTime);
                                }
                            }
                        }
                    }

                    // Close stream
                    zipStream.Close();
                }

                // Delete ZIP
                if (deleteZipFile)
                    File.Delete(zipPathAndFile);

                return true;
            }
            catch (Exception ex)
            {
                logger.Info(ex);
                if (raiseExceptionOnZipErrors) throw;
                return false;
            }
        }
        /// <summary>
        /// Given an archive, unzip all the files to the outputFolder
        /// </summary>
        /// <param name="zipStream">Stream holding the archive</param>
        /// <param name="outputFolder">Path to decompress to</param>
        /// <param name="password">If the archive is password protected</param>
        /// <returns>true on success</returns>
        public static bool UnZipFiles(
            Stream zipStream,
            string outputFolder,
            string password)
        {
            // Check stream exists
            if (zipStream == null)
                return false;

            // Unlike the path overload, this one never deletes its source. Disposing the
            // ZipInputStream also disposes the stream the caller passed in.
            try
            {
                // Open archive
                using (var unzipStream = new ZipInputStream(zipStream))
                {
                    // Password optional
                    if (!string.IsNullOrEmpty(password))
                        unzipStream.Password = password;

                    string directoryName = outputFolder;

                    // Create directory if needed
                    if (directoryName != "")
                        Directory.CreateDirectory(directoryName);

                    // Decompress each entry
                    ZipEntry outZipEntry;
                    while ((outZipEntry = unzipStream.GetNextEntry()) != null)
                    {
                        if (Path.GetFileName(outZipEntry.Name) != string.Empty)
                        {
                            if (outZipEntry.Name.IndexOf(".ini") < 0)
                            {
                                string fullZipToPath = Path.Combine(directoryName, outZipEntry.Name);

                                fullZipToPath = fullZipToPath.Replace("\\ ", "\\");

                                if (!IsInsideFolder(directoryName, fullZipToPath))
                                    continue;

                                string directoryToCreate = Path.GetDirectoryName(fullZipToPath);

                                // If the directory doesn't exist in the zip. We'll make it. 
                                if (!Directory.Exists(directoryToCreate))
                                {
                                    Directory.CreateDirectory(directoryToCreate);
                                }

                                // When attachments are returned by the server, they live at the same exact path, which triggers this exception. 
                                // We're going to delete them to avoid the crash. 
                                if (File.Exists(fullZipToPath))
                                {
                                    File.Delete(fullZipToPath);
                                }

                                // Write decompressed file
                                using (FileStream streamWriter = File.Create(fullZipToPath))
                                {
                                    int size = 2048;
                                    byte[] data = new byte[2048];
                                    while (true)
                                    {
                                        size = unzipStream.Read(data, 0, data.Length);
                                        if (size > 0)
                                            streamWriter.Write(data, 0, size);
                                        else
                                            break;
                                    }

                                    // Close file and update the date
                                    streamWriter.Close();
                                    File.SetLastWriteTime(fullZipToPath, outZipEntry.DateTime);
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Info(ex);
                if (raiseExceptionOnZipErrors) throw;
                return false;
            }
        }
    }
}
