/*
 * Shares a local folder by opening a new secure message that contains it. The command picks an
 * account binding and lets the user choose a folder on the UI thread. It then registers a hook
 * under a fresh key, creates and displays an Outlook mail item whose X-headers carry that key, and
 * waits for the hook to deliver the message's view model. Finally it runs an AddFolderCommand on
 * that view model with the chosen path. Any exception is logged and swallowed.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Models;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.Office.Interop.Outlook;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public class ShareFolderCommand : AsyncCommand
    {
        private SecureAccountBinding _binding;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private XHeaderManager _xHeaderManager = new XHeaderManager();

        public ShareFolderCommand(SecureAccountBinding binding = null)
        {
            _binding = binding;
        }

        public override async Task OnExecuteAsync(object arg)
        {
            try
            {
                // A binding given to the constructor wins, even if it is blocked. Otherwise the
                // first default binding that is not blocked is used, and without one the user sees
                // the disabled-button message.
                SecureAccountBinding binding = _binding ?? SecureAccountBinding.All.FirstOrDefault(b => b.IsDefault && !b.IsBlocked);
                if (binding == null)
                {
                    ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonBody], SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonTitle]);
                    return;
                }
                string rootFolderName = "";

                // The folder picker runs on the UI thread, owned by the active explorer window.
                await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                {
                    logger.Trace("ShareFolderCommand :: Opening folder dialog for selecting folder.");
                    using (CommonOpenFileDialog dialog = new CommonOpenFileDialog())
                    {
                        logger.Trace("ShareFolderCommand :: Opening folder dialog for selecting folder.");
                        dialog.IsFolderPicker = true;

                        if (dialog.ShowDialog((IntPtr)(AddinModule.CurrentInstance.GetActiveExplorerHandle())) ==
                            CommonFileDialogResult.Ok)
                        {
                            logger.Trace("ShareFolderCommand :: User selected some folder.");
                            rootFolderName = dialog.FileName;
                            // The picker can still return a path that is not a directory; the user
                            // is then told that no folder was selected.
                            if (!File.GetAttributes(rootFolderName).HasFlag(FileAttributes.Directory))
                            {
                                logger.Warn("ShareFolderCommand :: User select file instead of folder. Tooolbar message for user in UI is shown");
                                ToolbarMessage.ShowMessage(SecMsgResources.Instance[SecMsgResourceKey.FOLDER.NO_FOLDER_SELECTED_ERROR.MESSAGE],
                                            SecMsgResources.Instance[SecMsgResourceKey.FOLDER.NO_FOLDER_SELECTED_ERROR.TITLE], EMail2MsgBoxType.e2mOK);
                                return;
                            }
                            logger.Trace("ShareFolderCommand :: Folder attached from 'Share Folder' button. Selected folder: " + rootFolderName);
                        }
                    }
                });

                // Cancelling the dialog leaves the name empty and ends the command before any mail
                // item is created.
                if (string.IsNullOrEmpty(rootFolderName))
                    return;

                string key = Guid.NewGuid().ToString("D");
                // The hook is registered before the mail item exists, so a trigger fired while the
                // item is being set up is not lost.
                Task<SecureMessageViewModel> createTask = SecureMessagingEventHook.AddHook<SecureMessageViewModel>(key);

                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    using (var c = new CComContainer())
                    {
                        var msg = c.Add(AddinModule.CurrentInstance.outlookApp
                            .CreateItem(OlItemType.olMailItem)) as MailItem;
                        // PreCreateTaskId carries the hook key on the item, tying the new window
                        // to the awaited task.
                        var xhead = new XHeaderRequest
                        {
                            Action = MessageActionEnum.Default,
                            PreCreateTaskId = key,
                            PortalId = binding.PortalGuid,
                            PortalUser = binding.PortalUser
                        };

                        _xHeaderManager.SetXHeaders(msg, xhead);

                        // Pushed before Display, so the pending NewSecure action and the binding
                        // key are already in the registry when the window is shown.
                        ComposeActionRegistry.Push(ComposeAction.NewSecure, binding.GetKey());

                        // The sender is switched before the window is displayed.
                        msg.ChangeSender(binding.PortalUser);

                        msg.Display();
                        logger.Trace("ShareFolderCommand :: Message was created and displayed for user");
                    }
                });

                // Waits until TriggerHook supplies a view model for the key; the folder is then
                // added to that message.
                AddFolderCommand addFolderCommand = new AddFolderCommand(await createTask);
                logger.Trace("ShareFolderCommand :: Starts adding folder to secure message");
                await addFolderCommand.ExecuteAsync(rootFolderName);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error Processing ShareFolderCommand");
            }
        }
    }
}
