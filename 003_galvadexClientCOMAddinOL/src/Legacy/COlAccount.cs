using galvadex.Client.COMAddin.OL.Implementation.AddressResolution;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using Newtonsoft.Json;

namespace galvadex.Client.COMAddin.OL.Legacy
{
    /// <summary>
    /// An Outlook account as the legacy model knows it: its name, the identity Outlook reports
    /// (userId: an SMTP address or an Exchange DN), its source SMTP address, the address used
    /// for secure messaging (email) and whether that address is confirmed (accStatus). Kept in
    /// COlState.accounts and, between sessions, in COlAccountsCache.
    /// </summary>
    public class COlAccount
    {
        public COlAccount()
        {
            userId = srcEmail = name = email = string.Empty;
            subType = EOlAccountSubType.NONE;
            accStatus = EOlAccountStatus.AutoConfirmed;
        }

        /// <summary>
        /// A confirmed account. An Exchange account whose address is still an Exchange DN (not an
        /// SMTP address) starts PendingExchange until its address is confirmed.
        /// </summary>
        public COlAccount(string sUserId, string sSrcEmail, string sName, string sEmail, EOlAccountType eType)
            : this()
        {
            userId = sUserId ?? string.Empty;
            srcEmail = sSrcEmail ?? string.Empty;
            name = sName ?? string.Empty;
            email = sEmail ?? string.Empty;
            accType = eType;
            if (eType == EOlAccountType.EX && !CUtils.IsSingleEmailAddressValid(email))
                accStatus = EOlAccountStatus.PendingExchange;
        }

        public string userId { get; set; }

        public string srcEmail { get; set; }

        public string name { get; set; }

        public string email { get; set; }

        public EOlAccountType accType { get; set; }

        public EOlAccountSubType subType { get; set; }

        public EOlAccountStatus accStatus { get; set; }

        /// <summary>True while the account's address waits for confirmation (Pending or PendingExchange).</summary>
        [JsonIgnore]
        public bool isPending
        {
            get { return accStatus == EOlAccountStatus.Pending || accStatus == EOlAccountStatus.PendingExchange; }
        }

        /// <summary>How the address of the item being read resolved to this account; not kept between sessions.</summary>
        [JsonIgnore]
        public ResolvedAddress ResolutionResult { get; set; }

        /// <summary>
        /// The name a pending account is confirmed under: a salted hash of the account's name and
        /// identity, salted with the Outlook product code, so it stays the same for this account
        /// in this Outlook.
        /// </summary>
        public string GetPendingAccountHash(string sProductCode)
        {
            return CCryptoEngine.GeneratePasswordHash(
                string.Format("{0}|{1}", (name ?? string.Empty).ToLower(), (userId ?? string.Empty).ToLower()),
                sProductCode ?? string.Empty);
        }
    }
}
