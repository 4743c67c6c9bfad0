/*
 * Starts the NewSecure compose action for one account binding: the constructor keeps the binding's
 * key (null if there is no binding), and each execution pushes that key to the compose registry
 * just before running the action.
 */
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.New
{
    class InviteUserCommand : BasicCommand
    {
        private string description;

        public InviteUserCommand(SecureAccountBinding binding)
        {
            description = binding?.GetKey();
        }

        public override void OnExecute(object parameter)
        {
            ComposeActionRegistry.Push(ComposeAction.NewSecure, description);
            Composing.DoAction(ComposeAction.NewSecure, null, null, null);
        }
    }
}
