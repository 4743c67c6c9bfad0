using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    /// <summary>
    /// The secure accounts of this Outlook profile, all of them or those of one address.
    /// </summary>
    public class SecureAccountBindingManager
    {
        public static SecureAccountBindingManager Default { get; } = new SecureAccountBindingManager();

        public IEnumerable<SecureAccountBinding> Accounts => SecureAccountBinding.All;

        /// <summary>The accounts whose user or one of whose aliases is the address.</summary>
        public IEnumerable<SecureAccountBinding> GetAssociatedAccounts(string emailAddress)
        {
            return Accounts.Where(a => string.Equals(a.PortalUser, emailAddress, StringComparison.OrdinalIgnoreCase)
                || a.Aliases?.Any(alias => string.Equals(alias, emailAddress, StringComparison.OrdinalIgnoreCase)) == true);
        }
    }

    /// <summary>
    /// Looks a message up in the accounts given, through each account's session.
    /// </summary>
    public static class SecureMessageAccountExplorer
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The message's summary and the account that holds it, trying the accounts of the portal
        /// (all when none is given) in order; (null, null) when none holds it.
        /// </summary>
        public static async Task<(MessageSummary, SecureAccountBinding)> FindMessageSummary(Guid messageGuid, Guid? portalGuid, IEnumerable<SecureAccountBinding> accounts)
        {
            foreach (var account in accounts.Where(a => portalGuid == null || a.PortalGuid == portalGuid))
            {
                try
                {
                    var client = await AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(account).GetClient(true, false);
                    var result = await client.ExecuteTaskAsync(new SearchMessages { Filter = new SearchMessagesFilter { MessageGuids = new List<Guid> { messageGuid } } },
                        bypassCache: true, cancellationToken: CancellationToken.None);
                    var summary = result?.Response?.Results?.FirstOrDefault();
                    if (summary != null)
                        return (summary, account);
                }
                catch (Exception e)
                {
                    logger.Warn(e, $"Can't look message {messageGuid} up in {account.GetKey()}.");
                }
            }
            return (null, null);
        }
    }
}
