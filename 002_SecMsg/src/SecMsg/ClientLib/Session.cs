/*
 * Holds per-account session state and hands out API clients built by injected factory delegates.
 * Each async client is subscribed to SettingsChanged, so settings pushed by a client replace the
 * copies held here. User settings, public settings and the authentication token are fetched lazily
 * and then reused, while contacts are fetched page by page in one shared task. A caller-supplied
 * ClientCache stores values keyed either by plain strings or by a wrapper of the key.
 */
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SecMsg.ClientLib
{
    public class Session
    {

        #region Properties

        public Guid ActivationGuid { get; private set; }

        public string Email { get; private set; }

        public Guid PortalGuid { get; private set; }

        public Guid PortalUserServiceGuid { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// Contains, TryGet and Remove build the same kind of wrapper, so they must be called with
        /// the same T and U that were used to store the value.
        /// </summary>
        public void Store<T, U>(T key, U value)
        {
            cache.Insert<U>(new CacheWrapper<T, U>(key), value);
        }

        public void StoreString(string key, string value)
        {
            cache.Insert(key, value);
        }

        public string LoadString(string key)
        {
            // The value starts as null and the bool returned by TryGet is ignored.
            string value = null;
            cache.TryGet(key, out value);
            return value;
        }

        public bool Contains<T, U>(T key)
        {
            return cache.Contains(new CacheWrapper<T, U>(key));
        }

        public bool TryGet<T, U>(T key, out U value)
        {
            return cache.TryGet<U>(new CacheWrapper<T, U>(key), out value);
        }

        public void Remove<T, U>(T key)
        {
            cache.Remove<U>(new CacheWrapper<T, U>(key));
        }

        /// <summary>
        /// Neither parameter is used. Every call creates a new client from the factory and
        /// subscribes this session to its SettingsChanged event.
        /// </summary>
        public async Task<SecureMessagingClient> GetClient(bool allowRefreshSessionToken = true, bool canAskUserForCredentials = false)
        {
            var client = await newClientFunc();
            client.SettingsChanged += Client_SettingsChanged;
            return client;
        }

        /// <summary>
        /// Unlike GetClient, this client is not subscribed to SettingsChanged, so its settings
        /// changes do not update this session's copies.
        /// </summary>
        public SecureMessagingClient GetClientSync()
        {
            return syncMethod();
        }

        /// <summary>
        /// Marked obsolete as an error, so any call to it fails to compile. The settings field is
        /// still updated through Client_SettingsChanged.
        /// </summary>
        [Obsolete("Don't use me!", true)]
        public async Task<GetServiceSettingsResponse> GetSettingsAsync(CancellationToken token)
        {
            if (settings == null)
            {
                var client = await GetClient(allowRefreshSessionToken: true);
                settings = (await client.ExecuteTaskAsync(new GetServiceSettings(), bypassCache: false, tryRefreshInvalidToken: true, cancellationToken: token)).Response;
            }
            return settings;
        }

        #endregion

        #region Multi-thread cached

        /// <summary>
        /// Concurrent callers share one running task, so the contact list is fetched once. Passing
        /// bypassCache replaces the shared task with a new fetch, and later callers then get that
        /// one; so does a fetch that failed or was cancelled.
        /// </summary>
        public Task<List<Contact>> GetContacts(CancellationToken token, bool bypassCache)
        {
            if (_getContacts == null || bypassCache || _getContacts.IsFaulted || _getContacts.IsCanceled)
            {
                _getContacts = Task.Run<List<Contact>>(async () =>
                {
                    List<Contact> contacts = new List<Contact>();
                    var client = await GetClient(allowRefreshSessionToken: true);
                    int page = 0;
                    // The placeholder 999 lasts only until the first response. The first request
                    // sends no page. After that, each response sets the last page from TotalPages
                    // and the next page from CurrentPage + 1. For example, if responses report
                    // CurrentPage 0, 1 and 2 with TotalPages 2, three requests are made.
                    int maxPage = 999;
                    while(page <= maxPage)
                    {
                        var data = await client.ExecuteTaskAsync(new GetUserContacts() { Page = page == 0 ? (int?)null : page }, bypassCache: bypassCache, cancellationToken: token);
                        contacts.AddRange(data.Response.Results);
                        maxPage = data.Response.TotalPages;
                        page = data.Response.CurrentPage + 1;
                    }
                    return contacts;
                });
            }
            return _getContacts;
        }

        public async Task<Guid> GetNewSessionGuid(CancellationToken token = default)
        {
            var sessionToken = await Authenticate(token);
            // Guid.Parse throws if Authenticate returns null or a token that is not a GUID.
            return Guid.Parse(sessionToken);
        }

        #endregion

        #region Private Functions

        private const int AUTHTOKEN_DAYS_EXPIRY = 14;

        private System.Func<Task<SecureMessagingClient>> newClientFunc;
        private Task<List<Contact>> _getContacts;

        private async Task<string> Authenticate(CancellationToken token)
        {
            var client = await GetClient(allowRefreshSessionToken: true);
            var authenticationToken = client.Account.AuthToken;
            // Exchanges the account's stored auth token for a cookieless session token with a POST
            // request.
            var data = await client.ExecuteTaskAsync(new Authenticate() { AuthenticationToken = authenticationToken, Cookieless = true }, httpMethod: RestSharp.Method.POST, cancellationToken: token);
            return data == null ? null : data.Response.SessionToken;

        }

        private async Task<string> GetAuthToken(CancellationToken token)
        {
            // The cached token is reused until a locally computed expiry of request time plus the
            // same 14 days asked of the service. A token fetched at 09:00 on day 1 is refetched
            // after 09:00 on day 15.
            var now = DateTime.Now;
            if (authenticationToken == null || now > authenticationTokenExpiry)
            {
                var client = await GetClient();
                var data = await client.ExecuteTaskAsync(new GetNewAuthenticationToken() { AuthenticationTokenMaxDays = AUTHTOKEN_DAYS_EXPIRY }, cancellationToken: token);
                authenticationToken = data.Response.AuthenticationToken;
                authenticationTokenExpiry = now.AddDays(AUTHTOKEN_DAYS_EXPIRY);
            }

            return authenticationToken;
        }

        private string authenticationToken;
        private DateTime authenticationTokenExpiry;
        private GetServiceSettingsResponse settings;
        private GetUserSettingsResponse userSettings;
        private GetServicePublicSettingsResponse publicSettings;
        private ClientCache cache;
        private Func<SecureMessagingClient> syncMethod;
        private SecMsg.ClientLib.Utilities.IAccountBinding binding;

        public async Task<GetUserSettingsResponse> GetUserSettingsAsync(CancellationToken token)
        {
            // The client is created before the cache check, so every call builds and subscribes a
            // new client even when userSettings is already held.
            var client = await GetClient(allowRefreshSessionToken: true);
            if (userSettings == null)
            {
                userSettings = (await client.ExecuteTaskAsync(new GetUserSettings(), bypassCache: false, tryRefreshInvalidToken: true, cancellationToken: token)).Response;
            }
            return userSettings;
        }

        public async Task<GetServicePublicSettingsResponse> GetPublicSettings(CancellationToken token)
        {
            var client = await GetClient();
            if (publicSettings == null)
            {
                publicSettings = (await client.ExecuteTaskAsync(new GetServicePublicSettings(), cancellationToken: token)).Response;
            }

            return publicSettings;
        }

        public Session(SecMsg.ClientLib.Utilities.IAccountBinding binding, Func<Task<SecureMessagingClient>> newClientFunc, Func<SecureMessagingClient> syncMethod, Guid activationGuid, Guid portalGuid, string email, ClientCache cache)
        {
            this.binding = binding;
            this.newClientFunc = newClientFunc;
            this.syncMethod = syncMethod;
            ActivationGuid = activationGuid;
            PortalGuid = portalGuid;
            Email = email;
            this.cache = cache;
        }

        private void Client_SettingsChanged(object sender, SessionSettingsChangedEventArgs e)
        {
            // Only non-null values replace the held settings, so an event carrying just one kind
            // of settings leaves the other unchanged.
            if(e.NewServiceSettings != null)
            {
                settings = e.NewServiceSettings;
            }

            if (e.NewUserSettings != null)
            {
                userSettings = e.NewUserSettings;
            }
        }

        public bool IsEmailAddress(string emailAddress)
        {
            // The session email is compared exactly and case-sensitively before the binding's
            // aliases are checked.
            if (emailAddress == Email) return true;
            return binding.Aliases.Contains(emailAddress);
        }

        #endregion

        /// <summary>
        /// Carries only the key. U appears only in IReturn&lt;U&gt;, so wrappers for the same key
        /// with a different U are different types.
        /// </summary>
        [CacheSettings]
        private class CacheWrapper<T, U> : ServiceStack.IReturn<U>, ServiceStack.IReturn
        {
            public T Key { get; set; }

            public CacheWrapper(T key)
            {
                this.Key = key;
            }
        }
    }
}
