/*
 * Wipes all local add-in data after the user answers Yes to a confirmation box built from
 * localized resource strings. Every message view model is first hidden, sent ones included, and
 * reset to Unchecked. Then all account bindings are removed. The general cache, sessions, the
 * toolbar drafts cache folder, the local data folder and the app folder are cleared in that order.
 * Last, pen icons and ribbon buttons are reloaded.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Legacy;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using LogManager = NLog.LogManager;
using Logger = NLog.Logger;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    public class ClearAllDataCommand : ICommand
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // The command is enabled for any parameter, and the parameter is ignored by Execute as
            // well.
            return true;
        }

        public void Execute(object parameter)
        {
            SecMsgResources securemessageResources = SecMsgResources.Instance;

            // Any answer other than Yes leaves all data untouched.
            if (ToolbarMessage.ShowMessage(securemessageResources[SecMsgAddinResourceKey.ClearAllData.Body],
                                            securemessageResources[SecMsgAddinResourceKey.ClearAllData.Title],
                                            EMail2MsgBoxType.e2mYesNo) == DialogResult.Yes)
            {
                foreach (SecureMessageViewModel sendSliptDeliveryViewModel in SecureMessageViewModel.All)
                {
                    // Null entries in the collection are skipped rather than treated as errors.
                    if (sendSliptDeliveryViewModel != null)
                    {
                        // hideSent: true makes messages the user sent subject to hiding too, not
                        // just received ones.
                        MessageHiding.HideMessageIfNeeded(null, sendSliptDeliveryViewModel, hideSent: true);
                        sendSliptDeliveryViewModel.State = PelleMexState.Unchecked;
                    }
                }

                // ToArray takes a snapshot first, so removing bindings does not change the
                // sequence being enumerated.
                foreach (var activation in SecureAccountBinding.All.ToArray())
                    SecureAccountBinding.Remove(activation);

                var currentModule = AddinModule.CurrentInstance;

                // Only the general cache clear is guarded: its failure is logged and the remaining
                // cleanup still runs, whereas an exception in any later step propagates out of
                // Execute.
                try
                {
                    currentModule.GeneralCache.RemoveAll();
                } catch (Exception ex) 
                {   
                    logger.Error(ex, "Generacl cache failed to clear.");
                }

                currentModule.Sessions.RemoveAll();
                currentModule.AppDataManager.DeleteLocalCacheFolderContent(currentModule.AppDataManager.Drafts_Cache_Toolbar_Local_FolderPath);
                currentModule.AppDataManager.CleanLocalDataFolder();
                currentModule.AppDataManager.DeleteAppFolderContent();
                // Runs after all deletions so the icons and ribbon reflect the emptied state.
                currentModule.LoadPenIconsAndActivateRibbonButtons();
            }
        }
    }
}
