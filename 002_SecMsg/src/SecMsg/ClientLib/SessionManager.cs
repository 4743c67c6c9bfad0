/*
 * Keeps one Session per portal and user pair and builds the client each session uses on demand.
 * GetSessionFromBinding returns an existing session or creates one with its own cache folder and
 * two client factories, then raises SessionCreated. NewClient fetches the service URL from the
 * directory when the binding has no portal info. It also subscribes a SettingsChanged handler that
 * refreshes the URL, settings and aliases and commits the binding. The sessions list is shared
 * state, guarded by locking the list itself.
 */
using NLog;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Utilities;
using SecureMessaging;
using SecureMessaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SecMsg.ClientLib
{
    public class SessionManager
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every read and write locks this list, and Sessions hands out copies of it.
        /// </summary>
        private readonly List<Session> sessions = new List<Session>();

        public class SessionCreatedEventArgs : EventArgs
        {
            public Session Session { get; private set; }

            public SessionCreatedEventArgs(Session s)
            {
                Session = s;
            }
        }

        public string AppName {get;set;}

        public string AppVersion{get;set;}

        public EventHandler<TimeoutEventArgs> Timeout {get;set;}
        
        /// <summary>
        /// Adds the session without raising SessionCreated; only GetSessionFromBinding raises that
        /// event.
        /// </summary>
        public Session NewSession(IAccountBinding binding, Func<Task<SecureMessagingClient>> newClientTask, Func<SecureMessagingClient> syncMethod, Guid activationGuid, Guid portalGuid, string email, ClientCache cache)
        {
            var session = new Session(binding, newClientTask, syncMethod, activationGuid, portalGuid, email, cache);
            lock (sessions)
            {
                sessions.Add(session);
                return session;
            }
        }

        public IEnumerable<Session> Sessions
        {
            get
            {
                lock (sessions)
                {
                    // Returns a snapshot array, so callers can enumerate it while other threads
                    // add or remove sessions.
                    return sessions.ToArray();
                }
            }
        }

        public event EventHandler<SessionCreatedEventArgs> SessionCreated;

        public Session GetSessionFromBinding(Func<IAccountBinding> bindingFunc)
        {
            if (bindingFunc == null)
            {
                logger.Warn("Binding is null.");
                return null;
            }

            // bindingFunc is invoked inside the lock, so the lookup and any creation happen as one
            // step. Two callers for the same portal and user therefore get the same session.
            lock (sessions)
            {
                var binding = bindingFunc.Invoke();
                if (binding == null)
                    return null;

                // Sessions are keyed by PortalGuid together with Email, which holds the binding's
                // PortalUser.
                var session = sessions.FirstOrDefault(s => (s.PortalGuid == binding.PortalGuid && s.Email == binding.PortalUser));

                if (session != null)
                    return session;

                // Each portal and user pair gets its own cache folder under LocalCacheRootPath,
                // named "{PortalGuid}-{PortalUser}".
                var folderName = string.Format("{0}-{1}", binding.PortalGuid, binding.PortalUser);
                var path = Path.Combine(SecureMessagingClient.LocalCacheRootPath, folderName);
                var cache = new ClientCache(path);

                // Both factories take bindingFunc rather than the binding read above, so each
                // client build sees the binding as it is at that moment. The activation guid is
                // Guid.Empty here.
                session = NewSession(binding, () => NewClient(bindingFunc, cache), () => NewClient(bindingFunc, cache).Result, Guid.Empty, binding.PortalGuid, binding.PortalUser, cache); // sync method when needed.

                // The event is raised while the lock is still held, so its handlers run inside the
                // lock.
                SessionCreated.RaiseEvent(this, new SessionCreatedEventArgs(session));
                return session;
            }
        }

        private async Task<SecureMessagingClient> NewClient(Func<IAccountBinding> bindingFunc, ClientCache cache)
        {
            var binding = bindingFunc.Invoke();

            // The directory is queried only when the binding has no portal info. A null answer is
            // stored as null, so the next build queries again.
            if (binding.PublicServiceInfo == null)
            {
                var response = await DirectoryClient.Instance.GetPortalInformation(binding.PortalGuid, CancellationToken.None, true);
                if (response?.Item2 == null)
                {
                    logger.Info($"Can't find portal {binding.PortalGuid} in CCC. Blocking portal.");
                    // The portal is blocked but the method carries on. With no URL it ends at the
                    // BaseUrl check below.
                    binding.IsBlocked = true;
                    binding.CommitChanges(false);
                }

                if (response != null && response.Item2?.Urls?.ContainsKey(ServiceUrlType.WebMailService) == true)
                    binding.BaseUrl = response.Item2.Urls[ServiceUrlType.WebMailService];

                binding.PublicServiceInfo = response?.Item2;
            }

            if (string.IsNullOrEmpty(binding.BaseUrl) && string.IsNullOrEmpty(binding.BaseUrl))
            {
                logger.Info($"Binding missing BaseUrl. PortalGuid: {binding.PortalGuid}, User: {binding.PortalUser}.");
                // A missing URL yields SecureMessagingClient.Dummy instead of an exception.
                return SecureMessagingClient.Dummy;
            }

            var c = new SecureMessagingClient(new Uri(binding.BaseUrl), binding, AppName, AppVersion, cache);
            c.CacheableErrors.Add(915.ToString()); // User may not have logged in yet
            c.CacheableErrors.Add(53.ToString()); // folder has no contents
            // Adds the Timeout delegate as it is at this moment. Setting Timeout later does not
            // reach clients that are already built.
            c.ConnectionTimeout += Timeout;
            

            // Runs on every settings change of this client and re-reads the portal info from the
            // directory each time.
            c.SettingsChanged += async (sender, args) =>
            {
                try
                {
                    var response = await DirectoryClient.Instance.GetPortalInformation(binding.PortalGuid, CancellationToken.None, true);

                    // When there is no WebMailService URL, BaseUrl is cleared, which leads to the
                    // blocking branch below.
                    if (response?.Item2?.Urls?.ContainsKey(ServiceUrlType.WebMailService) == true)
                        binding.BaseUrl = response.Item2.Urls[ServiceUrlType.WebMailService];
                    else
                        binding.BaseUrl = null;

                    binding.PublicServiceInfo = response?.Item2;

                    // If a new settings object is null, the current one is kept.
                    binding.ServiceSettings = args.NewServiceSettings ?? binding.ServiceSettings;
                    binding.UserSettings = args.NewUserSettings ?? binding.UserSettings;

                    // The 15-second token bounds only the alias request.
                    var source = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                    var token = source.Token;

                    if (binding.BaseUrl == null)
                    {
                        logger.Error($"Invalid portal. Cannot find in CCC. {binding.PortalGuid}");

                        binding.IsBlocked = true;
                        // Blocking also clears both tokens, commits without a UI refresh and skips
                        // the alias request.
                        binding.SessionToken = null;
                        binding.AuthToken = null;
                        binding.CommitChanges(false);
                        return;
                    }

                    try
                    {
                        var aliasesResponse = await c.ExecuteTaskAsync<GetUserAliasesResponse>(new GetUserAliases(), RestSharp.Method.GET, token, true);
                        // A null response leaves Aliases unchanged. Any failure here, including
                        // null Results, is logged and skipped, so the commit below still runs.
                        var aliases = aliasesResponse?.Response?.Results.Select(a => a.EmailAddress).ToList();

                        if (aliases != null)
                        {
                            binding.Aliases = aliases;
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Warn(e, "Can't get aliases, skipping.");
                    }

                    // Commits with a UI refresh once the update is done.
                    binding.CommitChanges(true);
                }
                catch (Exception e)
                {
                    // Any other failure in the handler is only logged. The binding may then be
                    // left partly updated and uncommitted.
                    logger.Error(e, "Can't update settings.");
                }
            };

            return c;
        }

        public void RemoveAll()
        {
            lock (sessions)
            {
                // Drops every session without raising any event.
                sessions.Clear();
            }
        }

        public void RemoveSession(IAccountBinding binding)
        {
            // Finds the match on a snapshot, then removes it under the lock. If nothing matches,
            // nothing happens.
            var session = Sessions.FirstOrDefault(s => (s.PortalGuid == binding.PortalGuid && s.Email == binding.PortalUser));
            if (session != null)
            {
                lock (sessions)
                {
                    sessions.Remove(session);
                }
            }
        }
    }
}
