using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NLog;

namespace galvadex.Client.COMAddin.OL.Legacy.Messaging
{
    /// <summary>
    /// The Outlook accounts of the profile as last seen, kept between sessions (CConfig, as
    /// encrypted JSON) by lower-cased account name, so a confirmation of a pending account's
    /// address survives until Outlook reports the account again.
    /// </summary>
    public class COlAccountsCache
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public COlAccountsCache()
        {
            accounts = new Dictionary<string, COlAccount>(StringComparer.OrdinalIgnoreCase);
        }

        public Dictionary<string, COlAccount> accounts { get; set; }

        // The Outlook product code the pending-account hashes were made with.
        [JsonProperty]
        private string productCode;

        /// <summary>
        /// Takes the accounts Outlook reports now. A live account still pending whose cached copy
        /// was confirmed gets the confirmed address and status back; every other difference is
        /// taken into the cache, and accounts Outlook no longer has are dropped. True when the
        /// cache changed and should be saved.
        /// </summary>
        public bool UpdateAccounts(string sProductCode, Dictionary<string, COlAccount> olAccounts)
        {
            var changed = false;
            if (!string.Equals(productCode, sProductCode, StringComparison.Ordinal))
            {
                productCode = sProductCode;
                changed = true;
            }
            if (olAccounts == null)
                return changed;

            var live = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var account in olAccounts.Values.Where(a => a != null))
            {
                var key = (account.name ?? string.Empty).ToLower();
                live.Add(key);
                COlAccount cached;
                if (accounts.TryGetValue(key, out cached))
                {
                    if (account.isPending && !cached.isPending && string.Equals(account.userId, cached.userId, StringComparison.OrdinalIgnoreCase))
                    {
                        account.email = cached.email;
                        account.accStatus = cached.accStatus;
                        continue;
                    }
                    if (SameAccount(account, cached))
                        continue;
                }
                accounts[key] = Copy(account);
                changed = true;
            }

            foreach (var gone in accounts.Keys.Where(k => !live.Contains(k)).ToList())
            {
                logger.Info("COlAccountsCache.UpdateAccounts :: Account '{0}' is gone from Outlook.", gone);
                accounts.Remove(gone);
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Confirms the pending account the hash names (COlAccount.GetPendingAccountHash) with the
        /// given address, and the type when it names one (EX, IMAP, ...). True when one was found.
        /// </summary>
        public bool UpdatePendingAccount(string sHashID, string sEmailAddress, string sAccType)
        {
            if (string.IsNullOrEmpty(sHashID) || string.IsNullOrEmpty(sEmailAddress))
                return false;
            var account = accounts.Values.FirstOrDefault(a => a.isPending && a.GetPendingAccountHash(productCode) == sHashID);
            if (account == null)
            {
                logger.Info("COlAccountsCache.UpdatePendingAccount :: No pending account matches '{0}'.", sHashID);
                return false;
            }
            account.email = sEmailAddress;
            EOlAccountType type;
            if (Enum.TryParse(sAccType, true, out type) && Enum.IsDefined(typeof(EOlAccountType), type))
                account.accType = type;
            account.accStatus = EOlAccountStatus.Authorized;
            return true;
        }

        private static bool SameAccount(COlAccount a, COlAccount b)
        {
            return string.Equals(a.userId, b.userId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.srcEmail, b.srcEmail, StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.email, b.email, StringComparison.OrdinalIgnoreCase)
                && a.accType == b.accType
                && a.subType == b.subType
                && a.accStatus == b.accStatus;
        }

        private static COlAccount Copy(COlAccount account)
        {
            return new COlAccount
            {
                userId = account.userId,
                srcEmail = account.srcEmail,
                name = account.name,
                email = account.email,
                accType = account.accType,
                subType = account.subType,
                accStatus = account.accStatus
            };
        }
    }
}
