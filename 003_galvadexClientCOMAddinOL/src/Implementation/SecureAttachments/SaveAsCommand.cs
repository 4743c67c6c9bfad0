/*
 * Saves a secure attachment or folder to a path the user picks: the command works out a file name,
 * shows a save dialog, and hands the chosen path and download type to the inherited
 * DownloadAttachment. Availability is fixed when the command is built, and an unavailable command
 * shows the no-access notice instead of downloading. Failures during execution are logged, not
 * rethrown.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using static torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules.ReadingMessageAttachments;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using Microsoft.Win32;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace galvadex.Client.COMAddin.OL.Implementation.SecureAttachments
{
    [ComVisible(false)]
    public class SaveAsCommand : AbstractDownloadAttachmentCommand
    {
        private MailAttachment attachment;
        private readonly SecureMessageViewModel message;
        private string DownloadName;
        private Func<string> appendToFileName;
        private AttachmentDownloadType downloadType;
        private Logger logger;

        public SaveAsCommand(SecureMessageViewModel message, MailAttachment attachment, AttachmentDownloadType downloadType = AttachmentDownloadType.Converted, Func<string> appendToFileName = null)
        {
            logger = LogManager.GetCurrentClassLogger();
            this.appendToFileName = appendToFileName;
            this.attachment = attachment;
            this.message = message;
            this.downloadType = downloadType;
            // Available while the message is not expired and the attachment deadline has not
            // passed, or, regardless of those, when the message sender equals the binding's portal
            // user.
            this.IsAvailable = (!message.IsExpired && !attachment.IsDeadlinePassed) || (message?.Details.Sender == message.Binding?.PortalUser);
        }

        /// <summary>
        /// Folders are looked up by FolderGuid among the message's folders; other attachments by
        /// AttachmentGuid among plain attachments, then e-signature documents. Returns null when
        /// nothing matches.
        /// </summary>
        private MenuInfo GetMenuInfo()
        {
            // Ugly workaround for sloppy object model.
            MailAttachment mailAttachment = null;
            if (attachment.IsFolder)
            {
                mailAttachment = message.Folders.FirstOrDefault(folder => folder.AttachmentGuid == attachment.FolderGuid);
            }
            else
            {
                mailAttachment = message.Attachments.FirstOrDefault(att => att.AttachmentGuid == attachment.AttachmentGuid)
                    ?? (MailAttachment)message.ESignatureDocuments.FirstOrDefault(e => e.AttachmentGuid == attachment.AttachmentGuid);
            }
            if (mailAttachment == null)
                return null;
            return new MenuInfo()
            {
                attachment = mailAttachment,
                attachmentInfo = mailAttachment.AttachmentInfo
            };
        }

        public override async Task OnExecuteAsync(object parameter)
        {
            if (!IsAvailable)
            {
                ShowNoAccess(message, attachment);
                return;
            }

            try
            {
                var downloadName = attachment.IsFolder ? ((FolderAttachmentViewModel)attachment).DisplayNameWithExtensionLower : attachment.DisplayName;

                // Converted downloads of PDF-format attachments take a .pdf extension, e.g.
                // "Report.docx" becomes "Report.pdf".
                if (downloadType == AttachmentDownloadType.Converted
                    && attachment.Format == ".PDF")
                {
                    downloadName = Path.ChangeExtension(downloadName, "pdf");
                }
                // If we need to append something to downloadName
                if (appendToFileName != null)
                {
                    // There is no extension (e.g. a folder?)
                    string extension = Path.GetExtension(downloadName);
                    // The suffix goes before the extension when there is one: with a suffix of "
                    // (2)", "Report.pdf" becomes "Report (2).pdf" and "Notes" becomes "Notes (2)".
                    if (string.IsNullOrEmpty(extension))
                    {
                        downloadName = downloadName + appendToFileName();
                    }
                    else
                    {
                        downloadName = Path.GetFileNameWithoutExtension(downloadName) + appendToFileName() + extension;
                    }
                }
                var menuInfo = GetMenuInfo();
                // Cancelling the dialog ends the command without any download.
                if (!GetSaveFilePath(attachment, downloadName ?? DownloadName ?? attachment.DisplayName, out string saveFilePath))
                    return;


                // The final flag is true only for Converted downloads.
                await DownloadAttachment(message, attachment, saveFilePath,downloadType, downloadType == AttachmentDownloadType.Converted);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Folders always get the zip filter; other files get it only when the name ends in .zip in
        /// any letter case, otherwise the all-files filter. ShowDialog returns a nullable bool, so
        /// both false and null count as cancel and yield a null path.
        /// </summary>
        private static bool GetSaveFilePath(MailAttachment attachment, string downloadName, out string saveFilePath)
        {
            var sfd = new SaveFileDialog();
            sfd.FileName = downloadName;
            if (attachment is FolderAttachmentViewModel)
            {
                sfd.Filter = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.ZipFiles];
            }
            else
            {
                var extension = Path.GetExtension(downloadName).ToLower();
                sfd.Filter = extension == ".zip"
                    ? SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.ZipFiles]
                    : SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.AllFiles];
            }

            sfd.Title = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.DonwnloadAllQuestion] +" "+ downloadName;
            var dialogResult = sfd.ShowDialog();
            if (dialogResult != true)
            {
                saveFilePath = null;
                return false;
            }
            saveFilePath = sfd.FileName;
            return true;
        }
    }
}
