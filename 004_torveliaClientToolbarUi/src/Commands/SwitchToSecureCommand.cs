/*
 * Toggles a message between secure and basic after awaiting each BeforeExecuteAsynFunc handler in
 * turn, and stops at the first that answers false. Going to basic happens here; going to secure is
 * left to the static MakeSecureAction, and nothing changes when it is unset.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using galvadex.client.OL.OutlookToolbar.Wpf;

namespace torvelia.Client.ToolbarUi.Commands
{
    /// <summary>
    /// Switches a message between secure and basic. Every BeforeExecuteAsynFunc handler must
    /// answer true for the switch to happen; AfterCommandExecute follows it.
    /// </summary>
    public class SwitchToSecureCommand : BasicCommand
    {
        private readonly SecureMessageViewModel message;

        public SwitchToSecureCommand(SecureMessageViewModel message)
        {
            this.message = message;
        }

        public event Func<Task<bool>> BeforeExecuteAsynFunc;

        public event EventHandler AfterCommandExecute;

        public override async void OnExecute(object parameter)
        {
            // Splitting the invocation list lets each handler's result be awaited; invoking the
            // event directly would yield only the last handler's result.
            var checks = BeforeExecuteAsynFunc?.GetInvocationList().Cast<Func<Task<bool>>>() ?? Enumerable.Empty<Func<Task<bool>>>();
            foreach (var check in checks)
            {
                if (!await check())
                    return;
            }

            if (message.IsSecure)
            {
                message.SetBasic();
                message.IsSecure = false;
            }
            else
            {
                SecureMessageViewModel.MakeSecureAction?.Invoke(message);
            }

            // Raised after either branch, but never when a check stopped the switch.
            AfterCommandExecute?.Invoke(this, EventArgs.Empty);
        }
    }
}
