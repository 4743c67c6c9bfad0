/*
 * Keeps a process-wide list of secure-messaging account bindings, each keyed by a lowercased
 * portal user address and a portal GUID, with the Outlook account entry ID, tokens and the service
 * and user settings fetched for it. Load fills the static list from the add-in's general cache and
 * starts one background task per binding that fetches aliases and settings through
 * LoadSettingsAndAliases, which ends with CommitChanges and so writes the whole list back through
 * Save. Add and Remove change the shared list under a lock on it, while All, Available and
 * Activated give callers copies or filtered queries. Setting ServiceSettings, IsBlocked or
 * IsDefault rebuilds the captions shown in the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using galvadex.Client.COMAddin.OL.Implementation.AddressResolution;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Legacy.Messaging;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using NLog;
using Redemption;
using RestSharp;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.API.ServiceModel;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using Account = Microsoft.Office.Interop.Outlook.Account;
using NameSpace = Microsoft.Office.Interop.Outlook.NameSpace;
using Recipient = Microsoft.Office.Interop.Outlook.Recipient;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    public partial class SecureAccountBinding : IAccountBinding
    {
        /// <summary>
        /// Always stored lowercased (or null) by the PortalUser setter, so lookups that compare
        /// with == must pass a lowercased address.
        /// </summary>
        private string _portalUser;
        /// <summary>
        /// Cached token; the SessionToken getter may fill it from another binding with the same
        /// user and portal.
        /// </summary>
        private string _sessionToken;
        /// <summary>
        /// Backing field; assigning through the ServiceSettings property also rebuilds the
        /// captions.
        /// </summary>
        private GetServiceSettingsResponse serviceSettings;
        private string baseUrl;
        private bool isBlocked;
        private bool isDefault;
        /// <summary>
        /// Shared registry of every known binding; Add, Remove, Save and the All getter lock on
        /// this list object before touching it.
        /// </summary>
        private static List<SecureAccountBinding> all = new List<SecureAccountBinding>();
        /// <summary>
        /// Key under which Save stores the list in the add-in's general cache and Load reads it
        /// back.
        /// </summary>
        private const string CacheKey = "SecureMessagingBindings";
        private Guid portalGuid;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs once before the class is first used, registering SecureAccountBinding with
        /// JsonPropertyConverter for IAccountBinding.
        /// </summary>
        static SecureAccountBinding()
        {
            var performanceLogging = new PerformanceLogging();
            JsonPropertyConverter<IAccountBinding>.Register<SecureAccountBinding>();
            performanceLogging.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Marked JsonIgnore, so it is not written with the cached list and is not restored by
        /// Load.
        /// </summary>
        [JsonIgnore]
        public Guid PortalUserServiceGuid { get; set; }

        public string PortalUser
        {
            get { return _portalUser; }
            set { _portalUser = value?.ToLower(); }
        }

        public Guid PortalGuid
        {
            get { return portalGuid; }
            set
            {
                // Branding is built only when none exists yet, so changing PortalGuid later keeps
                // the branding of the first GUID assigned.
                if (Branding == null) Branding = new PortalBrandingSet(value);
                portalGuid = value;
            }
        }

        public string OutlookAccountEntryId { get; set; }
        
        /// <summary>
        /// JsonIgnore keeps the token out of the cache, so after Load it starts null and is filled
        /// lazily or by the setter.
        /// </summary>
        [JsonIgnore]
        public string SessionToken
        {
            get
            {
                var performanceLogging = new PerformanceLogging();
                // A token already held is returned directly; otherwise the first binding in All
                // with the same portal and user lends its token, which may be this instance
                // itself, leaving it null. A null result is not remembered, so the next read
                // repeats the lookup.
                if (_sessionToken != null) return _sessionToken;
                var fromPortalGuid = All.FirstOrDefault(b => b.PortalGuid == PortalGuid && b.PortalUser == PortalUser);
                if (fromPortalGuid != null) _sessionToken = fromPortalGuid._sessionToken;

                performanceLogging.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
                });
                return _sessionToken;
            }
            set => _sessionToken = value;
        }

        public string AuthToken { get; set; }

        public string AuthUiHead { get; set; }

        public string ServiceName { get; set; }
        
        public string Caption { get; set; }
        public string CaptionWithUser { get; set; }

        public DateTime? LastUpdatePrompt { get; set; }

        private void SetServiceName()
        {
            var serviceSettings = ServiceSettings;
            if (serviceSettings == null) return;
            ServiceName = serviceSettings.ServiceName;
            var status = GetStatusText();
            Caption = ServiceName + status;
            CaptionWithUser = ServiceName + " [" + PortalUser + "]" + status;
        }

        /// <summary>
        /// Builds the caption suffix from the two flags: both set gives " (blocked) default",
        /// blocked alone " (blocked)", default alone " default", neither an empty string, with the
        /// texts taken from the localized resources.
        /// </summary>
        private string GetStatusText()
        {
            if (IsBlocked && IsDefault)
            {
                return " (" + SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.Accounts.BlockedCaption] +
                       ") " + SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.Accounts.Default];
            }

            if (IsBlocked)
            {
                return " (" + SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.Accounts.BlockedCaption] +
                       ")";
            }

            return IsDefault
                ? " " + SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.Accounts.Default]
                : string.Empty;
        }

        public bool IsUserDrivenSso
        {
            // True only when the public service info and its authenticator list both exist and the
            // list has at least one entry.
            get { return PublicServiceInfo?.Authenticators?.Any() == true; }
        }

        public GetServiceSettingsResponse ServiceSettings
        {
            get { return serviceSettings; }
            set
            {
                // The field is assigned first because SetServiceName reads it back through the
                // property.
                serviceSettings = value;
                SetServiceName();
            }
        }

        public GetUserSettingsResponse UserSettings { get; set; }
        public PublicGetServiceResponse PublicServiceInfo { get; set; }
        public List<string> Aliases { get; set; }

        /// <summary>
        /// Save writes the whole static list, not only this binding; refreshUI also rebuilds the
        /// add-in's UI.
        /// </summary>
        public void CommitChanges(bool refreshUI = false)
        {
            var performanceLogging = new PerformanceLogging();
            logger.Info($"Saving {PortalUser}/{PortalGuid}...");
            Save();
            if (refreshUI) AddinModule.CurrentInstance.CustomizeUI();
            performanceLogging.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        public string BaseUrl
        {
            get => baseUrl;
            set
            {
                value = value?.Replace("/services/services.aspx", "/api");
                baseUrl = value;
            }
        }

        public bool IsBlocked
        {
            get => isBlocked;
            set
            {
                // Rebuilds captions so the blocked marker appears or disappears at once.
                isBlocked = value;
                SetServiceName();
            }
        }

        public bool IsDefault
        {
            get => isDefault;
            set
            {
                // Rebuilds captions so the default marker follows the flag; MakeDefault relies on
                // this for every binding it touches.
                isDefault = value;
                SetServiceName();
            }
        }

        public bool IsRegistered { get; set; }
        public DateTime? RegisteredOn { get; set; }

        /// <summary>
        /// The argument must be a SecureAccountBinding, since it is cast before removal. The UI is
        /// rebuilt only when the removal leaves no default binding.
        /// </summary>
        internal static void Remove(IAccountBinding binding)
        {
            var performanceLogging = new PerformanceLogging();
            if (binding != null)
            {
                lock (all)
                {
                    all.Remove((SecureAccountBinding) binding);
                    if (Default == null) AddinModule.CurrentInstance.CustomizeUI();
                }
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        public bool IsActivated { get; set; }
        public string SsoIdProxyUrl { get; set; }
        public bool? IsSso { get; set; }
        public int ImageIndex { get; set; }

        /// <summary>
        /// The getter hands out an array copy taken under the lock, so callers can enumerate while
        /// other threads add or remove; the setter replaces the list with a copy of the given
        /// sequence.
        /// </summary>
        public static IEnumerable<SecureAccountBinding> All
        {
            get
            {
                lock (all)
                    return all.ToArray();
            }
            set => all = value.ToList();
        }

        /// <summary>
        /// Exact match on both parts of the key; portalUser must already be lowercase to match
        /// stored values.
        /// </summary>
        public static SecureAccountBinding Get(Guid portalGuid, string portalUser)
        {
            return All.FirstOrDefault(b => b.PortalGuid == portalGuid && b.PortalUser == portalUser);
        }

        /// <summary>
        /// Without a session, a Redemption session is created on Outlook's MAPI namespace; COM
        /// objects go into the caller's container cc, which owns their release. Each account's
        /// current-user entry ID is compared with OutlookAccountEntryId through CompareEntryIDs
        /// rather than string equality, and null is returned when no account matches or an account
        /// has no current user.
        /// </summary>
        public RDOAccount GetOutlookAccount(CComContainer cc, RDOSession session = null)
        {
            var performanceLogging = new PerformanceLogging();

            if (session == null)
            {
                var nameSpace = cc.Add(AddinModule.CurrentInstance.outlookApp.GetNamespace("MAPI"));
                session = RedemptionLoader.NewRdoSession();
                session.MAPIOBJECT = nameSpace.MAPIOBJECT;
            }

            foreach (var account in cc.AddRange<RDOAccount>(session.Accounts))
            {
                var entryId = account.CurrentUser?.EntryID;
                if (entryId == null) continue;
                if (!session.CompareEntryIDs(entryId, OutlookAccountEntryId)) continue;

                performanceLogging.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
                });
                return account;
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
            return null;
        }

        /// <summary>
        /// Only bindings that are not blocked, are activated and are registered, ordered by user
        /// then GUID; the query runs lazily over a snapshot taken from All.
        /// </summary>
        public static IEnumerable<SecureAccountBinding> Available
        {
            get
            {
                lock (all)
                    return All.Where(b => !b.IsBlocked && b.IsActivated && b.IsRegistered)
                        .OrderBy(b => b.PortalUser).ThenBy(b => b.PortalGuid);
            }
        }

        /// <summary>
        /// Activated bindings in the same order as Available, built as a lazy query over the shared
        /// list.
        /// </summary>
        public static IEnumerable<SecureAccountBinding> Activated
        {
            get
            {
                lock (all)
                    return all.Where(b => b.IsActivated)
                        .OrderBy(b => b.PortalUser).ThenBy(b => b.PortalGuid);
            }
        }

        public string ActivationGuid { get; set; }

        [JsonIgnore]
        public PortalBrandingSet Branding { get; set; }

        /// <summary>
        /// First binding flagged default, or null when none is; MakeDefault keeps at most one
        /// flagged.
        /// </summary>
        public static SecureAccountBinding Default
        {
            get { return All.FirstOrDefault(b => b.IsDefault); }
        }

        /// <summary>
        /// Distinct user addresses of activated, unblocked bindings; several portals for one user
        /// give one entry.
        /// </summary>
        public static IEnumerable<string> UniqueEmailAddresses()
        {
            return All.Where(b => b.IsActivated && !b.IsBlocked).Select(b => b.PortalUser).Distinct();
        }

        /// <summary>
        /// Aliases and CccServiceSettings start non-null, so callers can use them before any
        /// settings load.
        /// </summary>
        public SecureAccountBinding()
        {
            ImageIndex = -1;
            Aliases = new List<string>();
            CccServiceSettings = new Dictionary<string, string>();
        }

        /// <summary>
        /// The list is cleared first, so a cache miss leaves it empty. Branding is rebuilt per
        /// binding because it is not cached. The settings tasks are started and not awaited, so
        /// Load returns before they finish; each task's CommitChanges saves whatever the list holds
        /// at that moment.
        /// </summary>
        public static void Load(bool initialization = false)
        {
            var performanceLogging = new PerformanceLogging();
            all.Clear();
            if (AddinModule.CurrentInstance.GeneralCache.TryGet(CacheKey, out List<SecureAccountBinding> cache))
            {
                foreach (var b in cache)
                {
                    b.Branding = new PortalBrandingSet(b.PortalGuid);
                    Task.Run(async () =>
                    {
                        await LoadSettingsAndAliases(b, initialization);
                        logger.Info($"Loaded {b.PortalUser}/{b.PortalGuid}\r\n\r\nService Settings:\r\n" +
                                    $"{JsonConvert.SerializeObject(b.ServiceSettings, new JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented })}" +
                                    $"\r\nUser Settings:\r\n" +
                                    $"{JsonConvert.SerializeObject(b.UserSettings, new JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented })}" +
                                    $"\r\nProduct Type:\r\n" +
                                    $"{b.ServiceSettings.ProductType}\r\n");
                    });
                }

                all.AddRange(cache);
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Obtains a client from the session for this binding, then fetches aliases, service
        /// settings and user settings in turn, each under its own 20-second timeout and each
        /// failure logged and skipped. Settings are fetched only when initialization is set or they
        /// are missing. The binding must be a SecureAccountBinding for the branding step. Nothing
        /// is saved when no client could be obtained.
        /// </summary>
        public static async Task LoadSettingsAndAliases(IAccountBinding b, bool initialization = false)
        {
            var performanceLogging = new PerformanceLogging();
            SecureMessagingClient client = null;
            // The countdown starts here, so it covers the auto-authentication setup and the alias
            // request but not the client lookup, which gets no token.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            try
            {
                client = await AddinModule.CurrentInstance.Sessions
                    .GetSessionFromBinding(b)
                    .GetClient(true);
                AccountAuthentication.SetupAutoAuthenticationOnly(client, cts.Token);
                var aliases = (await client.ExecuteTaskAsync(new GetUserAliases(), Method.GET, cts.Token)
                        .ConfigureAwait(false))
                    ?.Response
                    ?.Results.Select(a => a.EmailAddress).ToList();
                // A null response leaves the previous aliases in place rather than clearing them.
                if (aliases != null) b.Aliases = aliases;
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Can't get aliases, skipping.");
            }

            if (client != null)
            {
                try
                {
                    // A new token source gives this request a full 20 seconds of its own.
                    if (initialization || b.ServiceSettings == null)
                    {
                        cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
                        var serviceSettings = await client.ExecuteTaskAsync(new GetServiceSettings(), Method.GET, cts.Token)
                            .ConfigureAwait(false);
                        b.ServiceSettings = serviceSettings.Response;
                    }

                    // Branding from service settings fills in only when no branding is set yet,
                    // and stays null if the settings failed to load.
                    if (((SecureAccountBinding) b).Branding.Branding == null)
                    {
                        ((SecureAccountBinding) b).Branding.Branding = b.ServiceSettings?.Branding;
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Can't get service settings, skipping.");
                }

                
                try
                {
                    // Same rule as service settings: refetch on initialization or when none are
                    // held yet.
                    if (initialization || b.UserSettings == null)
                    {
                        cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
                        var userSettings = await client.ExecuteTaskAsync(new GetUserSettings(), Method.GET, cts.Token)
                            .ConfigureAwait(false);
                        b.UserSettings = userSettings.Response;
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Can't get service settings, skipping.");
                }
                
                // Saves even when some fetches failed, keeping whatever partial data the binding
                // now holds.
                b.CommitChanges();

                performanceLogging.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
                });
            }
        }

        /// <summary>
        /// Stores the shared list under the lock; Load later reads it back with the same key.
        /// </summary>
        public static void Save()
        {
            var performanceLogging = new PerformanceLogging();
            lock (all)
                AddinModule.CurrentInstance.GeneralCache.Insert(CacheKey, all);
            performanceLogging.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Any existing entries with the same GUID and user are removed and the new binding is
        /// appended, returning true when something was removed. Adding an instance already in the
        /// list removes and re-appends it, so it also returns true. The Contains check only chooses
        /// the log message.
        /// </summary>
        public static bool Add(SecureAccountBinding newBinding)
        {
            lock (all)
            {
                var performanceLogging = new PerformanceLogging();

                if (all.Contains(newBinding))
                {
                    logger.Info($"Already added {newBinding.PortalGuid} - {newBinding.PortalUser}");
                }
                else
                {
                    logger.Info($"Adding {newBinding.PortalGuid} - {newBinding.PortalUser}");
                }

                // All locks the same list again; Monitor locks are re-entrant for the thread
                // already holding them.
                var already = All
                    .Where(e => e.PortalGuid == newBinding.PortalGuid && e.PortalUser == newBinding.PortalUser)
                    .ToList();

                if (already.Any())
                {
                    logger.Info(newBinding.PortalUser + ":" + newBinding.PortalGuid.ToString() +
                                " replacing existing accounts " + string.Join(", ",
                                    already.Select(e => e.PortalUser + ":" + e.PortalGuid.ToString()).ToArray()));
                }

                var replaced = false;
                foreach (var a in already)
                {
                    all.Remove(a);
                    replaced = true;
                }

                all.Add(newBinding);

                performanceLogging.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
                });
                return replaced;
            }
        }

        /// <summary>
        /// Picks the portal user from the mail owner, then the send-using account's SMTP address,
        /// then the session's current user resolved to a primary SMTP address. An existing binding
        /// for that user and portal is returned; otherwise a new one is returned without being
        /// added to the list. OutlookAccountEntryId is set only when the owner came from the mail
        /// item.
        /// </summary>
        public static SecureAccountBinding FromMailItem(_MailItem mailItem, Guid portalGuid,
            bool getOwnerFromMailItem = true)
        {
            using (var cc = new CComContainer())
            {
                var performanceLogging = new PerformanceLogging();

                string owningProfileEntryId = null;
                string owningProfileType = null;
                string portalUser = null;
                logger.Trace(
                    $"SecureAccountBinding :: FromMailItem. PortalGuid: {portalGuid}, getOwnerFromMailItem: {getOwnerFromMailItem}");

                if (getOwnerFromMailItem)
                {
                    var ownerOfMail = MailItemExtension.GetOwnerOfMail(mailItem, out owningProfileType);
                    portalUser = ownerOfMail.PrimarySmtpAddress;
                    owningProfileEntryId = ownerOfMail.EntryId;
                    logger.Trace(
                        $"SecureAccountBinding :: FromMailItem. Owner of email: {JsonConvert.SerializeObject(ownerOfMail)}, owner type: {owningProfileType}, mail item SendUsingAccount: {JsonConvert.SerializeObject(mailItem.SendUsingAccount)}");
                }

                if (string.IsNullOrEmpty(portalUser))
                {
                    logger.Trace(
                        $"SecureAccountBinding :: FromMailItem. Portal user is null or empty: {portalUser}");
                    var acct = cc.Add(mailItem.SendUsingAccount);
                    if (acct == null)
                    {
                        logger.Trace("SecureAccountBinding :: FromMailItem. Acct is null");
                        var nameSpace = cc.Add(AddinModule.CurrentInstance.outlookApp.Session);
                        var currentUser = cc.Add(nameSpace.CurrentUser);
                        portalUser = currentUser.Address;
                        logger.Trace(
                            $"SecureAccountBinding :: FromMailItem. Current User: {JsonConvert.SerializeObject(currentUser)}");
                        var resolvedAddress = AddressResolver.CreateInstance(AddinModule.CurrentInstance.HostMajorVersion)
                            .Resolve(portalUser);
                        logger.Trace(
                            $"SecureAccountBinding :: FromMailItem. Resolved address: {JsonConvert.SerializeObject(resolvedAddress)}");
                        portalUser = resolvedAddress.PrimarySmtpAddress;
                    }
                    else
                    {
                        logger.Trace(
                            $"SecureAccountBinding :: FromMailItem. Acct is: {JsonConvert.SerializeObject(acct)}");
                        // Lowercased here, and the lookup below lowercases again, so all three
                        // sources compare the same way.
                        portalUser = acct.SmtpAddress.ToLower();
                    }
                }

                if (!string.IsNullOrEmpty(portalUser))
                {
                    var binding = All.Where(b => b.PortalUser == portalUser.ToLower() && b.PortalGuid == portalGuid)
                        .FirstOrDefault();
                    if (binding != null)
                    {
                        logger.Info($"Using binding {binding.PortalGuid}:{binding.PortalUser}");
                        return binding;
                    }
                }

                logger.Info("Binding could not be found, creating a new one.");
                var sab = new SecureAccountBinding
                {
                    OutlookAccountEntryId = owningProfileEntryId,
                    PortalGuid = portalGuid,
                    PortalUser = portalUser
                };
                performanceLogging.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
                });
                return sab;
            }
        }

        /// <summary>
        /// The lookup runs each time the function is called, so a binding replaced later through
        /// Add is still found. It returns null when the user is null or the GUID is empty, and
        /// falls back to the original binding when no listed one matches.
        /// </summary>
        public static Func<IAccountBinding> Finder(IAccountBinding binding)
        {
            return () =>
            {
                if (binding?.PortalUser == null || binding?.PortalGuid == default(Guid)) return null;
                var found = Get(binding.PortalGuid, binding.PortalUser);
                return found ?? binding;
            };
        }

        /// <summary>
        /// Formats as the user, a pipe, then the GUID in hyphenated D form; FromKey parses this
        /// back.
        /// </summary>
        public string GetKey()
        {
            return $"{PortalUser}|{PortalGuid:D}";
        }

        /// <summary>
        /// An empty address gives false; otherwise a case-insensitive match against the service's
        /// notification list gives true, and anything else is decided by
        /// CMail2Item.IsNotificationEmailAddress.
        /// </summary>
        public bool IsInNotificationEmailsList(string sEmail)
        {
            var performanceLogging = new PerformanceLogging();
            if (string.IsNullOrEmpty(sEmail))
            {
                return false;
            }

            var notificationEmailList = ServiceSettings?.NotificationEmailList;
            if (notificationEmailList != null)
            {
                foreach (var emailAddr in notificationEmailList)
                {
                    if (emailAddr.Equals(sEmail, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
            return CMail2Item.IsNotificationEmailAddress(sEmail);
        }

        /// <summary>
        /// Needs exactly two pipe-separated parts and a parsable GUID, so a user part containing
        /// '|' yields null. The user part is compared exactly, so it must be lowercase as GetKey
        /// produces it.
        /// </summary>
        public static SecureAccountBinding FromKey(string key)
        {
            var performanceLogging = new PerformanceLogging();
            if (key == null) return null;
            var parts = key.Split('|');
            if (parts.Length == 2 && Guid.TryParse(parts[1], out Guid portalGuid))
            {
                var binding = All.Where(b => b.PortalUser == parts[0] && b.PortalGuid == portalGuid)
                    .FirstOrDefault();
                performanceLogging.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
                });
                return binding;
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
            return null;
        }

        /// <summary>
        /// Only the binding that is the same instance as the argument ends up default and all
        /// others are cleared, so passing one not in the list leaves no default. The result is
        /// saved, the ribbon optionally reloaded, and the cached VerifyBasicMessageRecipients value
        /// reset to null.
        /// </summary>
        public static void MakeDefault(IAccountBinding binding, bool reloadDefault = true)
        {
            var performanceLogging = new PerformanceLogging();
            if (binding == null) return;
            foreach (var b in All) b.IsDefault = b == binding;
            Save();
            if (reloadDefault)
                AddinModule.CurrentInstance.LoadPenIconsAndActivateRibbonButtons();

            AddinModule.Preferences.RuntimeOps.VerifyBasicMessageRecipients = null;
            performanceLogging.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Getter-only; the constructor creates the empty dictionary.
        /// </summary>
        public Dictionary<string, string> CccServiceSettings { get; }

        /// <summary>
        /// A lazy query over a snapshot from All; callers filtering further see no later changes.
        /// </summary>
        public static IEnumerable<IAccountBinding> FromPortalGuid(Guid portalGuid)
        {
            return All.Where(b => b.PortalGuid == portalGuid);
        }

        /// <summary>
        /// The user is compared as given, so it must be lowercase to match. A binding created here
        /// is not added to the list; its setter lowercases the user.
        /// </summary>
        public static IAccountBinding FromUserAndPortalGuid(string portalUser, Guid portalGuid)
        {
            var performanceLogging = new PerformanceLogging();
            var binding = FromPortalGuid(portalGuid)
                .FirstOrDefault(p => p.PortalUser == portalUser);
            if (binding == null)
            {
                binding = new SecureAccountBinding {PortalUser = portalUser, PortalGuid = portalGuid};
                logger.Info($"Created binding from {portalUser}/{portalGuid:D}.");
            }

            performanceLogging.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
            return binding;
        }
    }
}
