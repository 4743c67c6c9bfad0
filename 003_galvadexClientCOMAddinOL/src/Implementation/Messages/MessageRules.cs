using galvadex.Client.COMAddin.OL.Legacy;
using NLog;
using SecMsg.ClientLib.Utilities;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    /// <summary>
    /// Account rules on keeping secure content in the Outlook store: whether a retrieved or sent
    /// message may be written into the mailbox, and how large its attachments may be.
    /// </summary>
    public static class MessageRules
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Content goes into the Outlook store only for an account that is not blocked, whose own
        /// mailbox is in this Outlook profile and is no longer pending; any other store would hold
        /// another user's copy of the secure content.
        /// </summary>
        public static bool IsOlStoreAllowed(IAccountBinding binding, COlAccount olAccount)
        {
            if (binding == null)
            {
                return false;
            }
            if (binding.IsBlocked)
            {
                logger.Debug($"Outlook store not allowed for {binding.PortalUser}: account is blocked.");
                return false;
            }
            if (olAccount == null)
            {
                logger.Debug($"Outlook store not allowed for {binding.PortalUser}: no Outlook account for it in this profile.");
                return false;
            }
            if (olAccount.isPending)
            {
                logger.Debug($"Outlook store not allowed for {binding.PortalUser}: Outlook account is pending.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The largest attachment, in bytes, kept in the Outlook item: the portal's auto-retrieve
        /// size (in megabytes) when auto-retrieval of attachments is on, otherwise 0, which keeps
        /// every attachment as a placeholder.
        /// </summary>
        public static long StoreAttachmentsMaxSize(IAccountBinding binding)
        {
            var settings = binding?.ServiceSettings;
            if (settings?.AutoRetrieveAttachments?.Enabled != true)
            {
                return 0;
            }
            return (settings.AutoRetrieveAttachMaxSize ?? 0) * 1024L * 1024L;
        }
    }
}
