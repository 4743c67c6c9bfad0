/*
 * Adds more e-signature documents to a secure message being composed. Before a run it refuses
 * guests and takes a send lock, which blocks sending and refuses a second run until
 * OnExecuteAsync's finally block releases it. OnExecuteAsync resolves the account binding, gets
 * file paths from its argument or an open-file dialog, filters them and freezes activation
 * settings. AddAttachments then drops restricted files, lists the rest as pending documents,
 * uploads them and sets their deadlines. If the upload fails, the new documents are taken off the
 * list again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.ViewModels;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.Win32;
using NLog;
using RestSharp;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;

namespace galvadex.Client.COMAddin.OL.Implementation.ESignature
{
    public class AddAnotherEsignatureDocumentCommand : AsyncCommand
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly SecureMessageViewModel message;
        /// <summary>
        /// Holds the send lock while a run is in progress; null means no run holds it.
        /// </summary>
        private IDisposable lockSend = null;

        public AddAnotherEsignatureDocumentCommand(SecureMessageViewModel message)
        {
            this.message = message;
            // Because && short-circuits, the lock is taken only after CanAddEsignatureDocument
            // passes, so a refused run never holds it.
            BeforeExecuteFunc = () => CanAddEsignatureDocument(message) && SetLockSend();
        }

        private bool SetLockSend()
        {
            // A second start while the lock is held returns false instead of taking another lock.
            if (lockSend != null) return false;
            lockSend = message.LockSend();
            return true;
        }

        public override async Task OnExecuteAsync(object arg)
        {
            try
            {
                // If MakeSecureWithUi returns false the run stops here; the finally block still
                // releases the lock.
                if (!message.MakeSecureWithUi()) { logger.Info("Cancelling add e-sig doc because no default."); return; }

                var binding = message?.PenInfo?.Binding ?? message?.Binding;
                if (binding == null)
                {
                    ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonBody],
                        SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonTitle]);
                    return;
                }

                // An argument that is a sequence of paths is used as is. Any other argument,
                // including null, opens the file dialog instead.
                var filenames = (arg as IEnumerable<string>)?.ToList();
                if (filenames == null )
                {
                    var dlg = CreateOpenDialog();
                    if (dlg.ShowDialog() != true) 
                        return;
                    filenames = new List<string>(dlg.FileNames);
                    if (filenames == null || filenames.Count == 0) return;
                }
                // Only the paths that FileUtils.FilterFiles keeps go on; if it keeps none the
                // command ends without a message.
                var filtered = FileUtils.FilterFiles(filenames).ToList();
                
                if (!filtered.Any()) return;

                // Once documents are being added, users can no longer change or see activations.
                // This is applied through the add-in's runner before the upload begins.
                await AddinModule.CurrentInstance.Runner.Run(
                    () =>
                    {
                        message.CanUserChangeActivation = false;
                        message.ShowUserActivations = false;
                    });

                await AddAttachments(binding, filtered);
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown so the caller of the command still sees them.
                logger.Warn(ex, "Can't add another e-sig doc.");
                throw;
            }
            finally { lockSend.Dispose(); lockSend = null; }
        }

        protected async Task AddAttachments(IAccountBinding binding, IEnumerable<string> filenames, bool linked=false, bool autoInclude=true)
        {
            // When e-signature documents are disabled for this message, the user is told and
            // nothing is uploaded.
            if (message.EsigDocumentsState == SecureMessageModuleState.Disabled)
            {
                ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgResourceKey.Pellemex.DISABLED_FEATURE.BODY_NOTE],
                    SecMsgResources.Instance[SecMsgResourceKey.Compose.GUEST_CHANGE_SUBJECT_LOCKED.TITLE]);
                return;
            }
            
            // Grab the Session settings
            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
            var settings = binding.ServiceSettings;

            var isRestrictedEnable = settings?.RestrictedExtensions?.Enabled == true;
            var restrictedExtensions = settings?.RestrictedExtensions?.Extensions;
            // Files are only checked against the extension list when the account's
            // restricted-extension setting is enabled. The resulting list feeds both the popup and
            // the removal below.
            var forbiddenFiles = RestrictAttachmentUtils.GetForbiddenFiles(isRestrictedEnable, restrictedExtensions, filenames.ToList());
            if (forbiddenFiles.Any())
            {
                // The popup runs on its own thread, so the allowed files are uploaded without
                // waiting for the user to close it.
                new System.Threading.Thread(() =>
                {
                    ToolbarMessage.ShowOk(RestrictAttachmentUtils.GetRestrictAttachmentPopupMessage(forbiddenFiles),
                        SecMsgResources.Instance[SecMsgResourceKey.Pellemex.RESTRICTED_FILE_TITLE]);
                }).Start();
            }

            filenames = RestrictAttachmentUtils.RemoveForbiddenFiles(filenames.ToList(), forbiddenFiles);

            if (filenames.Count() == 0)
                return;

            // Set up attachment queue and then perform the upload.
            var newAttachments = filenames.Select(fn => new { fn, fi = new FileInfo(fn) })
                                           .Select(a => new ESignatureAttachmentViewModel(null)
                                           {
                                               IsActive = false,
                                               Size = a.fi.Length,
                                               DisplayName = Path.GetFileName(a.fi.FullName),
                                               FullPath = a.fi.FullName,
                                               IsIncluded = autoInclude,
                                               IsLinked = linked,
                                               AttachmentStatus = SecureMessaging.Messaging.API.ServiceModel.Enumerations.AttachmentStatusEnum.Pending,
                                               IsCompose = true,
                                               ServiceUrl = settings.WebAppLink 
                                           })
                                           .ToList();
            newAttachments.ForEach(doc => PelleMexVMFactory.AssignAttachmentCommands(message, doc, null));
            // Each document is inserted at index 0, so files A, B and C appear at the top as C, B,
            // A.
            newAttachments.ForEach(na => message.ESignatureDocuments.Insert(0, na));

            // The upload needs the server's MessageGuid, which exists only once pre-creation has
            // finished.
            await message.WaitForPrecreate();

            DateTime? deadline = null;
            // With deadlines enabled and a default of 7, every new document is due seven days from
            // the current local time. Otherwise the deadline stays null.
            if (settings.EnableESignatureDeadline.Enabled == true)
            {
                deadline = DateTime.Now.AddDays((double)settings.DefaultESignatureDeadline);
            }
            foreach (var na in newAttachments) na.Deadline = deadline;
            var handler = new AttachmentHandler(true, 0);

            var client = await message.GetClient();

            // The documents panel is expanded on the UI thread so the new entries are visible
            // during the upload.
            if (!message.IsEsignatureDocsExpanded)
            {
                await AddinModule.CurrentInstance.Runner.RunInUIThread(
                    () => { message.IsEsignatureDocsExpanded = true; });
            }

            try
            {
                await handler.UploadAttachments(client, binding, message.NewMessageDetails.MessageGuid, newAttachments, null, true, false);
                // The upload sends name and length only; the deadline makes each one an e-signature document.
                foreach (var na in newAttachments)
                    await client.ExecuteTaskAsync(new SetESignatureDeadline { AttachmentGuid = na.AttachmentGuid, ESignatureDeadline = na.Deadline }, Method.PUT);
            }
            catch(Exception ex)
            {
                logger.Error(ex, "Failed to add e-sig documents. Removing documents from slip.");
                // Every new document is removed, including any that uploaded before the failure,
                // and then the error is rethrown.
                newAttachments.ForEach(na => message.ESignatureDocuments.Remove(na));
                throw;
            }
        }

        public static bool CanAddEsignatureDocument(SecureMessageViewModel message)
        {
            // A message with no pen info, or one composed by a guest, cannot take e-signature
            // documents. The user is told why and false is returned.
            if (message.PenInfo == null || message.PenInfo.IsGuest)
            {
                ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgAddinResourceKey.ESignature.AddDocument.DeactivatedBody],
                    SecMsgResources.Instance[SecMsgAddinResourceKey.ESignature.AddDocument.DeactivatedTitle]);
                return false;
            }
            return true;
        }

        private OpenFileDialog CreateOpenDialog()
        {
            // Each inner array is a label followed by its extensions. The first entry covers all
            // the types of the other three.
            var dlg = new OpenFileDialog
                {
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Multiselect = true,
                    Title = SecMsgResources.Instance[SecMsgAddinResourceKey.ESignature.AddDocument.Title],
                    ValidateNames = true,
                    Filter = new[] {
                        new [] {SecMsgResources.Instance[SecMsgAddinResourceKey.ESignature.AddDocument.Types.AllTypes], "doc", "docx", "xls","xlsx","ppt","pptx", "jpg","jpeg","gif","png", "pdf"},
                        new [] {SecMsgResources.Instance[SecMsgAddinResourceKey.ESignature.AddDocument.Types.OfficeDocs], "doc", "docx", "xls","xlsx","ppt","pptx"},
                        new [] {SecMsgResources.Instance[SecMsgAddinResourceKey.ESignature.AddDocument.Types.Images], "jpg","jpeg","gif","png"},
                        new [] {SecMsgResources.Instance[SecMsgAddinResourceKey.ESignature.AddDocument.Types.PDF],"pdf"}
                    }.AsDialogFilter()
                };
            return dlg;
        }
    }
}
