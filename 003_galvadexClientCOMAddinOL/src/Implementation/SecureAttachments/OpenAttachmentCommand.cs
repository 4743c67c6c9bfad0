/*
 * Opens a secure-message attachment through CUtils.OpenDefaultBrowser, first downloading it into a
 * temporary folder with the base class DownloadAttachment. Availability is fixed at construction
 * from message expiry, attachment deadline, sender and deletion state. If the command is not
 * available it only shows the no-access message. The download path is checked to stay inside the
 * temp folder before anything is written.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using static torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules.ReadingMessageAttachments;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;

namespace galvadex.Client.COMAddin.OL.Implementation.SecureAttachments
{
    [ComVisible(false)]
    public class OpenAttachmentCommand : AbstractDownloadAttachmentCommand
    {
        private readonly MailAttachment attachment;
        private readonly SecureMessageViewModel message;
        private readonly Logger logger;

        public OpenAttachmentCommand(SecureMessageViewModel message, MailAttachment attachment)
        {
            logger = LogManager.GetCurrentClassLogger();
            this.attachment = attachment;
            this.message = message;

            // && binds tighter than ||, so a sender who is the portal user overrides expiry and
            // deadline but never deletion. For example, an expired message sent by the portal user
            // stays available unless the attachment is deleted.
            IsAvailable = (!message.IsExpired && !attachment.IsDeadlinePassed ||
                           message?.Details?.Sender == message?.Binding?.PortalUser) && !attachment.IsDeleted;
        }

        /// <summary>
        /// Looks up the entry by guid, first among the message attachments and then among the
        /// e-signature documents, and returns null when neither has it.
        /// </summary>
        private MenuInfo GetMenuInfo()
        {
            torvelia.Client.ToolbarUi.MailAttachment at = (message.Attachments
                                                             .FirstOrDefault(att =>
                                                             att.AttachmentGuid == attachment.AttachmentGuid)
                                                       ?? message.ESignatureDocuments
                                                            .FirstOrDefault(e => e.AttachmentGuid == attachment.AttachmentGuid));

            if (at == null)
            {
                return null;
            }

            var attInfo = at.AttachmentInfo;

            return new MenuInfo
            {
                attachment = at,
                attachmentInfo = attInfo
            };
        }

        public async override Task OnExecuteAsync(object parameter)
        {
            if (!IsAvailable)
            {
                ShowNoAccess(message, attachment);
                return;
            }
            
            try
            {
                // A compose attachment whose local file still exists is opened in place, with no
                // download.
                if (attachment.IsCompose && !string.IsNullOrEmpty(attachment.FullPath) && File.Exists(attachment.FullPath))
                {
                    CUtils.OpenDefaultBrowser(attachment.FullPath);
                    return;
                }

                var tempFolder = CfsHelper.CreateTempFolder();
                // Path.GetFileName keeps only the last segment of DisplayName, dropping any
                // directory part.
                var tempPath = Path.Combine(tempFolder, Path.GetFileName(attachment.DisplayName));

                if (attachment.IsEsign)
                {
                    // E-sign documents are saved with a .pdf extension.
                    tempPath = Path.ChangeExtension(tempPath, "pdf");
                }

                // A name such as ".." survives GetFileName and would resolve to the temp folder's
                // parent. This check rejects it before any file is created.
                if (!IsInsideFolder(tempFolder, tempPath))
                {
                    logger.Error("Attachment name {0} does not resolve to a file inside the temporary folder", attachment.DisplayName);
                    return;
                }

                // Always requested as Compose without the PDF file type, including for e-sign
                // attachments.
                await DownloadAttachment(message, attachment, tempPath, downloadType: AttachmentDownloadType.Compose, fileTypeIsPdf: false);

                CUtils.OpenDefaultBrowser(tempPath);
            }
            catch (Exception x)
            {
                // Any failure, including service errors rethrown by the download, is logged here
                // and not passed on.
                logger.Error(x);
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // Appending one separator stops a sibling such as C:\T\ab from matching the folder
            // C:\T\a. The length test then rejects the folder path itself.
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) && full.Length > baseFull.Length;
        }
    }
}
