/*
 * Logs out the account bound to the activation selected in an AccountsList. It hides that
 * account's received and sent messages and clears its auth and session tokens, then persists the
 * bindings. If sent sync is running it is stopped, the session is dropped, and the UI is
 * refreshed. Any exception is logged and swallowed, so a failure partway leaves the earlier steps
 * applied.
 */
using torvelia.Client.ToolbarUi;
using galvadex.client.OL.OutlookToolbar.Wpf;
using LogManager = NLog.LogManager;
using Logger = NLog.Logger;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    class LogoutCommand : BasicCommand
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public LogoutCommand(AccountsList vm)
        {
            this.vm = vm;
        }

        AccountsList vm;

        public override void OnExecute(object parameter)
        {
            try
            {
                var account = vm.SelectedActivation?.Binding;

                // With no selected activation or no binding on it, nothing is changed.
                if (account == null)
                    return;

                // Remove all messages (inbox and sent) for selected account
                foreach (SecureMessageViewModel sendSliptDeliveryViewModel in SecureMessageViewModel.All)
                {
                    if (sendSliptDeliveryViewModel != null)
                    {
                        // PenInfo (all messages) or Binding (sent messages)
                        if ((sendSliptDeliveryViewModel.PenInfo?.Binding == account) || (sendSliptDeliveryViewModel.Binding == account))
                        {
                            logger.Info($"Hiding message {sendSliptDeliveryViewModel.MessageGuid} because user is logging out.");
                            Messages.MessageHiding.HideMessageIfNeeded(null, sendSliptDeliveryViewModel, hideSent: true);
                            sendSliptDeliveryViewModel.State = PelleMexState.Unchecked;
                        }
                    }
                }

                // Tokens are cleared before Save so the persisted binding no longer holds them.
                account.AuthToken = null;
                account.SessionToken = null;
                SecureAccountBinding.Save();

                // The cast assumes the binding is a SecureAccountBinding; otherwise the
                // InvalidCastException lands in the catch below.
                if (AddinModule.CurrentInstance.SentSync.IsSyncSentOn((SecureAccountBinding)account))
                {
                    AddinModule.CurrentInstance.SentSync.Stop((SecureAccountBinding)account);
                }
                AddinModule.CurrentInstance.Sessions.RemoveSession(account);
                AddinModule.CurrentInstance.CustomizeUI();

                // The logout option is hidden and the selected activation's display text is
                // rebuilt to show the logged-out state.
                vm.IsLogoutVisible = false;
                vm.SelectedActivation.RecalcLongDisplayText();

                logger.Info($"User logged out: {account.PortalUser} [{account.ServiceSettings?.ServiceName} / {account.PortalGuid}]");
            }
            catch (System.Exception e)
            {
                // Errors are only logged; the caller is not informed.
                logger.Error(e);
            }
        }
    }
}
