/*
 * Resolves Outlook address entries to a lowercase primary SMTP address plus aliases by filling
 * `ResolvedAddress` objects in place. Each resolver class passes a helper and an inner resolver to
 * the `AddressResolver` base. `RedemptionAddressResolver` connects a Redemption session to
 * Outlook's MAPI session and fills only the still-unresolved results, pairing them with entries by
 * position. `CacheSaver` writes every resolved result into the alias cache and persists it.
 * `TopicCacheResolver` remembers single received-by results per conversation index and reuses them
 * for unsaved items in the same thread.
 */
using Microsoft.Office.Interop.Outlook;
using NLog;
using Redemption;
using System;
using System.Collections.Generic;
using System.Linq;

namespace galvadex.Client.COMAddin.OL.Implementation.AddressResolution
{
    public class ResolvedAddress
    {
        public string EntryId { get; set; }
        public string OriginalAddress { get; set; }
        private string _primarySmtpAddress;
        public string PrimarySmtpAddress
        {
            get => _primarySmtpAddress;
            // Lowercasing happens in the setter, so every assignment, including the constructor's,
            // stores lowercase; null stays null.
            set => _primarySmtpAddress = value?.ToLower();
        }

        public IEnumerable<string> Aliases { get; set; }
        /// <summary>
        /// Both null and empty count as unresolved, so resolvers below use this to skip work
        /// already done.
        /// </summary>
        public bool IsResolved => !string.IsNullOrEmpty(PrimarySmtpAddress);

        public ResolvedAddress(string originalAddress, string primarySmtpAddress, IEnumerable<string> aliases)
        {
            this.OriginalAddress = originalAddress;
            this.PrimarySmtpAddress = primarySmtpAddress;
            this.Aliases = aliases;
        }
    }

    public class RedemptionAddressResolver : AddressResolver
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read in ExtractAliases, where the value is expected to come back as an object array of
        /// strings.
        /// </summary>
        private const String PR_EMS_AB_PROXY_ADDRESSES = "http://schemas.microsoft.com/mapi/proptag/0x800F101E";

        public RedemptionAddressResolver(IAddressResolverHelper helper, AddressResolver innnerResolver) : base(helper, innnerResolver)
        {
        }

        public override void Resolve(List<AddressEntry> addressEntries, List<ResolvedAddress> nameResolutions)
        {
            // COM objects added to the container are released when it is disposed at the end of
            // the using block.
            using (var container = new CComContainer())
            {
                var rdo = RedemptionLoader.NewRdoSession();
                // When the base class supplies no session, the active explorer's session is used,
                // else the add-in application's session. If reading the explorer throws, the
                // application session is used as well.
                NameSpace session = _session;
                if (session == null)
                {
                    try
                    {
                        var explorer = CMailItemEventHandlerCollection.Instance?.ActiveExplorer?.Explorer;
                        session = container.Add<NameSpace>(explorer != null ? explorer.Session : AddinModule.CurrentInstance.outlookApp.Session);
                    }
                    catch (System.Exception)
                    {
                        session = container.Add<NameSpace>(AddinModule.CurrentInstance.outlookApp.Session);
                    }
                }
                dynamic outlookSession = session;
                // Sharing MAPIOBJECT logs the Redemption session onto the same MAPI session
                // Outlook already uses, so no separate logon happens.
                rdo.MAPIOBJECT = outlookSession.MAPIOBJECT;
                logger.Info($"ExchangeConnectionMode is {rdo.ExchangeConnectionMode}");

                // Zip pairs entries and results by index and stops at the shorter list, so extra
                // items in either list are never visited.
                foreach (var r in addressEntries.Zip(nameResolutions, (ae, nr) => new { Entry = ae, Resolution = nr }))
                {
                    // Results already filled by another resolver are left untouched.
                    if (r.Resolution.IsResolved)
                    {
                        continue;
                    }
                    var sender = rdo.CurrentUser.SMTPAddress;
                    if (r?.Entry != null)
                    {
                        // An ID that yields no entry only logs, and the result stays unresolved
                        // for later steps.
                        var entry = rdo.AddressBook.GetAddressEntryFromID(r.Entry.ID);
                        if (entry == null)
                        {
                            logger.Info("Cannot get address entry for ID: " + r.Entry.ID + " while resolving: " + r.Resolution.OriginalAddress);
                        }
                        else if (galvadex.Client.COMAddin.OL.Legacy.CUtils.IsSingleEmailAddressValid(entry.SMTPAddress))
                        {
                            // Stored lowercased by the setter; aliases come from the proxy-address
                            // property of the same entry.
                            r.Resolution.PrimarySmtpAddress = entry.SMTPAddress;
                            r.Resolution.Aliases = ExtractAliases(entry);
                            LogResolution(r.Resolution.OriginalAddress, r.Resolution.PrimarySmtpAddress + " (" + string.Join(",", r.Resolution.Aliases) + ")");
                        }
                        else
                        {
                            logger.Info("Redemption gave us " + entry.SMTPAddress + " while resolving " + r.Resolution.OriginalAddress + " which is not valid.");
                        }
                    }
                }
            }
        }

        private IEnumerable<string> ExtractAliases(RDOAddressEntry rdoAddress)
        {
            try
            {
                var addresses = rdoAddress[PR_EMS_AB_PROXY_ADDRESSES] as object[];
                if (addresses != null)
                {
                    var usernames = addresses.Select(address => new { address, saddress = (string)address }).Where(a => a.saddress.StartsWith("smtp:")).Select(a => a.saddress.Substring("smtp:".Length));
                    if (!usernames.Any())
                    {
                        usernames = addresses.Select(address => (string)address);
                    }
                    return usernames;
                }
            }
            catch (System.Exception e)
            {
                logger.Error(e, "Couldn't get aliases from Exchange user using Redemption.");
            }
            return new string[] { };
        }
    }

    /// <summary>
    /// Persists the alias cache at most once per call, and only when at least one result is
    /// resolved; the entry list is ignored.
    /// </summary>
    public class CacheSaver : AddressResolver
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public CacheSaver(IAddressResolverHelper helper, AddressResolver innerResolver) : base(helper, innerResolver)
        {
        }

        public override void Resolve(List<AddressEntry> addressEntries, List<ResolvedAddress> nameResolutions)
        {
            var saveCache = false;
            foreach (var r in nameResolutions)
            {
                if (r.IsResolved)
                {
                    logger.Debug("Saving alias cache");
                    saveCache = true;
                    MapiHelper.AddCachedSmtpAddress(r.OriginalAddress, r.PrimarySmtpAddress);
                }
            }
            if (saveCache)
            {
                CConfig.SaveAliasesCache();
            }
        }
    }

    /// <summary>
    /// Keeps, for this instance's lifetime, the single received-by result seen for each
    /// conversation index, in insertion order.
    /// </summary>
    public class TopicCacheResolver : AddressResolver
    {
        private List<Tuple<string, ResolvedAddress>> _conversationAddressCache = new List<Tuple<string, ResolvedAddress>>();

        public TopicCacheResolver(IAddressResolverHelper helper, AddressResolver innerResolver) : base(helper, innerResolver)
        {
        }

        /// <summary>
        /// The list-based overload does nothing here; this resolver acts only through the MailItem
        /// overload.
        /// </summary>
        public override void Resolve(List<AddressEntry> addressEntries, List<ResolvedAddress> nameResolutions)
        {
        }

        public override IEnumerable<ResolvedAddress> Resolve(MailItem mailItem, EResolveWhat what)
        {
            // The cache is consulted only for received-by lookups on items with neither an entry
            // ID nor a received-by entry ID.
            if (what == EResolveWhat.ReceivedByOnly && mailItem.EntryID == null && mailItem.ReceivedByEntryID == null)
            {
                // A thread reply's conversation index extends its parent's, so a cached key
                // contained in the item's index marks an earlier message in the thread. The
                // longest such key is preferred: with keys "AB" and "ABCD", item "ABCDEF" takes
                // "ABCD".
                var resolvedAddress = _conversationAddressCache
                    .Where(item => mailItem.ConversationIndex.Contains(item.Item1))
                    .OrderByDescending(item => item.Item1.Length)
                    .Select(item => item.Item2)
                    .FirstOrDefault();
                if (resolvedAddress != null && galvadex.Client.COMAddin.OL.Legacy.CUtils.IsSingleEmailAddressValid(resolvedAddress.PrimarySmtpAddress))
                {
                    LogResolution(resolvedAddress.OriginalAddress, resolvedAddress.PrimarySmtpAddress);
                    return new ResolvedAddress[] { resolvedAddress };
                }
            }
            // Reached on a cache miss, on an invalid cached address, or for any other kind of
            // lookup.
            IEnumerable<ResolvedAddress> resolvedAddresses = base.Resolve(mailItem, what);
            // Only an unambiguous single result is cached, and an index already present is never
            // added twice.
            if (what == EResolveWhat.ReceivedByOnly && resolvedAddresses.Count() == 1 && _conversationAddressCache.All(tup => tup.Item1 != mailItem.ConversationIndex))
            {
                _conversationAddressCache.Add(new Tuple<string, ResolvedAddress>(mailItem.ConversationIndex, resolvedAddresses.First()));
            }
            return resolvedAddresses;
        }
    }
}
