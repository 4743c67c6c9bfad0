/*
 * Decides whether a sent item can be retrieved and starts the retrieval.
 * ProcessAutoRetrieveSentItem checks the preference, reads the message and account ids through
 * TryGetKey, and looks up the account binding. It then fills the view model and starts
 * RetrieveAsync without waiting for it. Each early exit releases the view model's mail item at
 * once; on the background path the finally block of RetrieveAsync releases it.
 */
using System;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Drafts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using NLog;
using torvelia.Client.ToolbarUi;

namespace galvadex.Client.COMAddin.OL.Implementation.Workflow
{
    /// <summary>
    /// Retrieves a secure message that was just sent, once its copy reaches Sent Items, so the
    /// copy holds the secure content and not the notification.
    /// </summary>
    public static class AutoRetrieveSentItemsWorkflow
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The view model holds the sent item. The message and account come from the sent key the
        /// send wrote on the item, or else from its secure x-headers. The retrieval runs in the
        /// background; the view model's item is released when it ends.
        /// </summary>
        public static void ProcessAutoRetrieveSentItem(SecureMessageViewModel message)
        {
            if (!AddinModule.Preferences.AutoRetrieveSendSecureMessages)
            {
                logger.Info("Auto-retrieve of sent secure messages is off in the preferences.");
                message.DisposeMailItem();
                return;
            }

            Guid messageGuid;
            Guid portalGuid;
            string portalUser;
            if (!TryGetKey(message, out messageGuid, out portalGuid, out portalUser))
            {
                logger.Info("The sent item names no secure message. Nothing to retrieve.");
                message.DisposeMailItem();
                return;
            }

            var binding = SecureAccountBinding.Get(portalGuid, portalUser);
            if (binding == null)
            {
                logger.Info($"No account {portalUser}/{portalGuid:D} for the sent message {messageGuid:D}. Nothing to retrieve.");
                message.DisposeMailItem();
                return;
            }

            message.MessageGuid = messageGuid;
            message.Binding = binding;
            // PenGuid is taken from the binding that was found and written in "D" form
            // (hyphenated, no braces).
            message.PenInfo = new PenInformation
            {
                PenGuid = binding.PortalGuid.ToString("D"),
                PortalUserServiceGuid = binding.PortalUserServiceGuid,
                AccountEmailAddress = binding.PortalUser
            };

            // The task is discarded, so this method returns while the retrieval runs.
            // RetrieveAsync catches its own exceptions, so none is left unobserved.
            _ = RetrieveAsync(message);
        }

        private static bool TryGetKey(SecureMessageViewModel message, out Guid messageGuid, out Guid portalGuid, out string portalUser)
        {
            // Resetting the outputs means a false result leaves Guid.Empty and null whichever path
            // fails.
            messageGuid = Guid.Empty;
            portalGuid = Guid.Empty;
            portalUser = null;

            // The key is used only when it gives both Guids and an address. Otherwise the
            // x-headers are read, and their values replace any partly parsed values.
            var key = DraftKey.FromMessage(message, true);
            if (key != null
                && Guid.TryParse(key.MessageGuid, out messageGuid)
                && Guid.TryParse(key.ServiceGuid, out portalGuid)
                && !string.IsNullOrEmpty(key.EmailAddress))
            {
                portalUser = key.EmailAddress;
                return true;
            }

            // Disposing the container at the end of the block releases the COM objects obtained
            // through it, among them the mail item.
            using (var cc = new CComContainer())
            {
                var mailItem = message.GetMailItem(cc);
                if (mailItem == null)
                {
                    return false;
                }

                portalUser = message.GetXHeader(mailItem, "X-Secure-Message-PortalUser");
                // The && chain stops at the first check that fails. A false result can still leave
                // portalUser set, and the caller ignores the outputs in that case.
                return Guid.TryParse(message.GetXHeader(mailItem, "X-Secure-Message-Id"), out messageGuid)
                       && Guid.TryParse(message.GetXHeader(mailItem, "X-Secure-Message-PortalId"), out portalGuid)
                       && !string.IsNullOrEmpty(portalUser);
            }
        }

        private static async Task RetrieveAsync(SecureMessageViewModel message)
        {
            try
            {
                // A false result is logged as "not retrieved". An exception is logged as an error
                // and not thrown again.
                var retrieved = await new MessageRetriever().RetrieveMessage(message);
                logger.Info($"Auto-retrieve of sent message {message.MessageGuid:D}: {(retrieved ? "done" : "not retrieved")}.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Auto-retrieve of sent message {message.MessageGuid:D} failed.");
            }
            finally
            {
                // The item is released whether the retrieval succeeded, returned false or threw.
                message.DisposeMailItem();
            }
        }
    }
}
