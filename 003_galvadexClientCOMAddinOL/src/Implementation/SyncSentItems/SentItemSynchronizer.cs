/*
 * Copies messages sent from a secure messaging portal into the Outlook Sent folder of registered
 * Exchange accounts. A timer drives SyncTimerOnElapsed, which takes a snapshot of the registered
 * sessions. For each session it pages through the portal's "Sent" search until it reaches a stored
 * bookmark guid, then keeps only messages with a WebApp tracking record and hands each one to
 * SendItemEx. In Full mode SendItemEx builds a sent RDO mail in the Sent folder and passes it to
 * ProcessEx. In VoidMode it queues the summary and sends an empty Outlook item, and ItemAddHandler
 * dequeues the summary when that item lands in the watched Sent folder and calls ProcessEx.
 * Per-account state sits in the Sessions, Modes and LastItemSynced dictionaries, and the timer
 * interval shrinks on user interaction and grows while idle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Models;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.SecureAttachments;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Redemption;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using Outlook = Microsoft.Office.Interop.Outlook;
using Task = System.Threading.Tasks.Task;

namespace galvadex.Client.COMAddin.OL.Implementation.SyncSentItems
{
    public class SentItemSynchronizer
    {
        /// <summary>
        /// Per-account sync strategy, kept in Modes under the binding key. Full writes straight
        /// into the Sent folder through Redemption. VoidMode sends an item through Outlook and
        /// finishes it once it appears in the Sent folder. Disabled makes both the timer pass and
        /// SendItemEx skip the account.
        /// </summary>
        private enum SyncSentMode
        {
            Full,
            VoidMode,
            Disabled
        }

        /// <summary>
        /// Watches one Sent folder in VoidMode. Each item added there pops the oldest queued tuple
        /// (summary, session, mode, size limit), so items are paired with summaries in the order
        /// SendItemEx enqueued them. The queue instance is the synchronizer's own messageQueue,
        /// passed in by reference. Dequeue on an empty queue throws InvalidOperationException.
        /// </summary>
        private class ItemAddHandler : AddinExpress.MSO.ADXOutlookItemsEvents
        {
            private Queue<Tuple<MessageSummary, Session, SyncSentMode, long>> messageQueue;

            public ItemAddHandler(AddinExpress.MSO.ADXAddinModule module, Queue<Tuple<MessageSummary, Session, SyncSentMode, long>> mq) : base(module)
            {
                this.messageQueue = mq;
            }

            /// <summary>
            /// Wraps the arriving Outlook item as an RDOMail and runs ProcessEx on it. It passes
            /// the item's own Outlook session, so ProcessEx does not fetch the application session
            /// again.
            /// </summary>
            public override void ProcessItemAdd(object item)
            {
                PerformanceLogging performanceLogging = new PerformanceLogging();
                var msg = this.messageQueue.Dequeue();
                using (var cc = new CComContainer())
                {
                    var olItem = cc.Add(item as Microsoft.Office.Interop.Outlook.MailItem);
                    var rdoSession = (IRDOSession)cc.Add(Redemption.RedemptionLoader.NewRdoSession());
                    var olSession = cc.Add(olItem.Session);
                    // Handing Outlook's MAPIOBJECT to the new RDO session makes Redemption work
                    // inside the profile Outlook is already logged on to, so
                    // GetRDOObjectFromOutlookObject can resolve the item.
                    rdoSession.MAPIOBJECT = olSession.MAPIOBJECT;
                    SentItemSynchronizer.ProcessEx(rdoSession.GetRDOObjectFromOutlookObject(olItem, Type.Missing) as RDOMail, olSession, msg.Item2, msg.Item1, msg.Item3, msg.Item4);
                }
                performanceLogging.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
            }
        }

        private static XHeaderManager _xHeaderManager = new XHeaderManager();
        /// <summary>
        /// Prefix of the persisted bookmark setting name; GetStoreKey appends the account email and
        /// portal guid.
        /// </summary>
        private const string LastSyncKey = "LastSentItemSynced";
        /// <summary>
        /// Registered sessions keyed by binding.GetKey(). The dictionary also serves as the lock
        /// object around registration and bookmark loads.
        /// </summary>
        private Dictionary<string, Session> Sessions = new Dictionary<string, Session>();

        private static Logger logger = LogManager.GetCurrentClassLogger();
        private Dictionary<string, SyncSentMode> Modes = new Dictionary<string, SyncSentMode>();
        /// <summary>
        /// In-memory cache of bookmark guids keyed by GetStoreKey. StoreLastSyncTime writes it
        /// through to the session's persisted storage.
        /// </summary>
        private Dictionary<string, Guid> LastItemSynced = new Dictionary<string, Guid>();
        /// <summary>
        /// Set by the UserInteraction handler; read and reset at the end of every timer tick.
        /// </summary>
        private bool anyInteractionsDuringInterval = false;

        /// <summary>
        /// Timer interval bounds. Starting at 3 min, each idle tick adds 30 s (3:30, 4:00, 4:30,
        /// 5:00), and the value then stays at the 5 min cap. Any user interaction drops it to 2
        /// min.
        /// </summary>
        private TimeSpan interval = TimeSpan.FromMinutes(3);
        private TimeSpan minInterval = TimeSpan.FromMinutes(2);
        private TimeSpan intervalIncrement = TimeSpan.FromSeconds(30);
        private TimeSpan maxInterval = TimeSpan.FromMinutes(5);
        private System.Timers.Timer syncTimer;
        /// <summary>
        /// 0/1 flags changed with Interlocked. inProgrss keeps sync passes from overlapping;
        /// started makes Start run once.
        /// </summary>
        private int inProgrss;
        private int started;
        private CancellationToken token;

        /// <summary>
        /// Keyed by Outlook folder path, so each Sent folder gets at most one ItemAddHandler.
        /// </summary>
        private Dictionary<string, ItemAddHandler> watchedFolders = new Dictionary<string, ItemAddHandler>();
        private Queue<Tuple<MessageSummary, Session, SyncSentMode, long>> messageQueue = new Queue<Tuple<MessageSummary, Session, SyncSentMode, long>>();

        /// <summary>
        /// The timer is created but not started; AddSession starts it when the first eligible
        /// session registers. The UserInteraction handler shortens the interval at once instead of
        /// waiting for the next tick.
        /// </summary>
        public SentItemSynchronizer(CancellationToken shutdownToken)
        {
            token = shutdownToken;
            syncTimer = new System.Timers.Timer(interval.TotalMilliseconds);

            AddinModule.CurrentInstance.UserInteraction += (s, a) =>
            {
                anyInteractionsDuringInterval = true;
                if (this.interval != this.minInterval)
                {
                    this.interval = this.minInterval;
                    this.syncTimer.Interval = this.interval.TotalMilliseconds;
                }
            };
        }

        /// <summary>
        /// Including both email and portal guid keeps separate bookmarks for the same address on
        /// different portals.
        /// </summary>
        private string GetStoreKey(Session s)
        {
            return $"{LastSyncKey}-{s.Email}-{s.PortalGuid}";
        }

        /// <summary>
        /// Looks in the cache first and falls back to the session's persisted string. It returns
        /// Guid.Empty when neither exists or the string does not parse, because TryGetValue and
        /// TryParse both leave g at its default. The sync pass treats Guid.Empty as "no bookmark".
        /// </summary>
        private Guid LoadLastSyncGuid(Session s)
        {
            var pl = new PerformanceLogging();
            var g = default(Guid);
            if (!LastItemSynced.TryGetValue(GetStoreKey(s), out g))
            {
                var sguid = s.LoadString(GetStoreKey(s));
                if (sguid != null)
                {
                    Guid.TryParse(sguid, out g);
                }
            }
            pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
            return g;
        }

        /// <summary>
        /// Stores a guid, not a time. The "D" format writes the hyphenated form, which
        /// Guid.TryParse in LoadLastSyncGuid reads back. The cache and persisted storage are
        /// updated together.
        /// </summary>
        private void StoreLastSyncTime(Session s, Guid g)
        {
            var pl = new PerformanceLogging();
            LastItemSynced[GetStoreKey(s)] = g;
            s.StoreString(GetStoreKey(s), g.ToString("D"));
            pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Called by the timer and once directly from Start. It launches the sync pass on Task.Run
        /// and returns without waiting, then adjusts the timer interval on the calling thread.
        /// </summary>
        private void SyncTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            var pl = new PerformanceLogging();
            OutlookTransaction.Start("SIST", "Sent item sync.");

            List<Session> sessions = null;
            // Only one pass runs at a time. A tick that arrives while a pass is still running
            // skips the pass but still adjusts the interval below.
            if (Interlocked.CompareExchange(ref inProgrss, 1, 0) == 0)
            {
                var transaction = OutlookTransaction.GetCurrentTransaction();
                Task.Run(async () =>
                {
                    // Carries the transaction started above into the background task.
                    OutlookTransaction.Continue(transaction);
                    try
                    {
                        lock (Sessions)
                        {
                            // Copies the sessions under the lock so the loop can await without
                            // holding it while AddSession or Stop change the dictionary.
                            sessions = Sessions.Select(kvp => kvp.Value).ToList();
                        }

                        foreach (var s in sessions)
                        {
                            var binding = GetBinding(s);
                            var currentGuid = default(Guid);
                            // Each session collects its own messages, and its bookmark is set
                            // once, from the first of them that is synced.
                            var foundSentItems = new List<MessageSummary>();
                            var nextLastSync = default(Guid);
                            // AddSession writes the Modes entry together with the Sessions entry,
                            // so each session in the snapshot has one.
                            if (this.Modes[binding.GetKey()] != SyncSentMode.Disabled)
                            {
                                try
                                {

                                    var c = await s.GetClient();
                                    AccountAuthentication.SetupAutoAuthenticationOnly(c, this.token);

                                    // Skips an account that has neither a session token nor an
                                    // account auth token. The continue still runs the finally
                                    // below, which logs that nothing was processed.
                                    if (string.IsNullOrEmpty(c.SessionToken))
                                    {
                                        if (string.IsNullOrEmpty(c.Account?.AuthToken))
                                        {
                                            continue;
                                        }
                                    }

                                    // Starts at 1 so the first page is always fetched; after that
                                    // the server's TotalPages decides how many pages are read.
                                    var totalPages = 1;

                                    var lastSync = default(Guid);
                                    lock (Sessions)
                                    {
                                        lastSync = LoadLastSyncGuid(s);
                                    }

                                    var foundLast = false;

                                    // Collects results in server order until it meets the
                                    // bookmark. With bookmark B and page 1 = [X, Y, B, Z], X and Y
                                    // are collected and paging stops. With no bookmark only the
                                    // first result is taken. If B is never seen, every page up to
                                    // TotalPages is read, 25 results at a time.
                                    for (int page = 1; page <= totalPages && !foundLast; page++)
                                    {
                                        //search for sent messages
                                        var r = await c.ExecuteTaskAsync(new SearchMessages
                                        {
                                            Filter = new SearchMessagesFilter
                                            {
                                                Types = new List<String> { "Sent" }
                                            },
                                            PageSize = 25,
                                            Page = page
                                        }, RestSharp.Method.GET, this.token);

                                        totalPages = r.Response.TotalPages;

                                        foreach (var m in r.Response.Results)
                                        {
                                            if (m.Guid != lastSync || lastSync == default(Guid))
                                            {
                                                logger.Info($"Added message guid:{m.Guid}.");
                                                foundSentItems.Add(m);
                                            }
                                            else
                                            {
                                                logger.Trace($"Stopping at item with guid {m.Guid} for activation {s.Email}|{s.PortalGuid}. Guid: {m.Guid:D} == {lastSync:D}");
                                                foundLast = true;
                                                break;
                                            }

                                            // Without a bookmark, one message is enough to seed
                                            // the bookmark for later passes.
                                            if (lastSync == default(Guid))
                                            {
                                                logger.Trace("Guid is default. Just getting first message.");
                                                break;
                                            }
                                        }

                                        // Leaves the page loop too, so a pass with no bookmark
                                        // reads a single page.
                                        if (lastSync == default(Guid))
                                        {
                                            break;
                                        }
                                    }

                                    //get the guids of the sent messages
                                    var toPossiblySyncMessageGuids = foundSentItems.Select(x => x.Guid).ToList();

                                    //get most recent message
                                    var mostRecent = foundSentItems.FirstOrDefault();

                                    //bail if nothing
                                    if (!toPossiblySyncMessageGuids.Any())
                                    {
                                        logger.Trace("No messages in sent folder are candidates to process.");
                                        continue;
                                    }

                                    //get the tracking for the sent messages
                                    List<TrackingDetail> tracking = new List<TrackingDetail>();
                                    // One tracking query per group produced by Partition(25), with
                                    // the results merged into tracking.
                                    foreach (IEnumerable<Guid> page in toPossiblySyncMessageGuids.Partition(25))
                                    {
                                        var r = await c.ExecuteTaskAsync(new SearchMessageTracking
                                        {
                                            Filter = new MessageTrackingFilter
                                            {
                                                MessageGuids = page.ToList(),
                                                Types = new List<String> { "MessageSent", "MyMessageSent" }
                                            }
                                        }, RestSharp.Method.GET, this.token);
                                        tracking.AddRange(r.Response.Results);
                                    }

                                    //get the tracking records from the web app
                                    var webAppMessageGuids = new HashSet<Guid?>(tracking.Where(m => m.ClientName == "WebApp")
                                                                  .Select(m => m.MessageGuid));

                                    //filter out the toolbar messages.
                                    bool sentSomething = false, switchedToDisabled = false;

                                    var foundUserSentItems = new List<MessageSummary>();
                                    foreach (var sentMessage in foundSentItems)
                                    {
                                        if (webAppMessageGuids.Contains(sentMessage.Guid))
                                        {
                                            logger.Debug($"{sentMessage.Guid} is not a Toolbar message. Including it.");
                                            foundUserSentItems.Add(sentMessage);
                                        }
                                        else
                                        {
                                            logger.Debug($"{sentMessage.Guid} is a Toolbar message. Not including it.");
                                        }
                                    }

                                    //let's write them to the log
                                    if (foundUserSentItems.Any())
                                    {
                                        var guiStrs = string.Join("\n", foundUserSentItems.Select(s2s => $"{s2s.Guid:D} - {s2s.Date:R}").ToArray());
                                        logger.Info($"Identified these messages to sync:\n\n" + guiStrs);
                                    }

                                    foreach (var ms in foundUserSentItems)
                                    {
                                        // Records that at least one message reached processing,
                                        // which the finally block checks.
                                        currentGuid = ms.Guid;

                                        //here, we need to set the last-sync.
                                        if (nextLastSync == default(Guid))
                                        {
                                            nextLastSync = currentGuid;
                                            StoreLastSyncTime(s, nextLastSync);
                                            logger.Info($"Set last guid to {nextLastSync} for activation: {s.ActivationGuid}/{s.Email}");
                                        }

                                        await this.SendItemEx(s, ms);

                                        // SendItemEx can switch the account to Disabled after a
                                        // failure; the remaining messages of this pass are then
                                        // left unsent.
                                        if (this.Modes[binding.GetKey()] == SyncSentMode.Disabled)
                                        {
                                            switchedToDisabled = true;
                                            break;
                                        }

                                        if (!switchedToDisabled)
                                        {
                                            logger.Info($"Sent temp mail for {ms.Guid}.");
                                        }
                                    }

                                    if (!sentSomething && foundSentItems.Any())
                                    {
                                        logger.Trace($"No non-toolbar messages found, storing latest message guid {foundSentItems.First().Guid}.");
                                    }

                                    //update guid one final time.
                                    if (mostRecent != null)
                                    {
                                        logger.Info($"Set last guid to {mostRecent.Guid} for account: {s.PortalGuid}/{s.Email}");
                                        StoreLastSyncTime(s, mostRecent.Guid);
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    logger.Error(e, $"Error processing sent sync items for activation: {s.ActivationGuid}");
                                }
                                finally
                                {
                                    if (currentGuid == default(Guid))
                                    {
                                        logger.Info("Processed nothing, not updating last sync.");
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        logger.Error(e);
                    }
                    finally
                    {
                        // Cleared in finally so a failed pass does not block later ticks.
                        inProgrss = 0;
                    }
                });
            }

            // Cancellation is only noticed on a tick; a pass launched on that same tick still
            // runs.
            if (token.IsCancellationRequested)
            {
                syncTimer.Stop();
            }

            // On an idle tick the interval is raised to the minimum if it is below it, otherwise
            // grown by one increment. A tick with interaction keeps whatever interval the
            // UserInteraction handler set.
            if (!anyInteractionsDuringInterval && interval < minInterval)
            {
                interval = minInterval;
                syncTimer.Interval = interval.TotalMilliseconds;
            }
            else if (!anyInteractionsDuringInterval)
            {
                IncreaseInterval();
            }

            anyInteractionsDuringInterval = false;
            pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// True from a successful AddSession until Stop removes the binding.
        /// </summary>
        public bool IsSyncSentOn(SecureAccountBinding binding)
        {
            return this.Sessions.ContainsKey(binding.GetKey());
        }

        private SecureAccountBinding GetBinding(Session s)
        {
            return SecureAccountBinding.Get(s.PortalGuid, s.Email);
        }

        /// <summary>
        /// Registers an account only if sync-sent is enabled in its service settings and its
        /// Outlook account is Exchange or EAS. It sets the mode to Full, which also resets a
        /// Disabled account, seeds the bookmark cache, and starts the timer on the first
        /// registration.
        /// </summary>
        public void AddSession(Session s)
        {
            var pl = new PerformanceLogging();
            var binding = GetBinding(s);

            // Comparing with true treats a null binding, null settings and a disabled flag alike.
            if (binding?.ServiceSettings?.SyncSentItems?.Enabled != true)
            {
                return;
            }

            var autoRetrieve = false;
            //determine if the account is supported
            Redemption.RDOAccount rdoAccount = null;
            using (var cc = new CComContainer())
            {
                rdoAccount = binding.GetOutlookAccount(cc);
                if (rdoAccount == null)
                {
                    return;
                }

                autoRetrieve = rdoAccount.AccountType == rdoAccountType.atEAS || rdoAccount.AccountType == rdoAccountType.atExchange;
            }

            if (!autoRetrieve)
            {
                logger.Info($"Account with portal guid {s.PortalGuid} ({s.Email}) is set for auto retrieve sent items but only Exchange accounts are supported and this account is {rdoAccount.AccountType}.");
                pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
                return;
            }

            lock (Sessions)
            {
                //add the session values
                var key = binding.GetKey();
                this.Sessions[key] = s;
                this.Modes[key] = SyncSentMode.Full;
                // LoadLastSyncGuid checks the cache before storage; writing its result back makes
                // later lookups hit the cache.
                var lastGuid = LoadLastSyncGuid(s);
                this.LastItemSynced[GetStoreKey(s)] = lastGuid;
            }

            //start, if not started already
            if (Interlocked.CompareExchange(ref started, 1, 0) == 0)
            {
                Start();
            }

            pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Grows the interval by one increment, capped at maxInterval. For example, 4:45 + 0:30
        /// gives 5:00. The timer is only touched when the value actually changes.
        /// </summary>
        public void IncreaseInterval()
        {
            var newInterval = TimeSpan.FromMilliseconds(Math.Min(this.maxInterval.TotalMilliseconds, this.interval.Add(this.intervalIncrement).TotalMilliseconds));
            if (newInterval != this.interval)
            {
                this.interval = newInterval;
                this.syncTimer.Interval = this.interval.TotalMilliseconds;
            }
        }

        /// <summary>
        /// Runs the first pass immediately on the calling thread, then one each time the timer
        /// elapses.
        /// </summary>
        private async Task Start()
        {
            this.AppFoldersOnSyncEnd();
            // The first pass has already been launched by the call above; the handler is attached
            // only afterwards, for the later ticks.
            this.syncTimer.Elapsed += SyncTimerOnElapsed;
            this.syncTimer.Start();
        }

        private void AppFoldersOnSyncEnd()
        {
            // SyncTimerOnElapsed never reads its arguments, so a null event args is accepted.
            SyncTimerOnElapsed(this, null);
        }

        /// <summary>
        /// Creates the Outlook copy of one portal message. It returns false for a disabled account
        /// and true once the runner finishes. In Full mode a failure disables the account and
        /// retries, and the retry returns false. The mode is read once, so a later change to Modes
        /// only takes effect through the recursive calls.
        /// </summary>
        private async Task<bool> SendItemEx(Session session, MessageSummary summary)
        {
            var pl = new PerformanceLogging();

            var binding = GetBinding(session);
            var mode = this.Modes[binding.GetKey()];
            // A disabled account creates no item and queues nothing for ItemAddHandler.
            if (mode == SyncSentMode.Disabled)
                return false;
            var storeAttachmentsMaxSize = 0L;

            var mailbox = COlState.GetOlAccountFromEmailAddress(binding.PortalUser);
            var useRealInbox = MessageRules.IsOlStoreAllowed(binding, mailbox);
            // A limit of 0 means no attachment content is stored. Example with a 10 MB limit: in
            // Full mode a 15 MB file becomes a placeholder here, while ProcessEx downloads a 2 MB
            // file because its size is within the limit.
            storeAttachmentsMaxSize = useRealInbox ? MessageRules.StoreAttachmentsMaxSize(binding) : 0;
            try
            {
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    using (var cc = new CComContainer())
                    {
                        RDOSession rdoSession = null;
                        var olSession = cc.Add(AddinModule.CurrentInstance.outlookApp.Session);
                        Outlook.MAPIFolder omf = null;
                        RDOFolder2 folder = null;

                        // Full mode locates the account's own Sent folder through Redemption. It
                        // then resolves that folder by path in the Outlook object model, because
                        // the VoidMode watcher and the fallback both need an Outlook MAPIFolder.
                        if (mode == SyncSentMode.Full)
                        {
                            rdoSession = RedemptionLoader.NewRdoSession();
                            rdoSession.MAPIOBJECT = olSession.MAPIOBJECT;

                            var profile = rdoSession.ProfileName;
                            folder = session.GetFolder(rdoSession, rdoDefaultFolders.olFolderSentMail);
                            omf = folder == null ? null : olSession.GetFolderFromPath(folder.FolderPath);
                            // When the Sent folder is not found, or not reachable through the
                            // Outlook object model, the account falls back to VoidMode and retries.
                            if (omf == null)
                            {
                                logger.Info("Switching to void mode.");
                                this.Modes[binding.GetKey()] = SyncSentMode.VoidMode;
                                this.SendItemEx(session, summary);
                                return;
                            }

                            if (folder == null)
                            {
                                logger.Error($"Cannot find Sent folder for {session.Email}. Returning default sent folder.");
                            }
                            else
                            {
                                cc.Add(folder);
                            }
                        }

                        // In VoidMode omf is still null here, so VoidMode always uses the
                        // profile's default Sent folder.
                        if (omf == null)
                        {
                            logger.Info($"Using DEFAULT sent folder.");
                            omf = olSession.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                        }

                        RDOMail rdoMail = null;
                        Outlook.MailItem olMailItem = null;
                        // Full mode adds the item directly to the Sent folder and marks it sent.
                        // VoidMode enqueues the summary before creating and sending the item, so
                        // the queue entry already exists when ItemAddHandler fires for it.
                        if (mode == SyncSentMode.Full)
                        {
                            rdoMail = folder.Items.Add("IPM.Note");
                            rdoMail.Sent = true;
                        }
                        else
                        {
                            this.messageQueue.Enqueue(Tuple.Create(summary, session, mode, storeAttachmentsMaxSize));
                            olMailItem = (Outlook.MailItem)AddinModule.CurrentInstance.outlookApp.CreateItem(OlItemType.olMailItem);
                        }


                        // Both branches stamp the same message id, portal id and portal user
                        // headers; ProcessEx reads them back to find the binding and the message.
                        if (rdoMail != null)
                        {
                            rdoMail.Sender = rdoSession.CurrentUser;
                            var xheader = new XHeaderRequest
                            {
                                MessageId = summary.Guid,
                                PortalId = session.PortalGuid,
                                PortalUser = session.Email,
                                SyncSent = "PreProcess",
                            };
                            _xHeaderManager.SetXHeaders(rdoMail, xheader);
                            rdoMail.Subject = summary.Subject;

                            // The portal date is converted to local time before it is written as
                            // the sent time.
                            rdoMail.SentOn = summary.Date.ToLocalTime();
                        }
                        else
                        {
                            var xheader = new XHeaderRequest
                            {
                                MessageId = summary.Guid,
                                PortalId = session.PortalGuid,
                                PortalUser = session.Email,
                                SyncSent = "PreProcess"
                            };
                            _xHeaderManager.SetXHeaders(olMailItem, xheader);
                            olMailItem.Subject = summary.Subject;
                        }

                        // VoidMode items get their recipients later, in ProcessEx, after the sent
                        // item arrives.
                        if (mode == SyncSentMode.Full)
                        {
                            AddRecipients(summary, cc, rdoMail);
                        }

                        //handle attachments
                        if (summary.Attachments.Any())
                        {
                            string sTempFolder = CfsHelper.CreateTempFolder();
                            if (rdoMail != null)
                            {
                                //get attachments that are too large
                                //and don't store them
                                //but keep a placeholder in the message.
                                AddPlaceholderAttachments(summary.Attachments.Where(a => a.FileSize > storeAttachmentsMaxSize)
                                             .Select(a => a.FileName),
                                             sTempFolder,
                                             rdoMail.Attachments);
                            }
                            else if (storeAttachmentsMaxSize == 0)
                            {
                                this.AddPlaceholderAttachments(summary.Attachments.Select(a => a.FileName),
                                             sTempFolder,
                                             olMailItem.Attachments);
                            }

                            Directory.Delete(sTempFolder, true);
                        }

                        // Full mode saves first, because ProcessEx looks the item up by EntryID.
                        // ProcessEx is started without being awaited; its continuation only writes
                        // the performance log when the task faulted.
                        if (mode == SyncSentMode.Full)
                        {
                            var smtpName = rdoMail.Session.CurrentUser;
                            rdoMail.Save();
                            logger.Info($"Syncing {summary.Guid} to Sent folder.");
                            ProcessEx(rdoMail, null, session, summary, mode, storeAttachmentsMaxSize).ContinueWith(t =>
                            {
                                if (t.Exception != null)
                                {
                                    pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
                                }
                            });
                        }
                        else if (mode == SyncSentMode.VoidMode)
                        {
                            logger.Info($"Syncing {summary.Guid} to Sent folder using void-mode.");
                            if (!this.watchedFolders.ContainsKey(omf.FolderPath))
                            {
                                var handler = new ItemAddHandler(AddinModule.CurrentInstance, this.messageQueue);
                                this.watchedFolders[omf.FolderPath] = handler;
                                handler.ConnectTo(omf, true);
                            }

                            olMailItem.To = "void@notify.example";
                            olMailItem.Send();
                        }
                    }
                });

                pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
                return true;
            }
            catch (System.Exception e)
            {
                logger.Error(e, "Sync-Sent item failed due to an error.");
                // An error in Full mode disables the account, and the retry below then finishes
                // without sending. An error in any other mode is not retried.
                if (mode == SyncSentMode.Full)
                {
                    this.Modes[binding.GetKey()] = SyncSentMode.Disabled;
                }

                pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
                return mode == SyncSentMode.Full && await this.SendItemEx(session, summary);
            }
        }

        /// <summary>
        /// Outlook-attachment variant used in VoidMode. Each name gets a placeholder text file
        /// created from name + ".txt" in the temp folder, attached by value at position 1 with the
        /// original file name as display name. A failure on one file is logged and the rest
        /// continue.
        /// </summary>
        private void AddPlaceholderAttachments(IEnumerable<string> oTxtFilenamesToBeAdded,
                                                          string sTempFolder,
                                                          Outlook.Attachments olAttachmentsList)
        {
            var pl = new PerformanceLogging();
            var filesToDelete = new List<String>();
            foreach (string attachmentName in oTxtFilenamesToBeAdded)
            {
                //default file to be added is the placeholder
                var newFile = attachmentName;

                //create the orig att placeholder and add it to the files to delete
                string oTempStoredFile = SecureMessageSendUsingRest.CreateAttachmentPlaceholder(String.Empty,
                                                                                               sTempFolder,
                                                                                               newFile + ".txt",
                                                                                               AttachmentTypeEnum.Placeholder);
                filesToDelete.Add(oTempStoredFile);

                try
                {
                    olAttachmentsList.Add(oTempStoredFile, OlAttachmentType.olByValue, 1, Path.GetFileName(attachmentName));
                }
                catch (System.Exception e)
                {
                    logger.Error(e);
                }
            }
            pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Display names are FirstName + " " + LastName; a null first name gives " LastName". Each
        /// recipient is added to cc so it is released with the container.
        /// </summary>
        private static void AddRecipients(MessageSummary summary, CComContainer cc, RDOMail rdoMail)
        {
            var pl = new PerformanceLogging();
            foreach (var s in summary.To)
            {
                cc.Add(rdoMail.Recipients.AddEx(s.FirstName + " " + s.LastName, s.Email, "SMTP", rdoRecipientType.olTo));
            }

            foreach (var c in summary.Cc)
            {
                cc.Add(rdoMail.Recipients.AddEx(c.FirstName + " " + c.LastName, c.Email, "SMTP", rdoRecipientType.olCC));
            }

            foreach (var b in summary.Bcc)
            {
                cc.Add(rdoMail.Recipients.AddEx(b.FirstName + " " + b.LastName, b.Email, "SMTP", rdoRecipientType.olBCC));
            }
            pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Finishes a synced item in either mode. It reads back the stamped headers, resolves the
        /// binding, retrieves the message through a view model bound to the Outlook item, downloads
        /// attachments within the size limit, and then attaches them and saves on the add-in
        /// runner. Missing or unparseable headers, or an unknown binding, end it early with the
        /// item left as created.
        /// </summary>
        private static async Task ProcessEx(RDOMail rdoMailItem, Microsoft.Office.Interop.Outlook.NameSpace olSession, Session session, MessageSummary summary, SyncSentMode mode, long storeAttachmentsMaxSize)
        {
            var pl = new PerformanceLogging();
            using (var cc = new CComContainer())
            {
                cc.Add(rdoMailItem);
                var rdoAttachments = cc.Add(rdoMailItem.Attachments);

                if (mode == SyncSentMode.VoidMode)
                {
                    // The VoidMode item was sent with a placeholder To line, which is cleared
                    // before the real recipients are added.
                    rdoMailItem.To = "";
                    AddRecipients(summary, cc, rdoMailItem);
                }

                var messageId = rdoMailItem.GetXHeader("X-Secure-Message-Id");
                var portalId = rdoMailItem.GetXHeader("X-Secure-Message-PortalId");
                var portalUser = rdoMailItem.GetXHeader("X-Secure-Message-PortalUser");

                var retriever = new MessageRetriever();
                var attRetriever = new AttachmentRetriever();

                // Full mode passes null, so the application's session is used.
                olSession = olSession ?? cc.Add(AddinModule.CurrentInstance.outlookApp.Session);
                // The Outlook MailItem is needed for SetMailItem and for the final header write
                // and save.
                var olMailItem = cc.Add(olSession.GetItemFromID(rdoMailItem.EntryID) as Microsoft.Office.Interop.Outlook.MailItem);

                var msg = new SecureMessageViewModel();
                if (string.IsNullOrEmpty(portalUser) || !Guid.TryParse(messageId, out var messageGuid) || !Guid.TryParse(portalId, out var portalGuid))
                {
                    logger.Error("Missing data, cannot continue processing new sent item."
                                 + $"\n\nSubject:{rdoMailItem.Subject}"
                                 + $"\nMsgId:{messageId}"
                                 + $"\nPortalId:{portalId}"
                                 + $"\nPortalUser:{portalUser}");
                    return;
                }

                msg.MessageGuid = messageGuid;
                var binding = SecureAccountBinding.Get(Guid.Parse(portalId), portalUser);
                if (binding == null)
                {
                    logger.Error($"Cannot find binding with portal ID: {portalGuid}, portal user: {portalUser}.");
                    return;
                }

                msg.Binding = binding;
                msg.PenInfo = binding.ToViewModel();
                var client = await session.GetClient(true);
                AccountAuthentication.SetupAutoAuthenticationOnly(client, CancellationToken.None);
                msg.SetMailItem(olMailItem);
                await retriever.RetrieveMessage(msg, null, CancellationToken.None, false, true, client);

                //save attachments to avail tempfile
                //add to message
                var attachmentsToAdd = new HashSet<String>();
                // A limit of 0 skips all downloads. Main attachments and e-signature summary
                // documents at or under the limit are downloaded to temp paths, and only paths
                // that exist afterwards are kept. The HashSet keeps each path once.
                if (storeAttachmentsMaxSize > 0)
                {
                    foreach (var att in msg.Attachments.Where(a => a.Size <= storeAttachmentsMaxSize))
                    {
                        var fileName = att.DisplayName;
                        var filePath = FileUtils.GetTempAttachmentPath(fileName);
                        await attRetriever.DownloadAttachment(att.AttachmentGuid, client, filePath,
                                                              AttachmentDownloadType.Main, false);
                        if (filePath != null && File.Exists(filePath))
                        {
                            attachmentsToAdd.Add(filePath);
                        }
                    }

                    //esignature documents
                    foreach (var att in msg.ESignatureDocuments.Where(ed => ed.Size <= storeAttachmentsMaxSize))
                    {
                        var fileName = att.DisplayName;
                        var filePath = FileUtils.GetTempAttachmentPath(fileName);
                        await attRetriever.DownloadAttachment(att.AttachmentGuid, client, filePath,
                                                              AttachmentDownloadType.SummaryDocument, false);
                        if (filePath != null && File.Exists(filePath))
                        {
                            attachmentsToAdd.Add(filePath);
                        }
                    }
                }

                //switch back to main thread
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    //attachments!
                    foreach (var filePath in attachmentsToAdd)
                    {
                        // Each file is deleted right after it is attached. If attaching fails, the
                        // file stays and the loop continues.
                        try
                        {
                            rdoAttachments.Add(filePath);
                            File.Delete(filePath);
                        }
                        catch (System.Exception e)
                        {
                            logger.Warn(e, $"Error adding file {filePath} to Attachments. Skipping.");
                        }
                    }

                    // AllowSave true with AllowContentChanges false are written to the item before
                    // the final Save.
                    var xHeaders = new XHeaderRequest
                    {
                        AllowSave = true,
                        AllowContentChanges = false
                    };
                    _xHeaderManager.SetXHeaders(olMailItem, xHeaders);
                    olMailItem.Save();
                });
            }

            pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Redemption-attachment variant, used by SendItemEx in Full mode; it builds the
        /// placeholders the same way as the Outlook variant.
        /// </summary>
        public static void AddPlaceholderAttachments(IEnumerable<string> oTxtFilenamesToBeAdded,
                                                          string sTempFolder, RDOAttachments olAttachmentsList)
        {
            var pl = new PerformanceLogging();
            List<String> filesToDelete = new List<string>();
            foreach (string attachmentName in oTxtFilenamesToBeAdded)
            {
                //default file to be added is the placeholder
                var newFile = attachmentName;

                //create the orig att placeholder and add it to the files to delete
                string oTempStoredFile = SecureMessageSendUsingRest.CreateAttachmentPlaceholder(String.Empty,
                                                                                               sTempFolder,
                                                                                               newFile + ".txt",
                                                                                               AttachmentTypeEnum.Placeholder);
                filesToDelete.Add(oTempStoredFile);

                try
                {
                    olAttachmentsList.Add(oTempStoredFile, OlAttachmentType.olByValue, 1, Path.GetFileName(attachmentName));
                }
                catch (System.Exception e)
                {
                    logger.Error(e);
                }
            }
            pl.WriteLog(new MethodsPerformanceLogModel() { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Only stops the timer. Sessions stay registered, and AddSession will not restart the
        /// timer because started remains 1.
        /// </summary>
        public void Disable()
        {
            this.syncTimer.Stop();
        }

        /// <summary>
        /// Removing the session drops the account from the next pass's snapshot. Its Modes,
        /// bookmark cache and watched folder remain, and the timer keeps running.
        /// </summary>
        public void Stop(SecureAccountBinding binding)
        {
            if (this.Sessions.TryGetValue(binding.GetKey(), out var session))
            {
                this.Sessions.Remove(binding.GetKey());
            }
        }
    }
}
