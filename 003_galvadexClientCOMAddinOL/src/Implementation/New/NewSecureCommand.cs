/*
 * A ribbon command that starts composing a new secure message for one account. The constructor
 * keeps only the binding's key; if the binding was null, executing the command shows the
 * disabled-button message instead. Otherwise the NewSecure action is registered on
 * ComposeActionRegistry and then performed, both with that key.
 */
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;

// ReSharper disable Style-Same-file-namespace-and-type

namespace galvadex.Client.COMAddin.OL.Implementation.New
{
    using client.OL.OutlookToolbar.Wpf;

    internal class NewSecureCommand : BasicCommand
    {
        /// <summary>
        /// Holds the binding's key, not display text; null means no binding was given.
        /// </summary>
        private string description;

        public NewSecureCommand(SecureAccountBinding binding)
        {
            description = binding?.GetKey();
        }

        public override void OnExecute(object parameter)
        {
            if (description == null)
            {
                ToolbarMessage.ShowOk(torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonBody],
                                         torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.DisabledRibbonButtonTitle]);
            }
            else
            {
                ComposeActionRegistry.Push(ComposeAction.NewSecure, description);
                Composing.DoAction(ComposeAction.NewSecure, description);
            }
        }
    }
}
