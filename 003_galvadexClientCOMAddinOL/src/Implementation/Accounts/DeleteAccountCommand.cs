/*
 * Deletes the account selected in the accounts list after a Yes/No confirmation. The binding is
 * removed and saved, the entry leaves the list, and the matching legacy activation is removed when
 * the binding carries an activation GUID. If the deleted account was the default, the first
 * activated binding becomes the new default and its list entry is flagged. The ribbon icons and
 * buttons are reloaded last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Legacy;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    public class DeleteAccountCommand : BasicCommand
    {
        private AccountsList Vm;

        public DeleteAccountCommand(AccountsList vm)
        {
            Vm = vm;
        }

        public override void OnExecute(object parameter)
        {
            var selectedAccount = Vm.SelectedActivation;
            var title = SecMsgResources.Instance[SecMsgAddinResourceKey.DeleteAccount.Confirm];
            // The placeholders are filled from the selection, or with empty text when nothing is
            // selected, so the dialog still appears without a selection; for example "{name}"
            // becomes the selected account's Name.
            var message = (SecMsgResources.Instance[SecMsgAddinResourceKey.DeleteAccount.Question] + " <br/><br/> " + SecMsgResources.Instance[SecMsgAddinResourceKey.DeleteAccount.Description]).Replace("{name}", selectedAccount == null ? String.Empty : selectedAccount.Name).Replace("{emailAddress}", selectedAccount == null ? String.Empty : selectedAccount.AccountEmailAddress);
            var result = ToolbarMessage.ShowMessage(message, title, EMail2MsgBoxType.e2mYesNo);
            // Nothing changes unless the user answers Yes and an account is selected.
            if (result != DialogResult.Yes || selectedAccount == null)
                return;

            SecureAccountBinding.Remove(selectedAccount.Binding);
            SecureAccountBinding.Save();

            // The selection is cleared before the entry is removed, so the list's selection does
            // not point at the removed item.
            Vm.SelectedActivation = null;
            Vm.Activations.Remove(selectedAccount);

            var guid = ((SecureAccountBinding)selectedAccount.Binding).ActivationGuid;
            if (!String.IsNullOrEmpty(guid))
            {
                CConfig.RemoveActivation(CConfig.GetActivationByGUID(guid));
            }
            if (selectedAccount.Binding.IsDefault)
            {
                // When no activated binding remains, no new default is set and no list entry is
                // flagged.
                SecureAccountBinding newDefault = SecureAccountBinding.Activated.FirstOrDefault();
                if (newDefault != null)
                {
                    SecureAccountBinding.MakeDefault(newDefault, false);
                    PenInformation newDefaultInfo = Vm.Activations.FirstOrDefault(vm => vm.Binding == newDefault);
                    if (newDefaultInfo != null)
                    {
                        newDefaultInfo.IsDefault = true;
                    }
                }
            }
            AddinModule.CurrentInstance.LoadPenIconsAndActivateRibbonButtons();
        }
    }
}
