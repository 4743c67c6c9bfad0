using torvelia.Client.ToolbarUi;
using System.Web.UI;
using Control = System.Windows.Forms.Control;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using SecMsg.ClientLib;
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace galvadex.Client.COMAddin.OL.Implementation.Activations
{
    /// <summary>
    /// Refreshes the portal session for the selected message's account and fetches its secure
    /// messages again.
    /// </summary>
    public class LogInCommand : AsyncCommand
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private SecureMessageViewModel message;

        public bool RefreshSsoOnly { get; set; }

        public LogInCommand(SecureMessageViewModel message)
        {
            LockWhenExecuting = true;
            this.message = message;
        }

        public override async Task OnExecuteAsync(object arg)
        {

            // The container releases the mail item and any other COM objects taken from the
            // message when this scope ends.
            using (CComContainer cc = new CComContainer())
            {
                // Pending timers are cancelled so they cannot act on the message while this
                // command runs.
                message.CancelTimers();
                Outlook._MailItem mailItem = message.GetMailItem(cc);
                CE2mItem e2mItem = COlState.GetE2MItem(mailItem);

                if (e2mItem != null)
                {
                    // The GUID is parsed from the item; Guid.Parse throws when penGuid is not a
                    // valid GUID.
                    SecureAccountBinding binding = SecureAccountBinding.FromMailItem(mailItem, Guid.Parse(e2mItem.e2K.penGuid), true);

                    if(RefreshSsoOnly){
                        var portalSession = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                        // The client is fetched only to renew the session, so binding.SessionToken
                        // holds the renewed value afterwards.
                        await portalSession.GetClient();
                        logger.Info("Refreshed SSO account.");
                        // The indexer throws if either X-Secure-Message header is missing from the
                        // message.
                        await MessageRetriever.RetrieveAll(message.XHeaders["X-Secure-Message-PortalUser"], message.XHeaders["X-Secure-Message-PortalId"]);
                    }
                }
            }

        }

        private static void SetEntryId(CE2mItem e2mItem, CActivation activation)
        {
            // Do not try to set EntryId if CurrentUserId is either not defined (empty), or new to this message (not sender or receipient)
            if (!String.IsNullOrEmpty(e2mItem.CurrentUserId))
            {
                // Only a sender or recipient of this message may become the activation's EntryId.
                if (e2mItem.CurrentUserId == e2mItem.ReceivedById || e2mItem.CurrentUserId == e2mItem.SenderId)
                {
                    activation.EntryId = e2mItem.CurrentUserId;
                    // Saved at once, since Outlook may close without the user choosing to save
                    // activations.
                    logger.Info("Set activation EntryId to " + e2mItem.CurrentUserId);

                    // Save Activation here as there is no guarantee user will select to save when closing Outlook
                    CConfig.SaveActivations();
                }
            }
        }
    }
}
