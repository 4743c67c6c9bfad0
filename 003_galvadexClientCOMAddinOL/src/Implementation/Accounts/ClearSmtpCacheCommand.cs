/*
 * Clears cached Outlook account data: the alias cache, the stored Outlook entry ID of every legacy
 * activation and the session token of every secure account binding. Each store is saved after its
 * changes, with an OK message shown in between.
 */
using System.Windows.Forms;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Legacy;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    public class ClearSmtpCacheCommand : BasicCommand
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public override void OnExecute(object parameter)
        {
            logger.Info("Clearing SMTP cache.");
            COlState.RemoveAliasesCache();
            foreach (var activationGuid in CConfig.activations.activationGUIDs)
            {
                var activ = CConfig.GetActivationByGUID(activationGuid);
                // A null EntryId makes the binding upgrade resolve the Outlook account again from
                // the activation's email address.
                activ.EntryId = null;
            }
            CConfig.SaveActivations();
            ToolbarMessage.ShowMessage(SecMsgResources.Instance[SecMsgAddinResourceKey.AccountsList.ClearSmtpCacheDialogBody], SecMsgResources.Instance[SecMsgAddinResourceKey.AccountsList.ClearSmtpCacheDialogTitle], EMail2MsgBoxType.e2mOK);

            foreach (SecureAccountBinding binding in SecureAccountBinding.All)
            {
                binding.SessionToken = null;
            }
            SecureAccountBinding.Save();
        }
    }
}
