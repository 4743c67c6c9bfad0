/*
 * Applies the default flag the user toggled on the selected account list entry. If the entry is
 * flagged as default, its binding is made default and saved, and every other flagged entry in the
 * list is cleared. If it is not flagged, the flag is set back to true without saving, so either
 * way the selected entry ends up flagged as default.
 */
using System.Windows.Forms;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Legacy;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    public class SetDefaultAccountCommand : BasicCommand
    {
        private AccountsList vm;

        public SetDefaultAccountCommand(AccountsList vm)
        {
            this.vm = vm;
        }

        public override void OnExecute(object parameter)
        {
            var selectedOutlookAccount = vm.SelectedActivation;
            if (selectedOutlookAccount.IsDefault)
            {
                SecureAccountBinding.MakeDefault(selectedOutlookAccount.Binding, true);
                SecureAccountBinding.Save();
                // update other accounts
                foreach (var account in vm.Activations)
                {
                    if (account.IsDefault && account != selectedOutlookAccount)
                    {
                        account.IsDefault = false;
                    }
                }

            }
            else
            {
                selectedOutlookAccount.IsDefault = true;
            }
        }
    }
}
