/*
 * Attaches local files to a secure message view model and starts their upload. OnExecuteAsync
 * holds the message's send lock for the whole run, makes the message secure through the UI, takes
 * file paths from the argument or an open-file dialog, stops the outer pane from changing
 * activations, filters the paths and hands them to AddAttachments. AddAttachments enforces the
 * size limit and restricted extensions, inserts new attachment rows on the runner, waits for the
 * message to be precreated and then uploads the files under its message GUID. Failures are logged,
 * and a total over the size limit is reported to the user with that limit.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public class AddSecureFileCommand : AsyncCommand
    {
        private SecureMessageViewModel message;
        /// <summary>
        /// Non-null while an execution is in progress; it is acquired in BeforeExecuteFunc and
        /// released in the finally block of OnExecuteAsync.
        /// </summary>
        private IDisposable lockSend;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public AddSecureFileCommand(SecureMessageViewModel message)
        {
            this.message = message;
            BeforeExecuteFunc = () =>
            {
                // Refuses a second execution while the previous run still holds the lock from
                // message.LockSend.
                if (lockSend != null) return false;
                lockSend = message.LockSend();
                return true;
            };
        }

        public override async Task OnExecuteAsync(object arg)
        {
            try
            {
                // Nothing is attached unless the message can be made secure; the lock is still
                // released in finally.
                if (!message.MakeSecureWithUi())
                {
                    logger.Info("Cancelling add e-sig doc because no default.");
                    return;
                }
                // Any IEnumerable<string> argument skips the dialog. An argument of another type,
                // or null, opens the dialog, and a cancelled dialog leaves fileNames null so
                // nothing is added.
                var fileNames = (arg as IEnumerable<string>)?.ToList();
                if (fileNames == null)
                {
                    var dlg = new Microsoft.Win32.OpenFileDialog
                    {
                        Multiselect = true,
                        CheckFileExists = true,
                        CheckPathExists = true
                    };

                    if (dlg.ShowDialog() == true)
                        fileNames = dlg.FileNames.ToList();
                }
                if (fileNames != null && fileNames.Any())
                {
                    // Runs on the add-in runner before any file is added, so the outer pane loses
                    // activation control once an add begins, even if every file is later filtered
                    // out or rejected.
                    await AddinModule.CurrentInstance.Runner.Run(() =>
                    {
                        // Don't allow changing activations after adding FROM THE OUTSIDE taskpane.
                        // The user can still change them from the secure taskpane (they exist),
                        // but don't allow changes from the OUTSIDE tp.
                        message.CanUserChangeActivation = false;
                        message.ShowUserActivations = false;
                    });

                    // FilterFiles may shrink the list; if nothing is left, AddAttachments is not
                    // called.
                    var filesNames = FileUtils.FilterFiles(fileNames).ToList();
                    if (filesNames.Any())
                    {
                        await AddAttachments(filesNames);
                    }
                }
            }
            catch (System.IO.FileLoadException ex)
            {
                // AddAttachments puts the formatted size limit in the exception message, which
                // replaces the {size} placeholder in the localized text.
                logger.Error("File was too large to upload.");
                ToolbarMessage.ShowMessage(SecMsgResources.Instance["*" + SecMsgResourceKey.Pellemex.ATTACHMENTS_SECURE_EMAIL_DISABLE.MESSAGE].Replace("{size}", ex.Message), SecMsgResources.Instance[SecMsgResourceKey.Pellemex.ATTACHMENTS_SECURE_EMAIL_DISABLE.TITLE], EMail2MsgBoxType.e2mOK);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error adding file.");
            }
            finally
            {
                // Releasing the lock here lets BeforeExecuteFunc accept the next execution after
                // success, cancellation or error alike.
                lockSend.Dispose();
                lockSend = null;
            }
        }

        /// <summary>
        /// Add attachments and start uploading them.
        /// </summary>
        /// <returns>The list of new attachments</returns>
        public async Task<List<MailAttachment>> AddAttachments(List<string> fileNames, bool deleteAfterwards = false)
        {
            List<MailAttachment> newAttachments = new List<MailAttachment>();
            // Falls back to the pen binding, which the restricted-extension check and upload below
            // read too.
            var binding = message.Binding ?? message.PenInfo.Binding;

            // The limit applies to the whole message: existing attachments, e-signature documents
            // and folders, plus every new file.
            var maxBytes = binding.ServiceSettings?.MaxMessageFileSizeBytes ?? Configuration.MaxUpload5GB; // default size limiter
            long messageSize = 0;

            foreach (var attachment in message.Attachments)
                messageSize = messageSize + attachment.Size;

            foreach (var docAtt in message.ESignatureDocuments)
                messageSize = messageSize + docAtt.Size;

            foreach (var fldAtt in message.Folders)
                messageSize = messageSize + fldAtt.Size;

            // The total is checked cumulatively before anything is inserted, so one overflow
            // rejects the whole batch. Example: with a 10 MB limit, 6 MB already attached and new
            // files of 3 MB and 2 MB, the total goes to 9 MB and then 11 MB, and the exception is
            // thrown. Restricted files also count here because they are removed only later.
            foreach (string fileName in fileNames)
            {
                FileInfo fileInfo = new FileInfo(fileName);
                messageSize = messageSize + fileInfo.Length;
                if (messageSize > maxBytes)
                {
                    throw new System.IO.FileLoadException(ByteSizeHelper.GetValueWithSizeUnitInBestSuitedUnitForValue(maxBytes) ?? "");
                }
            }

            bool getRestrictedExtensionsEnabled = binding.ServiceSettings?.RestrictedExtensions?.Enabled == true;
            List<string> getRestrictedExtensionsExtensions = binding.ServiceSettings?.RestrictedExtensions?.Extensions;
            IEnumerable<string> forbiddenFilesNames = RestrictAttachmentUtils.GetForbiddenFiles(getRestrictedExtensionsEnabled, getRestrictedExtensionsExtensions, fileNames);
            if (forbiddenFilesNames.Any())
            {
                // The warning runs on its own thread, so the remaining allowed files are added
                // without waiting for the user to close it.
                new Thread(() =>
                {
                    ToolbarMessage.ShowOk(
                        RestrictAttachmentUtils.GetRestrictAttachmentPopupMessage(forbiddenFilesNames),
                        SecMsgResources.Instance[SecMsgResourceKey.Pellemex.RESTRICTED_FILE_TITLE]);
                }).Start();
            }

            // remove the provided forbidden files from the full list of supplied files
            // so if there is anything in the rest of the list that's okay still gets added
            fileNames = RestrictAttachmentUtils.RemoveForbiddenFiles(fileNames, forbiddenFilesNames);
            // Every file was restricted, so nothing is inserted or uploaded.
            if (fileNames.Count == 0)
            {
                return newAttachments;
            }

            // Without a binding, or without a session for it, no attachments are added and an
            // empty list is returned.
            if (binding == null || AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding) == null)
            {
                return new List<MailAttachment>();
            }

            var settings = binding?.ServiceSettings;

            // Rows are inserted on the runner at index 0, so each later file ends up above the
            // earlier one. Files that no longer exist are skipped and never uploaded.
            await AddinModule.CurrentInstance.Runner.Run(() =>
            {
                for (int i = 0; i < fileNames.Count; i++)
                {
                    string fileName = fileNames[i];
                    FileInfo fileInfo = new FileInfo(fileName);

                    if (System.IO.File.Exists(fileName))
                    {
                        MailAttachment attachment = null;
                        // New rows start as uploading and not yet uploaded. The returned list
                        // holds these same instances that were inserted into message.Attachments.
                        message.Attachments.Insert(0, attachment = new MailAttachment
                        {
                            ServiceUrl = settings?.WebAppLink,
                            FullPath = fileInfo.FullName,
                            DisplayName = fileInfo.Name, Size = fileInfo.Length,
                            Format = fileInfo.Extension.ToUpper(),
                            AttachmentStatus = AttachmentStatusEnum.Ready,
                            IsActive = true,
                            IsIncluded = true,
                            IsLinked = false,
                            IsCompose = true,
                            IsUploaded = false,
                            IsUploading = true,
                        });
                        newAttachments.Add(attachment);
                    }
                }
            });

            // The upload uses NewMessageDetails.MessageGuid, so the precreated message must exist
            // before UploadAttachments is called.
            await message.WaitForPrecreate();
            AttachmentHandler handler = new AttachmentHandler(true, 0);
            var restClient = await message.GetClient();

            // Expands the attachment list on the UI thread so the new rows are visible.
            if (!message.IsAttachmentsExpanded)
                await AddinModule.CurrentInstance.Runner.RunInUIThread(() => { message.IsAttachmentsExpanded = true; });

            // Only the new attachments are uploaded, under the precreated message's GUID.
            await handler.UploadAttachments(restClient, binding, message.NewMessageDetails.MessageGuid, newAttachments, null, forceAsync: true, deleteAfterwards);
            return newAttachments;
        }
    }
}
