/*
 * Builds the profile's account list in two passes. ReadRegistryAccounts maps account names from
 * the profile's registry keys to the loader that recognises each one. Load then walks Outlook's
 * session accounts in order and makes one COlAccount per account, taking identity and type from
 * the matching loader or else from Outlook. Each Load replaces olAccounts and takes the defaults
 * from the first account. The pending counts read that dictionary and are 0 before any Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using galvadex.Client.COMAddin.OL.Implementation.OutlookAccounts;
using galvadex.Client.COMAddin.OL.Legacy;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using NLog;

namespace galvadex.Client.COMAddin
{
    /// <summary>
    /// The Outlook accounts of the profile in the legacy model, keyed by lower-cased account name.
    /// An account whose profile key in the registry one of the registry loaders recognises takes
    /// that loader's identity, type and subtype; the others keep their SMTP address and the type
    /// Outlook reports. The first account is the default one.
    /// </summary>
    public class Accounts
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The subkey under the profile that holds one subkey per account; ReadRegistryAccounts
        /// appends it to the profile path.
        /// </summary>
        private const string AccountsKeyName = "9375CFF0413111d3B88A00104B2A6676";

        /// <summary>
        /// Null until Load runs. Keys are lower-cased names, so two accounts whose names differ
        /// only by case share one entry, and the later one wins.
        /// </summary>
        public Dictionary<string, COlAccount> olAccounts { get; private set; }

        public int pendingAccountsCount
        {
            get { return olAccounts?.Values.Count(a => a.accStatus == EOlAccountStatus.Pending) ?? 0; }
        }

        public int pendingExAccountsCount
        {
            get { return olAccounts?.Values.Count(a => a.accStatus == EOlAccountStatus.PendingExchange) ?? 0; }
        }

        public string DefaultEmail { get; private set; }

        public string DefaultAccount { get; private set; }

        public void Load(string hostVersion, string profileName, string productCode, OlExchangeConnectionMode exMode,
            bool gsyncSupport, NameSpace session)
        {
            logger.Info("Loading accounts. Host {0}, profile {1}, exchange mode {2}", hostVersion, profileName, exMode);
            // A failed registry read is logged and gives an empty map, so every account then falls
            // back to Outlook's own SMTP address and type.
            var registryAccounts = ReadRegistryAccounts(hostVersion, profileName, gsyncSupport);
            olAccounts = new Dictionary<string, COlAccount>();
            var accounts = session.Accounts;
            // Outlook collections are 1-based, so the index runs from 1 to Count, and index 1 is
            // the default account.
            for (int i = 1; i <= accounts.Count; i++)
            {
                var account = accounts[i];
                // Accounts with neither a display name nor an SMTP address all get the empty name
                // and overwrite one another.
                var name = account.DisplayName ?? account.SmtpAddress ?? string.Empty;
                IRegistryAccountLoader loader;
                // The lookup ignores case because the map uses OrdinalIgnoreCase; with no match
                // the loader stays null.
                registryAccounts.TryGetValue(name, out loader);
                // For example, an olHttp account that no loader recognises gets its SMTP address
                // as id and the HTTP type.
                var olAccount = new COlAccount(loader?.UserId ?? account.SmtpAddress, account.SmtpAddress, name,
                    account.SmtpAddress, loader?.AccountType ?? ToAccountType(account.AccountType));
                if (loader != null)
                    olAccount.subType = loader.SubType;
                olAccounts[name.ToLower()] = olAccount;
                if (i == 1)
                {
                    DefaultAccount = name;
                    DefaultEmail = account.SmtpAddress;
                }
            }
        }

        /// <summary>
        /// Only Exchange and HTTP map to their own types; any other type, such as olPop3, becomes
        /// IMAP.
        /// </summary>
        private static EOlAccountType ToAccountType(OlAccountType type)
        {
            switch (type)
            {
                case OlAccountType.olExchange:
                    return EOlAccountType.EX;
                case OlAccountType.olHttp:
                    return EOlAccountType.HTTP;
                default:
                    return EOlAccountType.IMAP;
            }
        }

        /// <summary>
        /// The profile's account keys by account name, each with the first loader that recognises
        /// it; accounts no loader recognises are left out.
        /// </summary>
        private static Dictionary<string, IRegistryAccountLoader> ReadRegistryAccounts(string hostVersion, string profileName, bool gsyncSupport)
        {
            var found = new Dictionary<string, IRegistryAccountLoader>(StringComparer.OrdinalIgnoreCase);
            int major;
            // The major version is the first dot-separated part, so "16.0.1234" gives 16; a null
            // or unparsable version gives 0 and picks the older path.
            int.TryParse((hostVersion ?? string.Empty).Split('.')[0], out major);
            var profilesPath = major >= 15
                ? string.Format(@"Software\Microsoft\Office\{0}.0\Outlook\Profiles", major)
                : @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
            try
            {
                // A missing key gives null, and the empty map is returned.
                using (var accountsKey = Registry.CurrentUser.OpenSubKey(string.Format(@"{0}\{1}\{2}", profilesPath, profileName, AccountsKeyName)))
                {
                    if (accountsKey == null)
                        return found;
                    foreach (var subKeyName in accountsKey.GetSubKeyNames())
                    {
                        using (var accountKey = accountsKey.OpenSubKey(subKeyName))
                        {
                            // The name is stored as UTF-16 bytes; a missing or non-binary value
                            // skips the account.
                            var nameBytes = accountKey?.GetValue("Account Name", null) as byte[];
                            if (nameBytes == null)
                                continue;
                            // Strips NUL characters, such as the trailing terminator.
                            var name = Encoding.Unicode.GetString(nameBytes).Replace("\0", string.Empty);
                            // Order decides which loader wins, because only the first one whose
                            // Find accepts the key is kept; Gsync is tried last, and only when
                            // gsyncSupport is set.
                            var loaders = new List<IRegistryAccountLoader>
                            {
                                new ExchangeRegistryAccountLoader(), new ZimbraRegistryAccountLoader(), new NoEmailHTTPAccountLoader()
                            };
                            if (gsyncSupport)
                                loaders.Add(new GsyncAccountLoader());
                            var loader = loaders.FirstOrDefault(l => l.Find(accountKey));
                            if (loader != null)
                                found[name] = loader;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // An exception ends the scan, but the entries found before it are still returned.
                logger.Warn(e, "Can't read the profile's accounts from the registry");
            }
            return found;
        }
    }
}
