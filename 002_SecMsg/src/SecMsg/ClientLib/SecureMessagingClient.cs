/*
 * Implements a REST client for the secure messaging service on top of RestSharp. It sends
 * ServiceStack request DTOs and returns typed results wrapped in SecureMessagingClientResult. Each
 * request follows the same path: the base URL is synced from the account, an optional ClientCache
 * is consulted, and the request is built with session and client headers. HandleResponse then
 * checks the response, may reauthenticate and ask for one retry, and passes clean responses to
 * ProcessHeaders, which compares settings versions taken from response headers. Session and auth
 * tokens live on the IAccountBinding and are rewritten by login, reauthentication and response
 * callbacks. The settings status and activation settings are kept in the same cache under internal
 * keys, and static helpers fetch or probe arbitrary URLs outside the session path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Fasterflect;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using RestSharp.Extensions;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.API.ServiceModel;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;

namespace SecMsg.ClientLib
{
    public partial class SecureMessagingClient : RestClient
    {
        /// <summary>
        /// Client name and version sent as headers on every request built by CreateRequest.
        /// </summary>
        readonly string appName;
        readonly string appVersion;

        /// <summary>
        /// Optional response cache shared by the execute paths; TryCache and ExecuteTask treat a
        /// null cache as bypassCache = true.
        /// </summary>
        ClientCache cache;
        /// <summary>
        /// When set, HandleResponse skips its own reauthentication on error codes 811 and 800,
        /// leaving session recovery to this handler.
        /// </summary>
        public Func<SecureMessagingClient, SecureMessagingClientBeforeExecuteEventArgs, Task> BeforeExecute;
        public Func<SecureMessagingClient, SecureMessagingClientErrorEventArgs, Task> ExecuteError;
        /// <summary>
        /// Static hook invoked from the response callback of the main ExecuteTaskAsync and after
        /// the upload overload; its exceptions are logged at Info and swallowed.
        /// </summary>
        public static Func<SecureMessagingClient, AfterExecuteEventArgs, Task> AfterExecuteStatic;

        public string SessionToken
        {
            // Reads through to Account, so it reflects whatever the last login, reauthentication
            // or response callback stored there.
            get { return Account.SessionToken; }
        }

        private TaskCompletionSource<TimeoutEventArgs> connectionTimeoutCompletionSource;
        public event EventHandler<TimeoutEventArgs> ConnectionTimeout;
        public static event EventHandler<StaticSecureMessagingClientErrorEventArgs> ExecuteErrorStatic;

        public string ClientName => appName;

        public static Func<SecureMessagingClient, Task<object>> AdditionalUpdateSettingsAction { get; set; }
        /// <summary>
        /// Last known settings versions, compared against response headers in ProcessHeaders and
        /// persisted in the cache under the "Status" key.
        /// </summary>
        public SecureMessagingClientStatus Status { get; private set; }
        public event EventHandler<SessionSettingsChangedEventArgs> SettingsChanged;

        /// <summary>
        /// Use windows %appdata%\local
        /// </summary>
        public static string LocalCacheRootPath { get; set; }

        /// <summary>
        /// Use windows %appdata%\roaming
        /// </summary>
        public static string RoamingCacheRootPath { get; set; }

        public async Task<GetServicePublicSettingsResponse> GetPublicSettings(string servicesURL, string clientName, string clientVersion)
        {
            var getServicePublicSettingsRequest = new GetServicePublicSettings();
            // Goes through the cache-aware overload with bypassCache false, so a cached response
            // can come back without a network call.
            var response = await ExecuteTaskAsync(getServicePublicSettingsRequest, Method.GET, CancellationToken.None);
            return response?.Response;
        }

        public PingResponse Ping()
        {
            // Blocks on the async ping through the Sync helper; bypassCache is true, so the server
            // is always contacted.
            return Extensions.TaskExtensions.Sync(() => ExecuteTaskAsync(new Ping(), Method.GET, CancellationToken.None, true)).Response;
        }

        public async Task<PingResponse> PingAsync()
        {
            return (await ExecuteTaskAsync(new Ping(), Method.GET, CancellationToken.None, true))?.Response;
        }

        /// <summary>
        /// Fetches an absolute URL with a fresh RestClient rooted at its scheme, host and port, so
        /// no session or client headers are sent. Returns null for an empty URL or any non-200
        /// status; new Uri throws on a relative or malformed URL.
        /// </summary>
        public static async Task<byte[]> GetResourceAsync(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            Uri uri = new Uri(url);

            RestClient client = new RestClient(uri.GetLeftPart(UriPartial.Authority));
            IRestResponse response = await client.ExecuteGetTaskAsync(new RestRequest(uri.PathAndQuery));
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }

            return response.RawBytes;
        }

        /// <summary>
        /// Returns 1 when build is newer than baseVersion, -1 when older and 0 when equal,
        /// comparing the four parts left to right and stopping at the first difference.
        /// </summary>
        public static int CompareVersion(string build, System.Version baseVersion)
        {
            // new Version(build) throws on a string it cannot parse. A two-part build such as
            // "2.5" leaves Build and Revision at -1, which counts as 0.
            Version portalVersion = new Version(build);


            int[] baseVersionSubNumbers =
            {
                baseVersion.Major, baseVersion.Minor, Math.Max(baseVersion.Build, 0), Math.Max(baseVersion.Revision, 0)
            };
            int[] portalVersionsSubNumbers =
            {
                portalVersion.Major, portalVersion.Minor, Math.Max(portalVersion.Build, 0), Math.Max(portalVersion.Revision, 0)
            };

            for (int i = 0; i < portalVersionsSubNumbers.Length; i++)
            {
                if (portalVersionsSubNumbers[i] > baseVersionSubNumbers[i])
                {
                    return 1;
                }
                else if (portalVersionsSubNumbers[i] < baseVersionSubNumbers[i])
                {
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// A null baseUri makes the constructor return right after the base call, leaving Account,
        /// Status, CacheableErrors and the other fields at their defaults.
        /// </summary>
        public SecureMessagingClient(Uri baseUri, IAccountBinding account, string appName, string appVersion, ClientCache cache) : base(baseUri)
        {
            if (baseUri == null) return;
            this.Account = account;
            this.appName = appName;
            this.appVersion = appVersion;
            // Zero versions until headers or the cache supply real ones; any real version then
            // differs and triggers a settings refetch in ProcessHeaders.
            this.Status = new SecureMessagingClientStatus("", 0, 0);
            CacheableErrors = new HashSet<string>();
            // RestSharp read/write timeout in milliseconds, here 15 seconds.
            this.ReadWriteTimeout = 15000;

            this.cache = cache;

            if (cache != null)
            {
                // Restores the versions saved by ProcessHeaders, so after a restart a response
                // carrying the same versions does not cause a refetch; a miss falls back to zero
                // versions.
                Status = this.LookInCache(new InternalCacheKey<SecureMessagingClientStatus>("Status"));
                if (Status == null)
                    Status = new SecureMessagingClientStatus("", 0, 0);
            }
        }

        /// <summary>
        /// Build string from the first ping that returned a response, kept for the client's
        /// lifetime.
        /// </summary>
        string PortalBuild;

        public async Task<bool> IsVersionSupported(int major, int minor, int build, int revision)
        {
            // A null ping result leaves PortalBuild null, so the next call pings again; an empty
            // Build is stored and then fails the check on every call.
            if (PortalBuild == null)
            {
                PingResponse ping = await PingAsync();
                logger.Info(" - PING: " + ping?.Build);
                PortalBuild = ping?.Build;
            }

            if (string.IsNullOrEmpty(PortalBuild) || CompareVersion(PortalBuild, new Version(major, minor, build, revision)) < 0)
            {
                logger.Info($"Minimum version requirement not met. \nSupported: {major}.{minor}.{build}.{revision}.\nServer: {PortalBuild}");
                return false;
            }

            return true;
        }

        public IAccountBinding Account { get; private set; }

        /// <summary>
        /// Exchanges the current session for an authentication token stored on Account; with no
        /// session it clears AuthToken and returns false without sending a request.
        /// </summary>
        public async Task<bool> GetAuthToken(CancellationToken token)
        {
            if (SessionToken == null)
            {
                Account.AuthToken = null;
                return false;
            }

            // bypassCache is true, so a new token is always requested from the server.
            var resp = await ExecuteTaskAsync(new GetNewAuthenticationToken(), Method.GET, token, true);
            Account.AuthToken = resp?.Response.AuthenticationToken;

            return Account.AuthToken != null;
        }

        /// <summary>
        /// Uses Account.AuthToken to obtain a new session through ExecuteAuthenticateTaskAsync,
        /// whose callback writes the session token; the result says whether a non-empty session
        /// token came out of it.
        /// </summary>
        public async Task<bool> ReAuthenticate(CancellationToken token)
        {
            if (Account.AuthToken == null)
                return false;

            try
            {
                // Cleared first so the authenticate request is built without the old session
                // header and a failed attempt leaves no session behind.
                Account.SessionToken = null;
                // Arguments: bypassCache false, no extra headers, cache the result, no cached
                // fallback, API errors neither ignored nor all thrown, and the before and error
                // handlers skipped.
                var response = await ExecuteAuthenticateTaskAsync(new Authenticate { AuthenticationToken = Account.AuthToken, Cookieless = true }, Method.POST, token, false, null, true, false, false, false, true);
                Account.SessionToken = response?.Response?.SessionToken;
            }
            catch (SecureMessagingServicesException ex)
            {
                // Service errors and unexpected errors both clear both tokens, so the caller has
                // to fall back to a full login.
                logger.Info(ex, "Can't reauthenticate with AuthToken. User needs to log in.");
                Account.AuthToken = null;
                Account.SessionToken = null;
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates; SessionToken stays null but AuthToken is kept for a
                // later attempt.
                throw;
            }
            catch (Exception e)
            {
                logger.Error(e, "Can't authenticate due to unexpected error. Trying log in.");
                Account.AuthToken = null;
                Account.SessionToken = null;
            }
            return !String.IsNullOrEmpty(SessionToken);
        }

        public async Task<bool> Login(string user, string password, CancellationToken token)
        {
            // The response callback of the same path also writes the session token for a
            // LoginResponse; the assignment below sets it again from the returned result.
            var resp = await ExecuteTaskAsync(new Login { Username = user, Password = password }, Method.POST, token);
            Account.SessionToken = resp?.Response?.SessionToken;

            return !String.IsNullOrEmpty(SessionToken);
        }

        /// <summary>
        /// When set, its result is sent as x-sm-outlook-session on every request built by
        /// CreateRequest.
        /// </summary>
        public static Func<string> GetOutlookSessionFunc { get; set; }

        /// <summary>
        /// Every request from ToRequest passes through here, so the session token is read when the
        /// request is built and a request object keeps the token it was built with.
        /// </summary>
        public IRestRequest CreateRequest(Uri resourceUri, Method method)
        {
            var req = new RestRequest(resourceUri, method);
            req.AddHeader("X-sm-session-token", SessionToken);
            req.AddHeader("x-sm-client-name", appName);
            req.AddHeader("x-sm-client-version", appVersion);
            if (GetOutlookSessionFunc != null)
                req.AddHeader("x-sm-outlook-session", GetOutlookSessionFunc());
            return req;
        }

        string GetSessionTokenFromRequest(IRestRequest request)
        {
            // Matches the header name exactly as CreateRequest writes it; returns null when the
            // header is absent or its value is not a string.
            return request.Parameters.FirstOrDefault(p => p.Name == "X-sm-session-token")?.Value as string;
        }

        protected TResponse Get<TResponse>(IReturn<TResponse> dto) where TResponse : class, new()
        {
            // Synchronous GET through the cache-aware path with bypassCache false.
            return Extensions.TaskExtensions.Sync(() => ExecuteTaskAsync(dto, Method.GET, CancellationToken.None)).Response;
        }

        public TResponse Put<TResponse>(IReturn<TResponse> dto) where TResponse : class, new()
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            return Extensions.TaskExtensions.Sync(() => ExecuteTaskAsync(dto, Method.PUT, cts.Token)).Response;
        }

        /// <summary>
        /// Compares the settings versions carried in response headers with Status and, when they
        /// differ, refetches the service and user settings and then publishes the change. TRequest
        /// receives the response type T from HandleResponse.
        /// </summary>
        async Task ProcessHeaders<TRequest>(IRestResponse response, bool throwOnSettingsChange, CancellationToken token)
        {
            var reqType = typeof(TRequest);

            var newStatus = SecureMessagingClientStatus.FromHeaders(response.Headers);

            // A value of -1 in either version skips the check and leaves Status as it is.
            if (newStatus.SettingsVersion == -1 || newStatus.UserSettingsVersion == -1)
            {
                logger.Info("Didn't get settings version this time. Skipping version check.");
                return;
            }

            // The settings responses themselves only adopt the header versions and start no
            // further fetch.
            if (reqType == typeof(GetServiceSettingsResponse) ||
                reqType == typeof(GetUserSettingsResponse) ||
                reqType == typeof(GetServicePublicSettingsResponse))
            {
                Status = newStatus;
                return;
            }

            if (reqType == typeof(LoginResponse))
            {
                // Login responses carry the new session token, and it is stored before any
                // settings fetch so those requests are built with it.
                var data = response.GetData<LoginResponse>();

                Account.SessionToken = data.SessionToken;
            }

            SecureMessagingClientResult<GetServiceSettingsResponse> gss = null;
            SecureMessagingClientResult<GetUserSettingsResponse> gus = null;

            try
            {
                // A change in either version refetches both settings sets, with bypassCache true
                // and the final argument skipping the before and error handlers.
                if (Status.SettingsVersion != newStatus.SettingsVersion || Status.UserSettingsVersion != newStatus.UserSettingsVersion)
                {
                    logger.Info($"Requesting new ServiceSettings. Old version: {Status.SettingsVersion}, new version: {newStatus.SettingsVersion}.");
                    gss = await ExecuteTaskAsync(new GetServiceSettings(), Method.GET, token, true, null, true, false, false, false, true);
                    logger.Info($"Requesting new UserSettings. Old version: {Status.UserSettingsVersion}, new version: {newStatus.UserSettingsVersion}.");
                    gus = await ExecuteTaskAsync(new GetUserSettings(), Method.GET, token, true, null, true, false, false, false, true);
                }
            }
            catch (SecureMessagingServicesException e)
            {
                // Error 811 during the refetch ends processing without updating Status, so the
                // versions still differ and the next response with headers tries again; any other
                // service error propagates.
                if (e.Response.ErrorCode == 811.ToString())
                {
                    return;
                }

                throw;
            }

            // Runs only after a refetch. Status is updated before the extra action and the event
            // so handlers see the new versions, then persisted for the constructor to restore.
            if (gss != null || gus != null)
            {
                Status = newStatus;

                if (AdditionalUpdateSettingsAction != null)
                    await AdditionalUpdateSettingsAction(this);

                SettingsChanged.RaiseEvent(this, new SessionSettingsChangedEventArgs(gss?.Response, gus?.Response));

                this.StoreInCache(new InternalCacheKey<SecureMessagingClientStatus>("Status"), Status);
            }
        }

        /// <summary>
        /// Cache key for locally stored values that have no server request; Status and
        /// ActivationSettings each use it with their own Name.
        /// </summary>
        [CacheSettings]
        class InternalCacheKey<T> : IReturn<T>
        {
            public InternalCacheKey() { }

            public InternalCacheKey(string name)
            {
                Name = name;
            }

            public string Name { get; set; }
        }

        ActivationSettings activationSettings;

        public ActivationSettings ActivationSettings
        {
            get
            {
                // Loaded once from the cache or created empty on a miss; changes to the returned
                // object are persisted only by SaveActivationSettings.
                if (activationSettings != null) return activationSettings;
                return activationSettings = this.LookInCache(new InternalCacheKey<ActivationSettings>("ActivationSettings")) ??
                                           new ActivationSettings();
            }
        }

        public void SaveActivationSettings()
        {
            // Stores the field as it stands; before the getter has run, the field is null.
            this.StoreInCache(new InternalCacheKey<ActivationSettings>("ActivationSettings"), activationSettings);
        }

        public void RemoveFromCache<TResponse>(IReturn<TResponse> getMessage)
        {
            cache.Remove(getMessage);
        }

        public Task<SecureMessagingClientResult<T>> ExecuteTaskAsync<T>(
            IReturn<T> requestDto, 
            Method method, 
            CancellationToken token = default, 
            IEnumerable<Tuple<string, string>> headers = null)
            where T : class, new()
        {
            return ExecuteTaskAsync(requestDto, method, token, false, headers);

        }
        public Task<SecureMessagingClientResult<T>> ExecuteTaskAsync<T>(
            IReturn<T> requestDto, 
            CancellationToken token, 
            IEnumerable<Tuple<string, string>> headers = null)
            where T : class, new()
        {
            return ExecuteTaskAsync(requestDto, token, false, headers);

        }

        public ISet<string> CacheableErrors { get; private set; }

        /// <summary>
        /// Returns default(T) when there is no cache or no entry for the key.
        /// </summary>
        public T LookInCache<T>(IReturn<T> requestDto)
        {
            var response = default(T);
            cache?.TryGet(requestDto, out response);
            return response;
        }
        public void StoreInCache<T>(IReturn<T> requestDto, T responseObj)
        {
             // Does nothing when the client has no cache.
             cache?.Insert(requestDto, responseObj);
        }
        public async Task<SecureMessagingClientResult<T>> ExecuteTaskAsync<T>(
            IReturn<T> requestDto, 
            CancellationToken token, 
            bool bypassCache, 
            IEnumerable<Tuple<string, string>> headers = null,
            bool cacheResult = true,
            bool returnCachedOnFail = false,
            bool ignoreApiErrors = false,
            bool throwAllErrors = false,
            bool skipBeforeAndErrorHandlers = false)
            where T : class, new()
        {
            // Resolves the HTTP verb from the DTO's Route attribute, then continues with the
            // overload that takes a verb.
            var method = GetMethod(requestDto);
            return await ExecuteTaskAsync(requestDto, method, token, bypassCache, headers, cacheResult, returnCachedOnFail, ignoreApiErrors, throwAllErrors, skipBeforeAndErrorHandlers);

        }

        static string cacheRootPath = null;

        private static RestSharp.Method GetMethod<T>(IReturn<T> requestDto)
        {
            // First() throws when the DTO type has no Route attribute. Only the first of
            // comma-separated verbs is used, so "GET,POST" gives GET.
            var rr = requestDto.GetType().Attributes(typeof(RouteAttribute)).First() as RouteAttribute;
            var method = Method.GET;
            // TryParse overwrites method even when it fails, setting it to the enum's default
            // value; the match is case-sensitive, so "get" does not parse.
            Enum.TryParse(rr.Verbs?.Split(',')?.FirstOrDefault(), out method);
            return method;
        }

        /// <summary>
        /// Performs requested task, returning a cached result when available.
        /// </summary>
        /// <param name="bypassCache">If true cache is ignored, but new result is cached.</param>
        public async Task<SecureMessagingClientResult<T>> ExecuteTaskAsync<T>(IReturn<T> requestDto, Method method, CancellationToken token, bool bypassCache,
            IEnumerable<Tuple<string, string>> headers = null,
            bool cacheResult = true,
            bool returnCachedOnFail = false,
            bool ignoreApiErrors = false,
            bool throwAllErrors = false,
            bool skipBeforeAndErrorHandlers = false)
            where T : class, new()
        {
            // Syncs BaseUrl with the account first so the request goes to the account's server.
            VerifyBaseUrl();

            // A non-null result is a cache hit; bypassCache is passed by ref because TryCache
            // forces it to true when there is no cache.
            var task = TryCache<T>(requestDto, ref bypassCache);
            if (task != null)
                return task;

            // RunTask performs the request. Its callback receives the response data, stores the
            // session token from a LoginResponse and invokes AfterExecuteStatic, whose failures
            // are logged and swallowed.
            return await RunTask(requestDto, method, token, headers, cacheResult, returnCachedOnFail, ignoreApiErrors, throwAllErrors, skipBeforeAndErrorHandlers, async data =>
            {
                if (data is LoginResponse)
                {
                    Account.SessionToken = (data as LoginResponse)?.SessionToken;
                }

                try
                {
                    var afterExecuteTask = AfterExecuteStatic?.Invoke(this, new AfterExecuteEventArgs(requestDto, data));
                    if (afterExecuteTask != null)
                        await afterExecuteTask;
                }
                catch (Exception e)
                {
                    logger.Info(e, "AfterExecuteStatic failed.");
                }
            });
        }

        /// <summary>
        /// Authenticate variant whose callback writes data.SessionToken to the account
        /// unconditionally, so a response whose SessionToken is null clears the stored one.
        /// </summary>
        async Task<SecureMessagingClientResult<AuthenticateResponse>> ExecuteAuthenticateTaskAsync(IReturn<AuthenticateResponse> requestDto, Method method, CancellationToken token, bool bypassCache,
            IEnumerable<Tuple<string, string>> headers = null,
            bool cacheResult = true,
            bool returnCachedOnFail = false,
            bool ignoreApiErrors = false,
            bool throwAllErrors = false,
            bool skipBeforeAndErrorHandlers = false)
        {
            VerifyBaseUrl();

            var task = TryCache<AuthenticateResponse>(requestDto, ref bypassCache);
            if (task != null)
                return task;

            return await RunTask(requestDto, method, token, headers, cacheResult, returnCachedOnFail, ignoreApiErrors, throwAllErrors, skipBeforeAndErrorHandlers, async data =>
            {
                Account.SessionToken = data.SessionToken;
            });
        }

        void VerifyBaseUrl()
        {
            if (Account?.BaseUrl != BaseUrl?.AbsoluteUri)
            {
                if (!string.IsNullOrEmpty(Account?.BaseUrl))
                {
                    BaseUrl = new Uri(Account.BaseUrl);
                }
            }
        }

        /// <summary>
        /// Returns a cached result when caching is on and ThrowIfErrors accepts the entry. An entry
        /// whose error code is in CacheableErrors rethrows that error; any other cached error is
        /// ignored and null is returned so the caller contacts the server.
        /// </summary>
        SecureMessagingClientResult<T> TryCache<T>(IReturn<T> requestDto, ref bool bypassCache)
        {
            if(cache == null)
                bypassCache = true;

            T response;
            if (!bypassCache && cache.TryGet(requestDto, out response))
            {
                try
                {
                    SecureMessagingRestClient.ThrowIfErrors(response.GetResponseStatus(), response, null);
                    return new SecureMessagingClientResult<T>(response, true, null);
                }
                catch (SecureMessagingServicesException e)
                {
                    if (CacheableErrors.Contains(e.Response?.ErrorCode))
                        throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Only removes the entry for preCreateMessageHash from activeTasks; the task itself is not
        /// cancelled here.
        /// </summary>
        public static void RemovePreCreateMessageTaskIfIsRunning()
        {
            logger.Trace("Inspector window was closed by user and secure message was deleted.");
            
            Task<object> preCreateMsgTask;
            if (preCreateMessageHash != null && activeTasks.TryGetValue(preCreateMessageHash, out preCreateMsgTask))
            {
                logger.Trace("Removing PreCreate task because inspector window was closed and there is existing running PreCreate task");
                activeTasks.TryRemove(preCreateMessageHash, out preCreateMsgTask);
            }
            else
            {
                logger.Trace("PreCreate task does not need to be explicitly removed. No PreCreate task is running after closing inspector window.");
            }
        }

        /// <summary>
        /// Builds error args only when the response has a status with an error code or errors and
        /// that code parses as an integer. Example: errors present but ErrorCode null parses "" and
        /// yields null.
        /// </summary>
        SecureMessagingClientErrorEventArgs CheckForErrors<T>(IRestResponse response, string sessionToken, string resource)
        {
            var parsedResp = TryGetResponse<T>(response);
            if (parsedResp == null)
                return null;

            int errorCode = 0;

            ServiceStack.ResponseStatus rs = parsedResp?.ResponseStatus;
            if (rs != null)
                if (!String.IsNullOrEmpty(rs.ErrorCode) || (rs.Errors != null && rs.Errors.Count > 0))
                    if (Int32.TryParse(rs.ErrorCode ?? "", out errorCode))
                        return new SecureMessagingClientErrorEventArgs()
                        {
                            RetryImmediately = false,
                            ErrorCode = errorCode,
                            SessionToken = sessionToken,
                            Resource = resource,
                            Message = rs.Message
                        };

            return null;
        }

        /// <summary>
        /// Synchronous counterpart of the async path with up to two attempts. Only the first
        /// attempt may reset the session, since HandleResponse gets resetSession = retries &gt; 1.
        /// </summary>
        public SecureMessagingClientResult<T> ExecuteTask<T>(IReturn<T> requestDto, Method method, bool bypassCache,
            IEnumerable<Tuple<string, string>> headers = null,
            bool cacheResult = true,
            bool returnCachedOnFail = false,
            bool ignoreApiErrors = false)
        {
            T response = default(T);

            if (cache == null)
                bypassCache = true;

            if (!bypassCache && cache.TryGet(requestDto, out response))
            {
                try
                {
                    SecureMessagingRestClient.ThrowIfErrors(response.GetResponseStatus(), response, null);
                    return new SecureMessagingClientResult<T>(response, true, null);
                }
                catch (SecureMessagingServicesException e)
                {
                    if (CacheableErrors.Contains(e.Response?.ErrorCode))
                        throw;
                }
            }

            var errorCachedOut = false;



            IRestResponse resp = null;
            ServiceStack.ResponseStatus respStatus = null;
            T data = default(T);

            // retries runs 2 then 1. The loop ends when HandleResponse returns true or a cacheable
            // error code arrives; after a second false it exits with the last data.
            for (int retries = 2; retries > 0; retries--)
            {
                // Rebuilt on each attempt so the session header reflects any reauthentication from
                // the previous attempt.
                var req = ToRequest(requestDto, method);

                if (headers == null)
                    headers = new List<Tuple<string, string>>();

                foreach (Tuple<string, string> header in headers)
                    req.AddHeader(header.Item1, header.Item2);

                logger.Info("Calling {0}{1}  [{2}]", BaseUrl.ToString(), req.Resource, requestDto.GetType().Name);

                resp = Execute(req);

                // On a transport exception with returnCachedOnFail set, a cached copy is returned
                // if it passes ThrowIfErrors.
                if (resp.ErrorException != null & returnCachedOnFail)
                {
                    if (cache.TryGet(requestDto, out response))
                    {
                        try
                        {
                            SecureMessagingRestClient.ThrowIfErrors(response.GetResponseStatus(), response, null);
                            return new SecureMessagingClientResult<T>(response, true, null);
                        }
                        catch (SecureMessagingServicesException e)
                        {
                            if (CacheableErrors.Contains(e.Response?.ErrorCode))
                                throw;
                        }
                    }
                }

                // Any RestSharp status other than Completed, such as a timeout or an aborted
                // request, throws before the body is used.
                if (resp.ResponseStatus != RestSharp.ResponseStatus.Completed)
                {
                    throw new SecureMessagingClientException(resp.ResponseStatus, resp.StatusCode, this, resp.ErrorMessage);
                }

                data = resp.GetData<T>();
                // HandleResponse is awaited synchronously, and any exception it raises is logged
                // and thrown to the caller as it was raised. The 60-second token bounds its inner
                // requests.
                var cancelSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                try
                {
                    var task = HandleResponse<T>(resp, retries > 1, cancelSource.Token, ignoreApiErrors);

                    if (task.GetAwaiter().GetResult())
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    throw;
                }

                respStatus = data?.GetResponseStatus();

                // A cacheable error code stops the retries and marks the result for caching and
                // for the rethrow below.
                if (respStatus != null && !String.IsNullOrEmpty(respStatus.ErrorCode) && CacheableErrors.Contains(respStatus.ErrorCode))
                {
                    errorCachedOut = true;
                    logger.Info("Error code {0} returned. Caching result.", respStatus.ErrorCode);
                    break;
                }
            }

            // Stores only results without an error code, or with a cacheable one, so a response
            // carrying any other error code is not cached.
            if (data != null && cacheResult && cache != null)
                if (errorCachedOut || String.IsNullOrEmpty(respStatus?.ErrorCode))
                    cache.Insert(requestDto, data);

            // The cacheable error is raised to the caller after it has been stored.
            if (errorCachedOut)
                SecureMessagingRestClient.ThrowIfErrors(respStatus, data, null);


            return new SecureMessagingClientResult<T>(data, false, null);
        }

        /// <summary>
        /// Returns true when the caller should stop retrying and false to ask for another attempt.
        /// Depending on the error code and the flags, an error is thrown, retried after
        /// reauthentication, handed back as cacheable, or only logged; a response that gets through
        /// ends with ProcessHeaders.
        /// </summary>
        async Task<bool> HandleResponse<T>(IRestResponse response, bool resetSession, CancellationToken token, bool ignoreExpectedErrors = false, bool throwAllErrors = false)
        {
            if (response == null)
                return true;

            var respObj = TryGetResponse<T>(response) as ISecureMessagingResponse;

            if (respObj?.ResponseStatus?.ErrorCode != null)
            {
                logger.Error("API Error (" + respObj.ResponseStatus?.ErrorCode + "):\r\n" + response.Content + "\r\n");
            }

            // Null covers both unparseable bodies and typed responses without a ResponseStatus;
            // for these only the headers are processed.
            if (respObj == null) // nonstandard response
            {
                await ProcessHeaders<T>(response, false, token);
                return true;
            }

            if (respObj?.ResponseStatus != null && throwAllErrors)
            {
                logger.Error("API Error\r\nHeaders:\r\n" + HeadersToString(response.Headers));
                SecureMessagingRestClient.ThrowIfErrors(respObj.ResponseStatus, respObj, response);
            } 
            else if (respObj.ResponseStatus?.ErrorCode == 811.ToString() && resetSession) // session expired? 
            {
                // 811 on a first attempt: drop the session, reauthenticate if an auth token exists
                // and no BeforeExecute handler is set, throw if that produced no session, else
                // return false for one retry. On the second attempt resetSession is false, so 811
                // falls through to the later branches.
                Account.SessionToken = null;

                if ((!string.IsNullOrEmpty(Account.AuthToken) && BeforeExecute == null))
                    await ReAuthenticate(token);

                if (String.IsNullOrEmpty(SessionToken))
                    SecureMessagingRestClient.ThrowIfErrors(respObj.ResponseStatus, respObj, response);

                return false;
            }
            else if (respObj.ResponseStatus?.ErrorCode == 800.ToString() && !response.Request.Resource.Equals("/authenticate") && BeforeExecute == null) // auth data expired?
            {
                // 800 outside /authenticate: returns false when reauthentication produced a
                // session, asking for a retry, and true when it did not, which ends the loop with
                // this response.
                Account.SessionToken = null;
                await ReAuthenticate(token);

                return String.IsNullOrEmpty(SessionToken);
            }
            else if (CacheableErrors.Contains(respObj?.ResponseStatus?.ErrorCode))
            {
                // Cacheable errors go back to the caller's loop without being thrown.
                return false;
            }
            else if (respObj?.ResponseStatus != null && !ignoreExpectedErrors)
            {
                logger.Error("API Error\r\nHeaders:\r\n" + HeadersToString(response.Headers));
                SecureMessagingRestClient.ThrowIfErrors(respObj.ResponseStatus, respObj, response);
            }
            else if (respObj?.ResponseStatus != null && ignoreExpectedErrors)
            {
                logger.Error("API Error\r\nHeaders:\r\n" + HeadersToString(response.Headers));
            }

            await ProcessHeaders<T>(response, false, token);

            return true;
        }

        string HeadersToString(IList<Parameter> headers)
        {
            return string.Join("\n", headers.Select(h => h.Name + ": " + h.Value?.ToString()));
        }

        /// <summary>
        /// Returns the typed response when it implements ISecureMessagingResponse and carries a
        /// status, and null for a typed response with a null status. Other bodies fall back to
        /// GenericResponse, and any deserialization failure gives null.
        /// </summary>
        ISecureMessagingResponse TryGetResponse<T>(IRestResponse response)
        {
            var resp = response.GetData<T>() as ISecureMessagingResponse;
            if (resp != null && resp.ResponseStatus == null)
                return null;

            if (resp != null)
                return resp;

            try
            {
                return JsonConvert.DeserializeObject<GenericResponse>(response.Content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Starts every request at once and waits for all of them; results are paired with requests
        /// by position, and one failed request faults the whole call.
        /// </summary>
        public async Task<IEnumerable<Tuple<IReturn<T>, T>>> ExecuteTasksParallelAsync<T>(IEnumerable<IReturn<T>> requestDtos, Method method, CancellationToken token)
            where T : class, new()
        {
            var tasks = await Task.WhenAll(requestDtos.Select(requestDto => ExecuteTaskAsync(requestDto, method, token)));
            return requestDtos.Zip(tasks, (req, resp) => Tuple.Create(req, resp.Response));

        }


        /// <summary>
        /// Up to two attempts, each with a freshly built request; returns the raw bytes of the last
        /// response whether or not HandleResponse accepted it.
        /// </summary>
        public async Task<byte[]> ExecuteTaskAsyncRaw<T>(IReturn<T> requestDto, Method method, CancellationToken token = default)
        {
            IRestResponse response = null;
            for (var retries = 2; retries > 0; retries--)
            {
                IRestRequest request = ToRequest(requestDto, method);
                response = await ExecuteTaskAsync(request, token).ConfigureAwait(false);

                if (await HandleResponse<T>(response, retries > 1, token))
                {
                    break;
                }
            }

            return response.RawBytes;
        }

        /// <summary>
        /// Streams the body straight into outputStream in 8192-byte copies. The response skips
        /// HandleResponse, caching and retries, and outputStream is not closed here.
        /// </summary>
        public async Task ExecuteTaskStream<T>(IReturn<T> request, Stream outputStream, CancellationToken token = default)
        {
            var method = GetMethod(request);

            var req = ToRequest(request, method);
            req.ResponseWriter = inputStream =>
            {
                inputStream.CopyTo(outputStream, 8192);
            };

            await ExecuteTaskAsync(req, token);
        }

        /// <summary>
        /// Upload variant. A cached entry is returned before any request; otherwise the request is
        /// built once and sent up to twice, the response data is passed to AfterExecuteStatic, and
        /// a non-null result is cached.
        /// </summary>
        public async Task<T> ExecuteTaskAsync<T>(IReturn<T> requestDto, Method method, CancellationToken token, Stream fileStream, string fileName)
        {
            T res;
            if (cache.TryGet(requestDto, out res))
            {
                return res;
            }

            IRestRequest request = ToRequest(requestDto, fileStream, fileName, method);
            IRestResponse response = null;
            T responseObject = default(T);

            for (var retries = 2; retries > 0; retries--)
            {
                response = await ExecuteTaskAsync(request, token).ConfigureAwait(false);

                if (await HandleResponse<T>(response, retries > 1, token))
                {
                    break;
                }
            }

            responseObject = response.GetData<T>();

            try
            {
                var afterExecuteTask = AfterExecuteStatic?.Invoke(this, new AfterExecuteEventArgs(requestDto, responseObject));
                if (afterExecuteTask != null)
                    await afterExecuteTask;
            }
            catch (Exception e)
            {
                logger.Info(e, "AfterExecuteStatic failed.");
            }

            if (responseObject != null)
                cache?.Insert(requestDto, responseObject);

            return responseObject;
        }

        /// <summary>
        /// Picks the ServiceStack URL helper that matches the verb, and other verbs use the GET
        /// URL. The DTO is also attached as the JSON body for every verb.
        /// </summary>
        IRestRequest ToRequest(IReturn requestDto, Stream fileStream, string fileName, Method method)
        {
            string urlPath = "";
            switch (method)
            {
                case Method.GET:
                    urlPath = requestDto.ToGetUrl();
                    break;
                case Method.POST:
                    urlPath = requestDto.ToPostUrl();
                    break;
                case Method.PUT:
                    urlPath = requestDto.ToPutUrl();
                    break;
                case Method.DELETE:
                    urlPath = requestDto.ToDeleteUrl();
                    break;
                default:
                    urlPath = requestDto.ToGetUrl();
                    break;
            }

            IRestRequest restRequest = CreateRequest(new Uri(urlPath, UriKind.Relative), method);

            if (fileName != null)
            {
                // The whole stream is read into memory and sent as a multipart file under the
                // field name "upload".
                restRequest.AddFile("upload", fileStream.ReadAsBytes(), fileName);
            }

            restRequest.AddJsonBody(requestDto);

            return restRequest;
        }


        IRestRequest ToRequest(IReturn requestDto, Method method)
        {
            return ToRequest(requestDto, null, null, method);
        }

        /// <summary>
        /// Static across all clients: the key of a tracked PreCreate task and the running tasks
        /// registered by key.
        /// </summary>
        static string preCreateMessageHash = null;
        private static ConcurrentDictionary<string, Task<object>> activeTasks = new ConcurrentDictionary<string, Task<object>>();
        private static Logger logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// HEAD probe with a fresh client outside the session path; returns null for an empty URL
        /// or a non-200 status and the full response otherwise.
        /// </summary>
        public static async Task<IRestResponse> Head(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            Uri uri = new Uri(url);
            RestClient client = new RestClient(uri.GetLeftPart(UriPartial.Authority));
            var request = new RestRequest(uri.PathAndQuery)
            {
                Method = Method.HEAD
            };
            request.AddHeader("Accept", "*/*");
            IRestResponse response = await client.ExecuteTaskAsync(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }

            return response;
        }

        /// <summary>
        /// Built with a null baseUri, so only the base RestClient setup runs and fields such as
        /// Account and Status stay null.
        /// </summary>
        public static SecureMessagingClient Dummy { get; private set; } = new SecureMessagingClient(null, null, null, null, null);
    }
}
