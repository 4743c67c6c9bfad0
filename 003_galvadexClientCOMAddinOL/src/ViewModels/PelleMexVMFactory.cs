/*
 * Builds a secure-message view model for the Outlook pane and attaches command objects to it and
 * to every attachment, e-signature document and folder entry. Create makes the view model, calls
 * AssignCommands, and then subscribes one handler to the three collections. That handler sends
 * each item added later through AssignAttachmentCommands. For each attachment,
 * AssignAttachmentCommands chooses between the real download-style commands and a message-box
 * command, based on the message's FYEO state and service settings. Outlook items are reached
 * through the add-in's Runner inside a CComContainer that is disposed at the end of each using
 * block, and flipping a mail option saves the message to the web.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Windows.Input;

using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Commands;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules;

using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using galvadex.Client.COMAddin.OL.Implementation.PelleMex;
using galvadex.Client.COMAddin.OL.Implementation.DownloadAll;
using galvadex.Client.COMAddin.OL.Implementation.ESignature;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Models;
using galvadex.Client.COMAddin.OL.Implementation.SecureAttachments;
using galvadex.Client.COMAddin.OL.Panes;

using SecureMessaging.Messaging.API.ServiceModel.Enumerations;

using Microsoft.Office.Interop.Outlook;
using NLog;

#endregion

namespace galvadex.Client.COMAddin.OL.ViewModels
{
    /// <summary>
    /// Builds the pellemex view model and wires every command on it and on each of its
    /// attachments.
    /// </summary>
    public static class PelleMexVMFactory
    {
        /// <summary>
        /// Shared logger for the exception caught while clearing the body and for the notice that
        /// an activation is missing.
        /// </summary>
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shows a save dialog pre-filled with the attachment's display name. It returns true with
        /// the chosen path only when the dialog result is true.
        /// </summary>
        private static bool GetSaveFilePath(MailAttachment attachment, out string saveFilePath)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog { FileName = attachment.DisplayName };
            dlg.Filter = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.AllFiles];
            dlg.Title = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.DonwnloadAllQuestion] + " " + attachment.DisplayName;

            // Show save file dialog box
            var result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                saveFilePath = dlg.FileName;
                return true;
            }
            else
            {
                // ShowDialog returns a nullable bool, so both a cancel (false) and null end up
                // here, giving false and a null path.
                saveFilePath = null;
                return false;
            }
        }

        /// <summary>
        /// AssignCommands is called without an activation, so it tries to resolve one from
        /// vm.PenInfo before any collection handlers exist.
        /// </summary>
        public static SecureMessageViewModel Create(WpfPelleMexControl control, bool useDemoData = false)
        {
            var vm = new SecureMessageViewModel();

            AssignCommands(control, vm, null, useDemoData);

            // These subscriptions come after AssignCommands, so entries already present are wired
            // there and only entries added later are wired here. All three collections share one
            // handler.
            vm.ESignatureDocuments.CollectionChanged += (s, e) => Attachments_CollectionChanged(s, e, vm);
            vm.Attachments.CollectionChanged += (s, e) => Attachments_CollectionChanged(s, e, vm);
            vm.Folders.CollectionChanged += (s, e) => Attachments_CollectionChanged(s, e, vm);

            // Clear email body after switch to secure
            ((SwitchToSecureCommand)vm.SwitchSecureCommand).AfterCommandExecute += (s, a) =>
            {
                // The body is cleared only when vm.IsSecure is false once the switch command has
                // run.
                if (!vm.IsSecure)
                {
                    // Unlike SaveAfterToggle, this hands the Outlook work to the Runner with Run
                    // rather than RunAndWait.
                    AddinModule.CurrentInstance.Runner.Run(() =>
                    {
                        // Any exception from fetching or editing the mail item is logged and not
                        // rethrown.
                        try
                        {
                            using (var container = new CComContainer())
                            {
                                var _item = vm.GetMailItem(container);
                                // HTML items are emptied through HTMLBody and every other format
                                // through Body, so the field that matches the item's format is the
                                // one cleared.
                                if (_item.BodyFormat == OlBodyFormat.olFormatHTML)
                                    _item.HTMLBody = "";
                                else
                                    _item.Body = "";
                            }
                        }
                        catch (System.Exception e)
                        {
                            logger.Error(e);
                        }
                    });
                }
            };

            return vm;
        }

        /// <summary>
        /// Wires commands only for added items. Removals, moves and resets carry no NewItems and do
        /// nothing here. The activation passed on is null, so EsigDesignCommand gets no activation
        /// for these items.
        /// </summary>
        private static void Attachments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e, SecureMessageViewModel vm)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (var item in e.NewItems)
                {
                    var att = item as MailAttachment;

                    AssignAttachmentCommands(vm, att, null);
                }
            }
        }

        #region Handler SaveAs

        /// <summary>
        /// Copies the cached file to a path the user chooses, then records that path on the
        /// in-memory info and in the PelleMex data stored on the Outlook item. It returns true
        /// whenever the info exists and its file check passes, even if the dialog is cancelled.
        /// </summary>
        private static bool SaveAs(ReadingMessageAttachments.MenuInfo inf)
        {
            if (inf.attachmentInfo != null && inf.attachmentInfo.CheckIfFileValid())
            {
                string saveFilePath;
                if (GetSaveFilePath(inf.attachment, out saveFilePath))
                {
                    // Overwrite is true, so a file already at the chosen path is replaced.
                    File.Copy(inf.attachmentInfo.FullFileName, saveFilePath, true);
                    inf.attachmentInfo.FullFileName = saveFilePath;

                    using (var container = new CComContainer())
                    {
                        // The mail item is found by its entry ID and added to the container, which
                        // releases it when the block ends.
                        var _mailItem = container.Add<_MailItem>(COlUtils.GetItemFromEntryID(inf.attachment.OutlookMailItemId));

                        // Load, change, save: the stored attachment whose Id matches gets the new
                        // path, and the whole record is written back to the item.
                        var pelleMex = PelleMexInformation.Load(_mailItem);

                        pelleMex.Attachments.FirstOrDefault(att => att.Id == inf.attachmentInfo.Id).FullFileName = saveFilePath;

                        pelleMex.Save(_mailItem);
                    }
                }
                return true;
            }
            return false;
        }

        #endregion Handler SaveAs

        #region Assign commands

        /// <summary>
        /// Sets the flags and commands on one attachment and returns that same instance.
        /// CanDownload and the command choices use the view model's Options and Binding as they are
        /// at call time.
        /// </summary>
        internal static MailAttachment AssignAttachmentCommands(SecureMessageViewModel vm, MailAttachment attachment, CActivation act)
        {
            ESignatureAttachmentViewModel esig = attachment as ESignatureAttachmentViewModel;

            attachment.IsStoreInOlAllowed = vm.IsStoreInOlAllowed;
            // Download is allowed for any non-FYEO message. An FYEO message also needs
            // AllowDownloadOnFYEO enabled and FYEOStatus equal to InFyeo. For example, IsFYEO true
            // with the setting enabled and status InFyeo gives true, while a null settings chain
            // gives false.
            attachment.CanDownload = !vm.Options.IsFYEO || (vm.Binding.ServiceSettings?.AllowDownloadOnFYEO?.Enabled == true && vm.Options.FYEOStatus == FyeoStatus.InFyeo);

            attachment.ShowPreviewCommand = new ShowPreview2Command(vm, attachment);

            // When CanDownload is false, the download, download-original, open and save-in-Outlook
            // commands all show the FYEO-unavailable message instead. For e-signature documents,
            // the save command gets a suffix function that returns null until AllSigned is true
            // and then returns "_signed".
            attachment.DownloadCommand =
                attachment.CanDownload == false
                ? (ICommand)new DisplayMessageCommand(SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.FYEO.FEATURE_UNABLE_TITLE], SecMsgResources.Instance[$"*{SecMsgResourceKey.ViewCompose.FYEO.FEATURE_UNABLE_TEXT}"])
                : (esig != null
                    ? new SaveAsCommand(vm, attachment, AttachmentDownloadType.InBrowser, new Func<string>(() => !esig.AllSigned ? null : "_signed"))
                    : (ICommand)new SaveAsCommand(vm, attachment, AttachmentDownloadType.InBrowser));
            attachment.DownloadOriginalCommand =
                attachment.CanDownload == false
                ? (ICommand)new DisplayMessageCommand(SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.FYEO.FEATURE_UNABLE_TITLE], SecMsgResources.Instance[$"*{SecMsgResourceKey.ViewCompose.FYEO.FEATURE_UNABLE_TEXT}"])
                : (ICommand)new SaveAsCommand(vm, attachment, AttachmentDownloadType.EmailClient);
            attachment.OpenAttachmentCommand =
                attachment.CanDownload == false
                ? (ICommand)new DisplayMessageCommand(SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.FYEO.FEATURE_UNABLE_TITLE], SecMsgResources.Instance[$"*{SecMsgResourceKey.ViewCompose.FYEO.FEATURE_UNABLE_TEXT}"])
                : (ICommand)new OpenAttachmentCommand(vm, attachment);
            // FullPath is read through a lambda each time the command runs, so it reflects the
            // path at that moment rather than at wiring time.
            attachment.OpenLocationCommand =
                new ShowInFolderCommand(() => attachment.FullPath);
            attachment.SaveInOutlookCommand =
                attachment.CanDownload == false
                ? (ICommand)new DisplayMessageCommand(SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.FYEO.FEATURE_UNABLE_TITLE], SecMsgResources.Instance[$"*{SecMsgResourceKey.ViewCompose.FYEO.FEATURE_UNABLE_TEXT}"])
                : (ICommand)new SaveInOutlookCommand(vm, attachment);
            attachment.DeadlineCommand =
                new SetDeadlineCommand(vm, attachment);
            attachment.RemoveCommand =
                new RemoveAttachmentCommand(vm, attachment);
            // act is null when this is reached from the collection-changed handler.
            attachment.EsigDesignCommand =
                new EsigDesignCommand(vm, attachment, act);

            return attachment;
        }

        internal static void AssignCommands(WpfPelleMexControl control, SecureMessageViewModel vm, CActivation activation = null, bool useDemoData = false)
        {
            // An explicit activation wins. Otherwise one is looked up by the PenInfo activation
            // GUID, and a null PenInfo gives a null activation.
            CActivation act = activation ?? (vm.PenInfo == null ? null : CConfig.GetActivationByGUID(vm.PenInfo.ActivationGuid));

            vm.ShowPenInformationCommand = new ShowPenInfoCommand(vm);
            vm.AddSecureFileCommand = new AddSecureFileCommand(vm);
            vm.AddFolderCommand = new AddFolderCommand(vm);
            vm.AddEsigDocumentCommand = new AddAnotherEsignatureDocumentCommand(vm);
            vm.RetrieveFyeoCommand = new RetrieveFyeoCommand(vm);
            vm.RecallCommand = new RecallMessageCommand(vm);
            vm.RetrieveCommand = new RetrieveMessageCommand(vm);
            vm.ReportAnErrorCommand = new ReportAnErrorCommand();
            vm.RefreshCommand = new RefreshPelleMexCommand(control, vm);
            // Log in uses the same refresh command type as Refresh, with the same control and view
            // model.
            vm.LogInCommand = new RefreshPelleMexCommand(control, vm);
            vm.ShowTrackingNumberCommand = new ShowMessageTrackingNumberDetailsCommand(vm);
            vm.ShowInWebAppCommand = new ShowInWebAppCommand(vm);
            vm.UnblockActivationCommand = new UnblockActivationCommand(vm);

            // Stores the check method itself, not its result, so the view model can evaluate it
            // whenever it needs to.
            vm.EsignatureEnabledCheckFunc = AddAnotherEsignatureDocumentCommand.CanAddEsignatureDocument;

            vm.NotifySender = new NotifySenderCommand(vm);

            // The banner link opens only when the binding, the settings and the link are all
            // present; otherwise the command does nothing.
            vm.PoweredByCommand = new ActionCommand(() =>
            {
                if (vm.Binding?.ServiceSettings?.BannerLink != null)
                    COlUtils.OpenBrowser(vm.Binding.ServiceSettings.BannerLink);
            });

            // The lambdas return the collection when the command runs, so entries added after
            // wiring are included.
            vm.DownloadAllCommand = new OldDownloadAllCommand(vm, "Download all (old) attachments",
                () => vm.Attachments);
            vm.DownloadAllDocsCommand = new OldDownloadAllCommand(vm, "Download all (old) e-sig docs",
                () => vm.ESignatureDocuments);

            // Files and Documents select the two attachment kinds, and each kind gets a
            // combine-files command and a per-file command.
            vm.DownloadAllCombineFilesCommand = new DownloadAllCombineFilesCommand(vm,
                "Download all combine files attachments (secure files)",
                DownloadAllAttachmentTypeEnum.Files);
            vm.DownloadAllFileCommand = new DownloadAllFileCommand(vm,
                "Download all file attachments (secure files)",
                DownloadAllAttachmentTypeEnum.Files);

            vm.DownloadAllDocsCombineFilesCommand = new DownloadAllCombineFilesCommand(vm,
                "Download all combine files attachments (docs for approval)",
                DownloadAllAttachmentTypeEnum.Documents);
            vm.DownloadAllDocsFileCommand = new DownloadAllFileCommand(vm,
                "Download all file attachments (docs for approval)",
                DownloadAllAttachmentTypeEnum.Documents);

            // Without an activation, no existing attachment gets commands here, and the log line
            // is written only if there is at least one attachment or document to skip.
            if (act != null)
            {
                foreach (var item in vm.Attachments.Concat(vm.ESignatureDocuments))
                {
                    AssignAttachmentCommands(vm, item, act);
                }
            }
            else
            {
                if ((vm.Attachments != null && vm.Attachments.Any()) || (vm.ESignatureDocuments != null && vm.ESignatureDocuments.Any()))
                    logger.Info($"{nameof(AssignCommands)} cannot assign commands to attachments because the activation is null.");
            }

            // Each of the seven toggles must be a ToggleMailOptionCommand or the cast throws.
            // Every call to AssignCommands adds SaveAfterToggle again, so a second call makes each
            // toggle save twice.
            foreach (var toggleCommand in new[]
            {
                vm.ToggleAllowForwardCommand,
                vm.ToggleAllowReplyCommand,
                vm.ToggleConfidentialCommand,
                vm.ToggleEnableTrackingCommand,
                vm.ToggleFyeoCommand,
                vm.ToggleMessageExpiryCommand,
                vm.ToggleShareTrackingCommand,
            })
            {
                ((ToggleMailOptionCommand)toggleCommand).AfterToggle += SaveAfterToggle;
            }
        }

        /// <summary>
        /// Saves the toggled message through the Runner's RunAndWait. The mail item is fetched
        /// inside a container scope and passed to SaveToWeb.
        /// </summary>
        private static void SaveAfterToggle(object sender, ToggleMailOptionCommand.AfterToggleEventArgs afterToggleEventArgs)
        {
            var msg = afterToggleEventArgs.Message;
            AddinModule.CurrentInstance.Runner.RunAndWait(() =>
            {
                using (var container = new CComContainer())
                {
                    var _item = msg.GetMailItem(container);
                    msg.SaveToWeb(_item);
                }
            });
        }

        [Obsolete("Don't use this. TODO: the existing callers are not used.")]
        internal static void AssignIcons(SecureMessageViewModel vm)
        {
        }

        #endregion Assign commands
    }
}
