using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Legacy;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using NLog;
using Redemption;
using AddressEntry = Microsoft.Office.Interop.Outlook.AddressEntry;
using Exception = System.Exception;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// MAPI-level helpers over Outlook and Redemption: item properties by tag, SMTP addresses of
    /// Exchange and display-name addresses, and two caches kept in the registry between sessions
    /// (CConfig.SaveAliasesCache): address to SMTP address, and each Exchange account's aliases.
    /// </summary>
    public static class MapiHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private const string ProptagSchema = "http://schemas.microsoft.com/mapi/proptag/0x";
        private const uint PR_RECEIVED_BY_EMAIL_ADDRESS = 0x0076001E;
        private const string PR_EMS_AB_PROXY_ADDRESSES = ProptagSchema + "800F101E";

        private static readonly object sync = new object();
        private static Dictionary<string, string> cachedSmtpAddresses = NewSmtpCache();
        private static Dictionary<string, List<string>> aliases = NewAliasList();

        /// <summary>The major version of the running Outlook (COlState sets it at start).</summary>
        public static int majorOlVersion { get; set; }

        /// <summary>
        /// The SMTP aliases of each Exchange account of the profile, by the account's Exchange
        /// address and by its SMTP address (ignoring case).
        /// </summary>
        public static Dictionary<string, List<string>> addressbookAliases
        {
            get { lock (sync) return aliases; }
        }

        #region item properties

        /// <summary>The item's property with this tag as text; empty when the item does not have it.</summary>
        public static string GetMapiProp(object oItem, uint iPropTag)
        {
            if (oItem == null)
                return string.Empty;
            using (var cc = new CComContainer())
            {
                try
                {
                    var accessor = cc.Add(GetPropertyAccessor(oItem));
                    return Convert.ToString(accessor.GetProperty(SchemaName(iPropTag))) ?? string.Empty;
                }
                catch (COMException)
                {
                    // Outlook throws for a property the item does not have.
                    return string.Empty;
                }
            }
        }

        /// <summary>Sets the item's property with this tag; the item still has to be saved.</summary>
        public static void SetMapiProp(object oItem, uint iPropTag, string sValue)
        {
            if (oItem == null)
                throw new ArgumentNullException(nameof(oItem));
            using (var cc = new CComContainer())
            {
                var accessor = cc.Add(GetPropertyAccessor(oItem));
                accessor.SetProperty(SchemaName(iPropTag), sValue);
            }
        }

        private static string SchemaName(uint iPropTag)
        {
            return ProptagSchema + iPropTag.ToString("X8");
        }

        private static PropertyAccessor GetPropertyAccessor(object oItem)
        {
            var mailItem = oItem as _MailItem;
            if (mailItem != null)
                return mailItem.PropertyAccessor;
            // Other Outlook items have the same member.
            return (PropertyAccessor)oItem.GetType().InvokeMember("PropertyAccessor", BindingFlags.GetProperty, null, oItem, null);
        }

        #endregion

        #region addresses

        /// <summary>
        /// The SMTP address an address (an Exchange address or a display name) resolves to in the
        /// profile's address book, remembered in the cache; empty when it does not resolve.
        /// </summary>
        public static string GetSMTPAddress(string sAddress)
        {
            if (string.IsNullOrEmpty(sAddress))
                return string.Empty;
            using (var cc = new CComContainer())
            {
                try
                {
                    var session = NewRdoSession(cc);
                    var entry = cc.Add(session.AddressBook.ResolveNameEx(sAddress).GetFirst());
                    var smtp = entry?.SMTPAddress;
                    if (!CUtils.IsSingleEmailAddressValid(smtp))
                        return string.Empty;
                    AddCachedSmtpAddress(sAddress, smtp);
                    return smtp;
                }
                catch (Exception ex)
                {
                    logger.Info(ex, "MapiHelper.GetSMTPAddress :: Cannot resolve '{0}'.", sAddress);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The SMTP address of an address entry from what Outlook holds locally (the Exchange
        /// user's primary address, or the address of an SMTP entry); empty when there is none.
        /// </summary>
        public static string GetSMTPAddressExchangeOffline(AddressEntry oEntry)
        {
            if (oEntry == null)
                return string.Empty;
            using (var cc = new CComContainer())
            {
                try
                {
                    var exchangeUser = cc.Add(oEntry.GetExchangeUser());
                    if (exchangeUser != null && CUtils.IsSingleEmailAddressValid(exchangeUser.PrimarySmtpAddress))
                        return exchangeUser.PrimarySmtpAddress;
                    if (string.Equals(oEntry.Type, "SMTP", StringComparison.OrdinalIgnoreCase) && CUtils.IsSingleEmailAddressValid(oEntry.Address))
                        return oEntry.Address;
                }
                catch (COMException ex)
                {
                    logger.Info(ex, "MapiHelper.GetSMTPAddressExchangeOffline :: Cannot read the entry.");
                }
                return string.Empty;
            }
        }

        /// <summary>The sender's SMTP address as Redemption reads it; empty when the item has no sender.</summary>
        public static string GetSenderSMTPAddressRedemption(_MailItem oItem)
        {
            if (oItem == null)
                return string.Empty;
            using (var cc = new CComContainer())
            {
                try
                {
                    var sender = cc.Add(oItem.ToRdoMail(cc).Sender);
                    return sender?.SMTPAddress ?? string.Empty;
                }
                catch (Exception ex)
                {
                    logger.Info(ex, "MapiHelper.GetSenderSMTPAddressRedemption :: Cannot read the sender.");
                    return string.Empty;
                }
            }
        }

        /// <summary>The sender's address as Outlook gives it (SMTP or Exchange form).</summary>
        public static string GetSenderEmailAddress(_MailItem oItem)
        {
            return oItem?.SenderEmailAddress ?? string.Empty;
        }

        /// <summary>The sender's display name.</summary>
        public static string GetSenderEmailName(_MailItem oItem)
        {
            return oItem?.SenderName ?? string.Empty;
        }

        /// <summary>The address of the account that received the item (PR_RECEIVED_BY_EMAIL_ADDRESS).</summary>
        public static string GetRealRecipientEmailAddress(_MailItem oItem)
        {
            return GetMapiProp(oItem, PR_RECEIVED_BY_EMAIL_ADDRESS);
        }

        /// <summary>
        /// The account the item is sent with: its address serves as its id, name and address
        /// (Outlook names accounts by their address). True when it is a valid SMTP address.
        /// </summary>
        public static bool GetSentAccountName(_MailItem oItem, out string sAccId, out string sAccName, out string sEmail)
        {
            sAccId = sAccName = sEmail = string.Empty;
            if (oItem == null)
                return false;
            using (var cc = new CComContainer())
            {
                try
                {
                    var account = cc.Add(oItem.SendUsingAccount);
                    if (account == null)
                        return false;
                    sEmail = account.SmtpAddress ?? string.Empty;
                    sAccId = sEmail;
                    sAccName = sEmail;
                    return CUtils.IsSingleEmailAddressValid(sEmail);
                }
                catch (COMException ex)
                {
                    logger.Info(ex, "MapiHelper.GetSentAccountName :: Cannot read the sending account.");
                    return false;
                }
            }
        }

        /// <summary>The folder's full path without the leading "\\" (its name when Outlook gives no path).</summary>
        public static string GetFullFolderName(MAPIFolder oFolder)
        {
            if (oFolder == null)
                return string.Empty;
            var path = oFolder.FolderPath;
            if (string.IsNullOrEmpty(path))
                return oFolder.Name ?? string.Empty;
            return path.TrimStart('\\');
        }

        #endregion

        #region SMTP address cache

        /// <summary>The cached SMTP address of the first of the addresses that has one; empty when none has.</summary>
        public static string FindCachedSmtpAddress(string[] asAddresses)
        {
            if (asAddresses == null)
                return string.Empty;
            lock (sync)
            {
                foreach (var address in asAddresses)
                {
                    string smtp;
                    if (!string.IsNullOrEmpty(address) && cachedSmtpAddresses.TryGetValue(address, out smtp))
                        return smtp;
                }
            }
            return string.Empty;
        }

        /// <summary>Remembers the SMTP address of an address; empty values are ignored.</summary>
        public static void AddCachedSmtpAddress(string sAddress, string sSmtpAddress)
        {
            if (string.IsNullOrEmpty(sAddress) || string.IsNullOrEmpty(sSmtpAddress))
                return;
            lock (sync)
                cachedSmtpAddresses[sAddress] = sSmtpAddress;
        }

        /// <summary>The cache as JSON text; empty when it is empty.</summary>
        public static string ExportCachedSmtpDictionary()
        {
            lock (sync)
                return cachedSmtpAddresses.Count == 0 ? string.Empty : JsonConvert.SerializeObject(cachedSmtpAddresses);
        }

        /// <summary>Replaces the cache with the one in the text ExportCachedSmtpDictionary wrote; empty text empties it.</summary>
        public static void ImportCachedSmtpDictionary(string sData)
        {
            var imported = NewSmtpCache();
            var data = string.IsNullOrWhiteSpace(sData) ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(sData);
            if (data != null)
                foreach (var pair in data.Where(p => !string.IsNullOrEmpty(p.Key) && !string.IsNullOrEmpty(p.Value)))
                    imported[pair.Key] = pair.Value;
            lock (sync)
                cachedSmtpAddresses = imported;
        }

        public static void ResetCachedSmtpDictionary()
        {
            lock (sync)
                cachedSmtpAddresses = NewSmtpCache();
        }

        #endregion

        #region Exchange aliases

        /// <summary>The alias list as JSON text; empty when it is empty.</summary>
        public static string ExportAddressbookAliasesList()
        {
            lock (sync)
                return aliases.Count == 0 ? string.Empty : JsonConvert.SerializeObject(aliases);
        }

        /// <summary>Replaces the alias list with the one in the text ExportAddressbookAliasesList wrote; empty text empties it.</summary>
        public static void ImportAddressbookAliasesList(string sData)
        {
            var imported = NewAliasList();
            var data = string.IsNullOrWhiteSpace(sData) ? null : JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(sData);
            if (data != null)
                foreach (var pair in data.Where(p => !string.IsNullOrEmpty(p.Key) && p.Value != null))
                    imported[pair.Key] = pair.Value;
            lock (sync)
                aliases = imported;
        }

        public static void ResetAddressbookAliasesList()
        {
            lock (sync)
                aliases = NewAliasList();
        }

        /// <summary>
        /// Reads the aliases of the profile's Exchange accounts again: each account's SMTP
        /// address and the "smtp:" entries of its proxy addresses. On failure the list stays as
        /// it was.
        /// </summary>
        public static void RefreshAddressbookAliases()
        {
            var refreshed = NewAliasList();
            using (var cc = new CComContainer())
            {
                try
                {
                    var session = NewRdoSession(cc);
                    foreach (var account in session.Accounts.Where(a => a.AccountType == rdoAccountType.atExchange))
                    {
                        var user = cc.Add(account.CurrentUser);
                        if (user == null)
                            continue;
                        var list = new List<string>();
                        if (CUtils.IsSingleEmailAddressValid(user.SMTPAddress))
                            list.Add(user.SMTPAddress);
                        var proxies = user[PR_EMS_AB_PROXY_ADDRESSES] as object[];
                        if (proxies != null)
                            list.AddRange(proxies.OfType<string>()
                                .Where(p => p.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
                                .Select(p => p.Substring("smtp:".Length)));
                        list = list.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                        if (!string.IsNullOrEmpty(user.Address))
                            refreshed[user.Address] = list;
                        if (!string.IsNullOrEmpty(user.SMTPAddress))
                            refreshed[user.SMTPAddress] = list;
                    }
                }
                catch (Exception ex)
                {
                    logger.Info(ex, "MapiHelper.RefreshAddressbookAliases :: Cannot read the Exchange accounts; keeping the aliases.");
                    return;
                }
            }
            lock (sync)
                aliases = refreshed;
        }

        #endregion

        private static RDOSession NewRdoSession(CComContainer cc)
        {
            var session = cc.Add(RedemptionLoader.NewRdoSession());
            session.MAPIOBJECT = cc.Add(AddinModule.CurrentInstance.outlookApp.Session).MAPIOBJECT;
            return session;
        }

        private static Dictionary<string, string> NewSmtpCache()
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private static Dictionary<string, List<string>> NewAliasList()
        {
            return new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
