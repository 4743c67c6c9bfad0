/*
 * Resolves mail addresses through a fixed chain of resolvers, each holding the next one as its
 * inner resolver. The public Resolve overloads gather Outlook address entries and fill a parallel
 * results list with one ResolvedAddress per entry, in the same order. For a mail item these are
 * the recipients, the sender or the received-by entry; for a string it is one looked-up address.
 * ResolveInternal then passes both lists to each link's abstract Resolve, from outermost to
 * innermost, so every link sees the changes earlier links made to the shared results.
 * CreateInstance builds the chain once and caches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using Microsoft.Office.Interop.Outlook;
using galvadex.Client.COMAddin.OL.Implementation.OutlookUtilities;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;

namespace galvadex.Client.COMAddin.OL.Implementation.AddressResolution
{
    public abstract class AddressResolver
    {
        /// <summary>
        /// Cached chain; once it is set, every later CreateInstance call returns it, whatever
        /// version is passed.
        /// </summary>
        static AddressResolver _instance = null;
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Next link in the chain; null ends it, as for the CacheSaver built in CreateInstance.
        /// </summary>
        readonly AddressResolver _innerResolver;
        readonly IAddressResolverHelper _resolverHelper;
        /// <summary>
        /// Set from the current Outlook session at the start of each public Resolve overload so
        /// subclasses can use it; the mail item overload sets it back to null in its finally block.
        /// </summary>
        protected NameSpace _session;

        /// <summary>
        /// Called once per link with the shared lists. entries[i] belongs to nameResolutions[i],
        /// and an entry may be null when the string overload could not look up its address.
        /// </summary>
        public abstract void Resolve(List<AddressEntry> addressEntries, List<ResolvedAddress> nameResolutions);

        public AddressResolver(IAddressResolverHelper helper, AddressResolver innerResolver)
        {
            _resolverHelper = helper;
            _innerResolver = innerResolver;
        }

        protected void LogResolution(string original, string resolved)
        {
            var typeName = this.GetType().Name;
            logger.Info(string.Format("{0}:: RESOLVED: \"{1}\" TO \"{2}\"", typeName, original, resolved));
        }

        /// <summary>
        /// With SenderOnly only the sender is collected, and with ReceivedByOnly only the
        /// received-by entry. With any other value all recipients are collected, followed by the
        /// sender. Any exception discards what was gathered and returns an empty array.
        /// </summary>
        public virtual IEnumerable<ResolvedAddress> Resolve(MailItem mailItem, EResolveWhat what)
        {
            var result = new List<ResolvedAddress>();
            var entries = new List<AddressEntry>();

            using (var c = new CComContainer())
            {
                try
                {
                    _session = c.Add(mailItem.Session);

                    if (what == EResolveWhat.ReceivedByOnly)
                    {
                        var addressEntry = GetReceivedByAddress(mailItem);
                        if (addressEntry != null)
                        {
                            entries.Add(addressEntry);
                            result.Add(new ResolvedAddress(addressEntry.Address, null, new string[0]));
                        }
                    }
                    else
                    {
                        if (what != EResolveWhat.SenderOnly)
                        {
                            var recipients = c.Add(mailItem.Recipients);
                            // Outlook collections are 1-based, so the loop runs from 1 to Count
                            // inclusive.
                            for (int i = 1; i <= recipients.Count; i++)
                            {
                                var recipient = c.Add(recipients[i]);
                                entries.Add(recipient.AddressEntry);
                                result.Add(new ResolvedAddress(recipient.Address, null, new string[0]));
                            }
                        }

                        var senderEntry = this._resolverHelper.GetSenderAddress(mailItem);
                        if (senderEntry != null)
                        {
                            entries.Add(senderEntry);
                            result.Add(new ResolvedAddress(senderEntry.Address, null, new string[0]));
                        }
                    }

                    this.ResolveInternal(entries, result);
                    return result;
                }
                catch (System.Exception ex)
                {
                    DebugLog.Log("Exception in Resolve: {0}", ex.StackTrace);
                    return new ResolvedAddress[0];
                }
                finally
                {
                    _session = null;
                }
            }
        }

        /// <summary>
        /// Cases 9 to 12 build TopicCacheResolver, CacheAddressResolver, RedemptionAddressResolver
        /// and CacheSaver, from outer to inner. Any other value inserts an OutlookAddressResolver
        /// before CacheSaver. All links share one AddressResolverHelperRedemption.
        /// </summary>
        public static AddressResolver CreateInstance(int majorOutlookVersion)
        {
            if (_instance != null)
            {
                return _instance;
            }

            AddressResolver result = null;
            IAddressResolverHelper helper = null;

            helper = new AddressResolverHelperRedemption((Microsoft.Office.Interop.Outlook.Application)AddinModule.CurrentInstance.outlookApp);
            AddressResolver cacheSaver = null;
            cacheSaver = new CacheSaver(helper, null);

            switch (majorOutlookVersion)
            {
                case 9://"2000":
                    result = new TopicCacheResolver(helper, new CacheAddressResolver(helper, new RedemptionAddressResolver(helper, cacheSaver)));
                    break;
                case 10://"2002":
                    result = new TopicCacheResolver(helper, new CacheAddressResolver(helper, new RedemptionAddressResolver(helper, cacheSaver)));
                    break;
                case 11://"2003":
                    result = new TopicCacheResolver(helper, new CacheAddressResolver(helper, new RedemptionAddressResolver(helper, cacheSaver)));
                    break;
                case 12://"2007":
                    result = new TopicCacheResolver(helper, new CacheAddressResolver(helper, new RedemptionAddressResolver(helper, cacheSaver)));
                    break;
                default:
                    result = new TopicCacheResolver(helper, new CacheAddressResolver(helper, new RedemptionAddressResolver(helper, new OutlookAddressResolver(helper, cacheSaver))));
                    break;
            }

            _instance = result;
            return result;
        }

        /// <summary>
        /// Runs this link, then recurses into the inner one. An exception from one link is only
        /// logged, so the inner links still run on whatever results it left behind.
        /// </summary>
        private void ResolveInternal(List<AddressEntry> addresses, List<ResolvedAddress> results)
        {
            try
            {
                this.Resolve(addresses, results);
            }
            catch (System.Exception ex)
            {
                logger.Info("Resolve threw an exception, continuing.", ex);
            }

            if (_innerResolver != null)
            {
                _innerResolver.ResolveInternal(addresses, results);
            }
        }

        /// <summary>
        /// Builds a Redemption session over Outlook's MAPI session and loads the message by
        /// EntryID, or from the Outlook object when the item has no EntryID, then reads
        /// ReceivedByEntryID. If that is missing on an item without an EntryID that has a
        /// conversation index and topic, the parent found by conversation index is read instead.
        /// When no ID is found, the method returns null.
        /// </summary>
        private AddressEntry GetReceivedByAddress(MailItem mailItem)
        {
            using (var c = new CComContainer())
            {
                var rdoSession = Redemption.RedemptionLoader.NewRdoSession();
                NameSpace sess = c.Add(mailItem.Session);
                rdoSession.MAPIOBJECT = ((dynamic)sess).MAPIOBJECT;
                Redemption.RDOMail rdoMail = null;

                if (mailItem.EntryID == null)
                {
                    rdoMail = (Redemption.RDOMail)rdoSession.GetRDOObjectFromOutlookObject(mailItem, System.Type.Missing);
                }
                else
                {
                    rdoMail = rdoSession.GetMessageFromID(mailItem.EntryID, System.Type.Missing, System.Type.Missing);
                }

                string receivedByEntryId = rdoMail.ReceivedByEntryID;

                if (receivedByEntryId == null && mailItem.ConversationIndex != null && mailItem.ConversationTopic != null && mailItem.EntryID == null)
                {
                    var parentMail = mailItem.FindParentByConversationIndex();
                    if (parentMail != null)
                    {
                        rdoMail = (Redemption.RDOMail)rdoSession.GetRDOObjectFromOutlookObject(parentMail, System.Type.Missing);
                        receivedByEntryId = rdoMail.ReceivedByEntryID;
                    }
                }

                if (receivedByEntryId != null)
                {
                    return sess.GetRecipientFromID(receivedByEntryId).AddressEntry;
                }
                return null;
            }
        }

        /// <summary>
        /// Resolves an email address using Outlook mechanisms.
        /// </summary>
        public ResolvedAddress Resolve(string address)
        {
            // Runs through the add-in's Runner and waits for its value. The results list starts
            // with an entry built from the input address alone, so if no link changes it, the
            // caller gets that back. A throw from GetAddress returns null, but an address that
            // does not resolve still runs the chain, with a null entry.
            return AddinModule.CurrentInstance.Runner.RunAndWait(() =>
            {
                logger.Info("AddressResolver:: Start resolving " + address);
                using (var c = new CComContainer())
                {
                    _session = c.Add(AddinModule.CurrentInstance.outlookApp.Session);

                    AddressEntry entry = null;

                    try
                    {
                        entry = _resolverHelper.GetAddress(address);
                    }
                    catch (System.Exception e)
                    {
                        logger.Info(e, "GetAddress");
                        return null;
                    }

                    var results = new List<ResolvedAddress>() { new ResolvedAddress(address, null, new string[0]) };
                    this.ResolveInternal(new[] { entry }.ToList(), results);
                    return results.First();
                }
            });
        }

        public static bool IsValidSmtp(string smtp)
        {
            return Regex.IsMatch(smtp, @"^[A-Z0-9._%+-]+@.*$", RegexOptions.IgnoreCase);
        }
    }
}
