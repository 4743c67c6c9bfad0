using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Exception = System.Exception;

namespace galvadex.Client.COMAddin.OL.Implementation.ErrorReporting
{
    /// <summary>
    /// Sends an error report to support: an e-mail from the user's Outlook with the recent log
    /// folders attached as one zip file.
    /// </summary>
    public static class CSupportServices
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Where the reports go. The product names no support address anywhere else; this one
        /// follows the vendor host of Configuration.HelpPageUrl.
        /// </summary>
        internal const string SupportEmailAddress = "support@vendor.example";

        /// <summary>
        /// How many of the most recent days of logs a report carries.
        /// </summary>
        private const int MaxLogDays = 3;

        private const string ReportFileName = "support_report.html";

        private static readonly Regex DayFolderName = new Regex(@"^\d{8}$", RegexOptions.Compiled);

        /// <summary>
        /// Finds the most recent day folders (named yyyyMMdd) under the log root that hold files,
        /// newest first, and writes the report text into the newest one so it travels with the
        /// logs. The list is never null, also when false is returned (no log root, or it can't be
        /// read).
        /// </summary>
        public static bool PrepareLogZipData(string reportText, out List<string> logFolders)
        {
            logFolders = new List<string>();
            try
            {
                var root = AddinModule.BaseLogPath;
                if (!Directory.Exists(root))
                {
                    logger.Info($"No log folder at {root}.");
                    return false;
                }

                logFolders.AddRange(Directory.GetDirectories(root)
                    .Where(d => DayFolderName.IsMatch(Path.GetFileName(d)))
                    .Where(d => Directory.EnumerateFiles(d, "*", SearchOption.AllDirectories).Any())
                    .OrderByDescending(d => Path.GetFileName(d), StringComparer.Ordinal)
                    .Take(MaxLogDays));

                if (logFolders.Count > 0)
                {
                    File.WriteAllText(Path.Combine(logFolders[0], ReportFileName),
                        "<html><body>" + reportText + "</body></html>", Encoding.UTF8);
                }
                logger.Info($"Found {logFolders.Count} log folder(s) for the report.");
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Can't prepare the log files for the report.");
                return false;
            }
        }

        /// <summary>
        /// Zips the folders (none when the list is null or empty), then sends the report from the
        /// Outlook account of the given address (Outlook's default account when there is none).
        /// The add-in's own send checks are skipped for this e-mail. Returns false when anything
        /// fails; the failure is logged.
        /// </summary>
        public static bool SendCPLogs(List<string> logFolders, string portal, string clientId, string userKey, string email, string transactionId, string reportText)
        {
            string zipPath = null;
            try
            {
                if (logFolders != null && logFolders.Count > 0)
                {
                    zipPath = Path.Combine(Path.GetTempPath(), "PelleMex", $"logs_{MakeFileNamePart(transactionId)}.zip");
                    ZipFolders(logFolders, zipPath);
                }

                var body = new StringBuilder();
                body.Append("<html><body style=\"font-family: Arial, sans-serif; font-size: 10pt;\">");
                body.Append("<table cellpadding=\"2\">");
                Row(body, "Transaction", HttpUtility.HtmlEncode(transactionId));
                Row(body, "Portal", portal);
                Row(body, "Client id", HttpUtility.HtmlEncode(clientId));
                Row(body, "User key", HttpUtility.HtmlEncode(userKey));
                Row(body, "Account", HttpUtility.HtmlEncode(email));
                Row(body, "Sent", DateTime.UtcNow.ToString("u", CultureInfo.InvariantCulture));
                body.Append("</table><p>").Append(reportText).Append("</p></body></html>");

                var subject = $"Error report {transactionId} ({email})";

                AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                {
                    using (var cc = new CComContainer())
                    {
                        var mailItem = (MailItem)cc.Add(AddinModule.CurrentInstance.outlookApp.CreateItem(OlItemType.olMailItem));
                        var account = FindAccount(cc, email);
                        if (account != null)
                        {
                            mailItem.SendUsingAccount = account;
                        }
                        mailItem.To = SupportEmailAddress;
                        mailItem.Subject = subject;
                        mailItem.HTMLBody = body.ToString();
                        if (zipPath != null)
                        {
                            cc.Add(mailItem.Attachments.Add(zipPath, Type.Missing, Type.Missing, Type.Missing));
                        }
                        // Marked so the add-in's ItemSend handler lets the report through as it is.
                        SendStopper.Stop(mailItem);
                        mailItem.Send();
                    }
                });

                logger.Info($"Sent error report {transactionId} to {SupportEmailAddress}.");
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Can't send error report {transactionId}.");
                return false;
            }
            finally
            {
                if (zipPath != null)
                {
                    try
                    {
                        File.Delete(zipPath);
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex, $"Can't delete {zipPath}.");
                    }
                }
            }
        }

        /// <summary>
        /// Each folder becomes a folder of the zip under its own name. Files are read while the
        /// logger may still be writing them, so they are opened with shared access.
        /// </summary>
        private static void ZipFolders(IEnumerable<string> folders, string zipPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            using (var zip = new ZipOutputStream(File.Create(zipPath)))
            {
                zip.SetLevel(9);
                var buffer = new byte[81920];
                foreach (var folder in folders)
                {
                    var folderName = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        var relative = file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        try
                        {
                            using (var input = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                            {
                                zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(folderName + "/" + relative))
                                {
                                    DateTime = File.GetLastWriteTime(file)
                                });
                                int read;
                                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    zip.Write(buffer, 0, read);
                                }
                                zip.CloseEntry();
                            }
                        }
                        catch (IOException ex)
                        {
                            logger.Warn(ex, $"Leaving {file} out of the report.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Outlook account sending as the address, compared without case; null when none does.
        /// </summary>
        private static Account FindAccount(CComContainer cc, string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return null;
            }
            var accounts = cc.Add(AddinModule.CurrentInstance.outlookApp.Session.Accounts);
            for (var i = 1; i <= accounts.Count; i++)
            {
                var account = cc.Add(accounts[i]);
                if (string.Equals(account?.SmtpAddress, email, StringComparison.OrdinalIgnoreCase))
                {
                    return account;
                }
            }
            return null;
        }

        private static void Row(StringBuilder body, string name, string valueHtml)
        {
            body.Append("<tr><td><b>").Append(name).Append("</b></td><td>").Append(valueHtml).Append("</td></tr>");
        }

        private static string MakeFileNamePart(string value)
        {
            var part = string.IsNullOrEmpty(value) ? DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) : value;
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                part = part.Replace(c, '_');
            }
            return part;
        }
    }
}
