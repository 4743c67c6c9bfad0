/*
 * Reloads a message pane. Each entry point opens an Outlook transaction tagged with a view model,
 * then fetches its mail item through a COM container. It hands the item to the control's
 * selection-change logic while the container is still open.
 */
using torvelia.Client.ToolbarUi;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Panes;
using NLog;
using System.Threading;

namespace galvadex.Client.COMAddin.OL.Implementation.PelleMex
{
    /// <summary>
    /// Reloads the pellemex for the message this command was built with.
    /// </summary>
    public class RefreshPelleMexCommand : BasicCommand
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private SecureMessageViewModel message;
        private WpfPelleMexControl control;

        public RefreshPelleMexCommand(WpfPelleMexControl control, SecureMessageViewModel message)
        {
            this.control = control;
            this.message = message;
        }

        public override void OnExecute(object arg)
        {
            using (var cCont = new CComContainer())
            {
                OutlookTransaction.Start("RFRSH", "Refresh PelleMex").ViewModel = message;
                var mi = message.GetMailItem(cCont);

                // CancellationToken.None means no later token can cancel this refresh.
                control.ContinueSelectionChange(mi, CancellationToken.None);
            }
        }

        /// <summary>
        /// Works on the view model passed in, not the stored one. It sets
        /// DisableSharedSentItemsReadRights before fetching the item and passes the message's own
        /// token to the path that skips the token reset.
        /// </summary>
        public void RetryLoad(SecureMessageViewModel msg)
        {
            using (var cCont = new CComContainer())
            {
                OutlookTransaction.Start("RETRY", "Refresh PelleMex").ViewModel = msg;
                msg.DisableSharedSentItemsReadRights = true;
                var mi = msg.GetMailItem(cCont);
                control.ContinueSelectionChangeWithoutTReset(mi, msg.Token);
            }
        }
    }
}
