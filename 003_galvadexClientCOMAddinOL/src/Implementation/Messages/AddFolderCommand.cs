/*
 * Attaches a whole local folder to a secure message that is being composed. The pre-execute hook
 * takes the message's send lock, and the finally block of OnExecuteAsync releases it, so a second
 * run cannot start while one is in progress. OnExecuteAsync gets the folder path from its argument
 * or from a folder picker, rejects non-folders and empty folders, freezes the activation options,
 * then calls AddFolder. AddFolder checks the size limit and restricted extensions, creates a root
 * folder on the server, lists it in the message and uploads the files. A size overflow reaches
 * OnExecuteAsync as a FileLoadException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;
using SecMsg.ClientLib;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    /// <summary>
    /// Each instance is bound to one message and keeps lockSend between the pre-execute hook and
    /// the end of OnExecuteAsync.
    /// </summary>
    public class AddFolderCommand:  AsyncCommand
    {
        private readonly SecureMessageViewModel message;
        /// <summary>
        /// Set when BeforeExecuteFunc succeeds and cleared in the finally block of OnExecuteAsync;
        /// a non-null value means an add is in progress.
        /// </summary>
        private IDisposable lockSend;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        
        public AddFolderCommand(SecureMessageViewModel message)
        {
            this.message = message;
            // Returning false while the lock is held refuses a second execution, so overlapping
            // clicks do not start two uploads.
            BeforeExecuteFunc = () =>
            {
                if (lockSend != null) return false;
                lockSend = message.LockSend();
                return true;
            };
        }

        public override async Task OnExecuteAsync(object arg)
        {
            string rootFolderName = "";
            List<string> folderFileNames = new List<string>();
            logger.Trace("AddFolderCommand :: Adding folder algorithm starts");
            try
            {
                // The message must be made secure first. If the user declines, the command stops,
                // and the finally block still releases the send lock.
                if (!message.MakeSecureWithUi())
                {
                    logger.Warn("Cancelling add folder because no default.");
                    return;
                }
                // A non-empty string argument is used directly as the folder path. Null or a
                // non-string argument leads to the picker.
                rootFolderName = arg as string;
                if (string.IsNullOrEmpty(rootFolderName))
                {
                    logger.Trace("AddFolderCommand :: Adding folder from right side panel.");
                    using ( var container = new CComContainer())
                    {
                        // The active inspector form is looked up before the modal dialog opens, so
                        // focus can be handed back to it afterwards.
                        var inspectorForm = AddinModule.CurrentInstance.GetActiveInspectorForm(message.GetMailItem(container));
                        using (var folderDialog = new CommonOpenFileDialog())
                        {
                            logger.Trace("AddFolderCommand :: Opening folder dialog for selecting folder.");
                            folderDialog.IsFolderPicker = true;
                            if (folderDialog.ShowDialog() == CommonFileDialogResult.Ok)
                            {
                                logger.Trace("AddFolderCommand :: User selected some folder.");
                                rootFolderName = folderDialog.FileName;
                                // A path that does not exist makes GetAttributes throw, which
                                // lands in the general catch and is only logged. A picked file
                                // shows an error and returns without attaching.
                                if (File.GetAttributes(rootFolderName).HasFlag(FileAttributes.Directory))
                                {
                                    logger.Trace($"AddFolderCommand :: Folder attached from right side panel. Selected folder: {rootFolderName}.");
                                }
                                else
                                {
                                    logger.Warn(
                                        "AddFolderCommand :: User select file instead of folder. Tooolbar message for user in UI is shown");
                                    ToolbarMessage.ShowMessage(
                                        SecMsgResources.Instance[
                                            SecMsgResourceKey.FOLDER.NO_FOLDER_SELECTED_ERROR.MESSAGE],
                                        SecMsgResources.Instance[
                                            SecMsgResourceKey.FOLDER.NO_FOLDER_SELECTED_ERROR.TITLE],
                                        EMail2MsgBoxType.e2mOK);
                                    return;
                                }
                            }

                            // This runs whether the dialog was confirmed or cancelled. On cancel
                            // rootFolderName stays empty, so the next check skips the attach.
                            if (inspectorForm != null)
                            {
                                logger.Trace(
                                    $"AddFolderCommand :: Returning back focus to inspector window after selecting folder.");
                                inspectorForm.Focus();
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(rootFolderName)) //Handle attach folder from both ribbon button or right side panel. In second case after selecting folder variable rootFolderName must not be empty. 
                {
                    logger.Trace("AddFolderCommand :: Adding folder from ribbon button.");
                    // Files in all subdirectories are listed. If the whole tree holds no files,
                    // the folder counts as empty even when it has subfolders.
                    var folderFilesToUpload = Directory.GetFiles(rootFolderName, "*.*", SearchOption.AllDirectories);
                    folderFileNames = folderFilesToUpload.ToList();
                    logger.Trace($"Attach folder :: Folder contains following filenames \n: {string.Join(",", folderFileNames)}");
                    if (folderFileNames.Any())
                    {
                        // Activation choices are frozen before the upload starts.
                        await AddinModule.CurrentInstance.Runner.Run( () =>
                        {
                            message.CanUserChangeActivation = false;
                            message.ShowUserActivations = false;
                        });
                        // The filtered list only decides whether to go on; AddFolder receives the
                        // full, unfiltered list. If every file is filtered out, nothing is
                        // attached and no message is shown.
                        var includedFiles = FileUtils.FilterFiles(folderFileNames).ToList();
                        if(includedFiles.Any())
                        {
                            // Expanding the folder section changes the view model, so it runs on
                            // the UI thread.
                            await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                            {
                                message.IsFoldersExpanded = true;
                            });
                            logger.Trace("AddFolderCommand :: Start adding folder for message.");
                            await AddFolder(rootFolderName, folderFileNames);
                        }
                    }
                    else
                    {
                        ToolbarMessage.ShowMessage(SecMsgResources.Instance[SecMsgAddinResourceKey.Folder.EmptyFolderAttached.Message],
                            SecMsgResources.Instance[SecMsgAddinResourceKey.Folder.EmptyFolderAttached.Title],
                            EMail2MsgBoxType.e2mOK);
                        logger.Warn($"Empty folder was attached to secure message.");
                        return;
                    }
                }
            }
            catch (FileLoadException e)
            {
                logger.Error("Folders was too large to upload.");
                ToolbarMessage.ShowMessage(SecMsgResources.Instance["*"+SecMsgResourceKey.Pellemex.ATTACHMENTS_SECURE_EMAIL_DISABLE.MESSAGE].Replace("{size}", e.Message),
                    SecMsgResources.Instance[SecMsgResourceKey.Pellemex.ATTACHMENTS_SECURE_EMAIL_DISABLE.TITLE],
                    EMail2MsgBoxType.e2mOK);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error adding folder " + rootFolderName);
            }
            finally
            {
                lockSend.Dispose();
                // Clearing the field lets BeforeExecuteFunc accept the next run.
                lockSend = null; // let most other commands work again
            }
        }

        /// <summary>
        /// Validates, registers and uploads one folder. The size and restriction checks both run
        /// before any server call, so a rejected folder is never created or listed in the message.
        /// </summary>
        public async Task AddFolder(string folderName, List<string> folderFileNames)
        {
            // The message's own binding is preferred and the pen binding is the fallback. The
            // limit falls back to Configuration.MaxUpload5GB when the backend reports none.
            var backend = message.Binding ?? message.PenInfo.Binding;
            var maxMessageFileSize = backend.ServiceSettings?.MaxMessageFileSizeBytes ?? Configuration.MaxUpload5GB;
            // The directory is listed again here for the size and restriction checks, while the
            // upload further down uses folderFileNames from the caller.
            var fileNames = Directory.GetFiles(folderName, "*.*", SearchOption.AllDirectories).ToList();
            long folderSize = 0L;
            long messageSize = 0L;
            // The limit applies to the whole message, so the attachments, e-signature documents
            // and folders already present are added to the total first.
            foreach (var att in message.Attachments)
                messageSize += att.Size;
            foreach (var att in message.ESignatureDocuments)
                messageSize += att.Size;
            foreach (var att in message.Folders)
                messageSize += att.Size;
            // The check runs after each file, so the scan stops at the first overflow. For
            // example, with 3 MB already attached, a 5 MB limit and files of 1 MB and 2 MB, the
            // total becomes 4 MB, then 6 MB, and the second file throws.
            foreach (var fileName in fileNames)
            {
                var fi = new FileInfo(fileName);
                folderSize += fi.Length;
                messageSize += fi.Length;
                if (messageSize > maxMessageFileSize)
                {
                    throw new FileLoadException(ByteSizeHelper.GetValueWithSizeUnitInBestSuitedUnitForValue(maxMessageFileSize) ?? "");
                }
            }
            
            // The enabled flag is true only when message.Binding reports restricted extensions
            // enabled. A null binding or null settings passes false.
            var forbiddenItems = RestrictAttachmentUtils.GetForbiddenFiles(message.Binding?.ServiceSettings?.RestrictedExtensions?.Enabled == true, message.Binding?.ServiceSettings?.RestrictedExtensions?.Extensions, fileNames);
            
            // One forbidden file blocks the whole folder: the popup lists the forbidden files and
            // nothing is attached.
            if (forbiddenItems.Any())
            {
                logger.Trace($"AddFolderCommand :: User select folder which contain any forbidden file. Forbidden files in selected folder: {string.Join(",", forbiddenItems)}");
                ToolbarMessage.ShowOk(RestrictAttachmentUtils.GetRestrictAttachmentPopupMessage(forbiddenItems), SecMsgResources.Instance[SecMsgResourceKey.Pellemex.RESTRICTED_FILE_TITLE]);
                return;
            }
            
            // Without a session for the backend the method returns silently. This happens after
            // the checks but before any folder is created.
            var session = backend != null ? AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(backend) : null;
            if (session == null)
            {
                logger.Trace("AddFolderCommand :: Session expired");
                return;
            }
            
            GetServiceSettingsResponse settings = backend?.ServiceSettings;
            // The path may have been removed since it was picked. In that case only an error is
            // logged.
            if (Directory.Exists(folderName))
            {
                var rootFolderName = new DirectoryInfo(folderName).Name;
                // The folder is shown as a single zipped item. Its size is the sum computed in the
                // scan, and it starts in the uploading state.
                var newFolder = new FolderAttachmentViewModel
                {
                    IsActive = false,
                    Size = folderSize,
                    DisplayName = rootFolderName,
                    Format = ".ZIP",
                    FullPath = folderName,
                    IsIncluded = true,
                    IsLinked = false,
                    AttachmentStatus = AttachmentStatusEnum.Attached,
                    IsCompose = true,
                    IsUploaded = false,
                    IsUploading = true,
                    ServiceUrl = settings?.WebAppLink,
                };

                // Server calls need the precreated message details, which supply the MessageGuid
                // used below.
                await message.WaitForPrecreate();


                var handler = new AttachmentHandler(true, 0);
                var client = await message.GetClient();
                try
                {
                    // The server returns the folder's GUID, which links the folder row to every
                    // file uploaded into it.
                    var folderGuid =
                        await handler.CreateRootFolder(client, message.Binding, message.NewMessageDetails.MessageGuid,
                            newFolder);
                    logger.Trace(string.Format("AddFolderCommand :: Folder was created successfully. Folder guid: {0}",
                        folderGuid));
                    newFolder.AttachmentGuid = folderGuid;
                    // The folder is put at the top of the list only after the server has created
                    // it.
                    await AddinModule.CurrentInstance.Runner.Run(() =>
                    {
                        message.Folders.Insert(0, newFolder);
                        logger.Trace(
                            "AddFolderCommand :: Folder was attached to the message and displayed in right side panel");
                    });

                    List<MailAttachment> folderFiles = new List<MailAttachment>();
                    // Each file from the caller's list becomes an attachment tagged with the
                    // folder path and GUID, so the upload places it under the new root folder.
                    folderFileNames.Select(folderFileName => new FileInfo(folderFileName)).ToList()
                        .ForEach(folderFileInfo =>
                        {
                            MailAttachment addAttachment = new FolderFileAttachmentViewModel()
                            {
                                FullPath = folderFileInfo.FullName,
                                DisplayName = folderFileInfo.Name,
                                Size = folderFileInfo.Length,
                                Format = folderFileInfo.Extension.ToUpper(),
                                AttachmentStatus = AttachmentStatusEnum.Attached,
                                IsActive = true,
                                IsIncluded = true,
                                IsLinked = false,
                                IsCompose = true,
                                IsUploaded = false,
                                IsUploading = true,
                                ServiceUrl = settings?.WebAppLink,
                                FolderName = folderName,
                                FolderGuid = folderGuid
                            };

                            folderFiles.Add(addAttachment);
                        });
                    logger.Trace("AddFolderCommand :: Start uploading each file in folder");
                    // All files are uploaded in one call, with the folder GUID as the target.
                    await handler.UploadAttachments(client, message.Binding, message.NewMessageDetails.MessageGuid, folderFiles, null, false, false, folderGuid);
                }
                catch (Exception ex)
                {
                    logger.Error(ex,"Failed to create folder. Removing folder from message.");
                    message.Folders.Remove(newFolder);
                }
            }
            else
            {
                logger.Error($"Selected folder does not exists! Selected folder: {folderName}");
            }
        }
    }
}
