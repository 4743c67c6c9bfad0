/*
 * Decides whether a secure message sent from another user's account can be read through a local
 * account on the same portal that has shared sent items enabled, and if so rebinds the message to
 * that account.
 */
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using NLog;
using SecMsg.ClientLib.Utilities;
using System;
using System.Linq;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
	public static class SharedSentItems
	{
        private static Logger logger = LogManager.GetCurrentClassLogger();

		public static bool TryAsSharedItem(SecureMessageViewModel message)
		{
			Guid msgPortalGuid;

            if (message.DisableSharedSentItemsReadRights)
            {
                logger.Info("Not attempting shared sent item mode because previous attempt didn't work.");
                return false;
            }
            if (message?.PenInfo == null)
            {
                logger.Info($"Message has no portal info. Not a shared sent item.");
                return false;
            }
            if (Guid.TryParse(message.PenInfo.PenGuid, out msgPortalGuid))
			{
                SecureAccountBinding sharedAccount = null;
                // If any binding on the portal belongs to the message's own account, the message
                // isn't shared; among share-enabled bindings, the last one matched is used.
                foreach (var account in SecureAccountBinding.All.Where(b => (b.PortalGuid == msgPortalGuid)))
				{
					if (account.PortalGuid == msgPortalGuid && account.PortalUser == message.PenInfo.AccountEmailAddress)
					{
						logger.Info($"Found user from message in All. Not a shared sent item, user already owns it.");
						return false;
					}
					if (account.PortalGuid == msgPortalGuid && (account.ServiceSettings?.ShareDS?.Enabled ?? false))
					{
                        sharedAccount = account;
                    }
                }
                if (sharedAccount == null)
                {
                    return false;
                }
                // The portal info and the message both get the shared binding, and the read-rights
                // flag marks the message as read through it.
                message.PenInfo.Binding = sharedAccount;
                message.Binding = sharedAccount;
                message.SharedSentItemsReadRights = true;
                return true;
            }
			logger.Info($"Message has penguid that doesn't parse: {message.PenInfo.PenGuid}. Not a shared sent item.");
			return false;
		}
	}
}
