/*
 * Toggles the block state of the account selected in the accounts list, then brings open messages
 * into line with it. An account that is not blocked is blocked after a Yes/No confirmation, and
 * the binding store is saved. A blocked account is unblocked through the inherited Activate call,
 * whose result decides the displayed status. Afterwards, any status other than allowed hides
 * secure messages that are being read, while an allowed status fetches all messages for the
 * account; the add-in UI is refreshed last.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using SecMsg.ClientLib.Utilities;
using Redemption;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    public class BlockAccountCommand : UnblockActivationCommand
    {
        private readonly AccountsList Vm;

        public BlockAccountCommand(AccountsList vm) : base(null)
        {
            Vm = vm;
        }

        public override async Task OnExecuteAsync(object arg)
        {
            var selected = Vm.SelectedActivation;
            var binding = selected.Binding;

            if (!binding.IsBlocked)
            {
                var confirmMessage = string.Format(SecMsgResources.Instance["*" + SecMsgAddinResourceKey.Preferences.ConfirmBlockMessage], selected.Name, selected.AccountEmailAddress);
                var confirmTitle = SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.ConfirmBlockTitle];
                // Answering No leaves the binding unchanged and saves nothing; returning here also
                // skips the message handling and the UI refresh below.
                if (ToolbarMessage.ShowMessage(confirmMessage, confirmTitle, EMail2MsgBoxType.e2mYesNo) == DialogResult.No)
                {
                    selected.Status = EMail2ActStatus.e2asAllowed.ToString();
                    return;
                }

                binding.IsBlocked = true;
                selected.Status = EMail2ActStatus.e2asBlocked.ToString();
                SecureAccountBinding.Save();
                // The delete option follows the blocked flag, so it becomes available right after
                // blocking.
                Vm.IsDeletable = binding.IsBlocked;
            }
            else
            {
                // A true result means the unblock succeeded and the account shows as allowed;
                // false keeps it shown as blocked.
                if (await Activate(selected, selected.AccountFirstName, selected.AccountLastName))
                {
                    selected.Status = EMail2ActStatus.e2asAllowed.ToString();
                }
                else
                {
                    selected.Status = EMail2ActStatus.e2asBlocked.ToString();
                }
                // Read after the activation attempt, so it reflects whatever blocked state
                // Activate left on the binding.
                Vm.IsDeletable = binding.IsBlocked;
            }

            if (selected.Status != EMail2ActStatus.e2asAllowed.ToString())
            {
                foreach (var messageViewModel in SecureMessageViewModel.All)
                {
                    if (messageViewModel.IsReading)
                    {
                        MessageHiding.HideMessageIfNeeded(null, messageViewModel, null, true, false);
                        messageViewModel.State = PelleMexState.Old;
                    }
                }
            }
            else
            {
                MessageRetriever.RetrieveAll(selected.AccountEmailAddress, selected.PenGuid);
            }
            AddinModule.CurrentInstance.CustomizeUI();
        }
    }
}
