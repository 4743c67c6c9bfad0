/*
 * Command that, when executed, asks its owner to close and passes on a stored result: true, false,
 * or null when built with no argument.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;

namespace torvelia.Client.ToolbarUi.Dialogs
{
    public class CloseCommand : BasicCommand
    {
        private bool? closeResult;

        public CloseCommand()
        {

        }
        public CloseCommand(bool? closeResult)
        {
            this.closeResult = closeResult;
        }

        /// <inheritdoc/>
        public override void OnExecute(object parameter)
        {
            RaiseCloseRequested(closeResult);
        }
    }
}
