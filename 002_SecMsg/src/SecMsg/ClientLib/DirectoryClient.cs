using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using RestSharp;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.API.ServiceModel;
using SecureMessaging.API.ServiceModel.Enumerations;
using ServiceStack;

namespace SecMsg.ClientLib
{
    /// <summary>
    /// The directory service that tells where each portal's services are. Its address comes from
    /// the settings through SetDirectoryUrl; SetDirectoryUrlKey names the directory by its id.
    /// Portal records are kept in memory until a call asks to bypass them.
    /// </summary>
    public class DirectoryClient
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private static string directoryUrl;

        private readonly string appName;
        private readonly string appVersion;
        private readonly ConcurrentDictionary<Guid, PublicGetServiceResponse> portals = new ConcurrentDictionary<Guid, PublicGetServiceResponse>();

        public static DirectoryClient Instance { get; private set; }

        /// <summary>
        /// The id (Guid text) of the directory in use; null until a key sets it.
        /// </summary>
        public static string DirectoryId { get; private set; }

        private DirectoryClient(string appName, string appVersion)
        {
            this.appName = appName;
            this.appVersion = appVersion;
        }

        public static void CreateInstance(string appName, string appVersion)
        {
            Instance = new DirectoryClient(appName, appVersion);
        }

        public static void SetDirectoryUrl(string url)
        {
            directoryUrl = url;
            Instance?.portals.Clear();
        }

        public static void SetDirectoryUrlKey(string key)
        {
            DirectoryId = key;
            Instance?.portals.Clear();
        }

        /// <summary>
        /// The address of the directory with the given id; only the directory in use is known.
        /// </summary>
        public string GetDirectoryUriFromId(string id)
        {
            return directoryUrl ?? string.Empty;
        }

        /// <summary>
        /// Item1 is the directory's id (empty when none is set); Item2 is the portal's record, null
        /// when the directory does not know the portal.
        /// </summary>
        public async Task<Tuple<Guid, PublicGetServiceResponse>> GetPortalInformation(Guid portalGuid, CancellationToken token = default, bool bypassCache = false)
        {
            PublicGetServiceResponse info;
            if (bypassCache || !portals.TryGetValue(portalGuid, out info))
            {
                info = (await ExecuteTaskAsync(new PublicGetService { ServiceGuid = portalGuid }, token)).Item2;
                if (info?.ResponseStatus != null)
                {
                    logger.Info($"Directory has no portal {portalGuid}: {info.ResponseStatus.ErrorCode} {info.ResponseStatus.Message}");
                    info = null;
                }

                if (info != null)
                    portals[portalGuid] = info;
                else
                    portals.TryRemove(portalGuid, out _);
            }

            return Tuple.Create(CurrentDirectoryGuid, info);
        }

        /// <summary>
        /// Reads the portal's record again and points the binding at its web mail service. False
        /// when the directory no longer lists the portal, or lists it as not in service.
        /// </summary>
        public async Task<bool> UpdateBinding(IAccountBinding binding)
        {
            var info = (await GetPortalInformation(binding.PortalGuid, CancellationToken.None, true)).Item2;
            if (info == null || info.ServiceStatus != ServiceStatus.Active || info.Urls?.ContainsKey(ServiceUrlType.WebMailService) != true)
                return false;

            binding.BaseUrl = info.Urls[ServiceUrlType.WebMailService];
            binding.PublicServiceInfo = info;
            return true;
        }

        /// <summary>
        /// How the user signs in to the portal. Null when the directory answered with an error, so
        /// the question stays open; an empty Results means no single sign-on.
        /// </summary>
        public async Task<PublicGetSsoUserResponse> GetSsoUser(Guid portalGuid, string emailAddress, CancellationToken token = default, bool bypassCache = false)
        {
            var response = (await ExecuteTaskAsync(new PublicGetSsoUser { ServiceGuid = portalGuid, EmailAddress = emailAddress }, token, bypassCache)).Item2;
            if (response == null || !string.IsNullOrEmpty(response.ResponseStatus?.ErrorCode))
            {
                logger.Info($"No SSO answer for {emailAddress} on portal {portalGuid}: {response?.ResponseStatus?.ErrorCode} {response?.ResponseStatus?.Message}");
                return null;
            }

            return response;
        }

        /// <summary>
        /// Sends a directory request. An error answer comes back as the response with its
        /// ResponseStatus set; a failed connection throws SecureMessagingClientException.
        /// </summary>
        public async Task<Tuple<Guid, T>> ExecuteTaskAsync<T>(IReturn<T> requestDto, CancellationToken token = default, bool bypassCache = false,
            IEnumerable<Tuple<string, string>> headers = null)
        {
            if (string.IsNullOrEmpty(directoryUrl))
                throw new InvalidOperationException("No directory address is set.");

            var route = requestDto.GetType().GetCustomAttributes(typeof(RouteAttribute), true).Cast<RouteAttribute>().First();
            var method = Method.GET;
            Enum.TryParse(route.Verbs?.Split(',').FirstOrDefault(), out method);

            var client = new RestClient(directoryUrl);
            var request = new RestRequest(new Uri(method == Method.GET ? requestDto.ToGetUrl() : requestDto.ToUrl(method.ToString()), UriKind.Relative), method);
            request.AddHeader("x-sm-client-name", appName ?? string.Empty);
            request.AddHeader("x-sm-client-version", appVersion ?? string.Empty);
            foreach (var header in headers ?? Enumerable.Empty<Tuple<string, string>>())
                request.AddHeader(header.Item1, header.Item2);
            if (method != Method.GET)
                request.AddJsonBody(requestDto);

            var response = await client.ExecuteTaskAsync(request, token).ConfigureAwait(false);
            if (response.ResponseStatus != RestSharp.ResponseStatus.Completed)
                throw new SecureMessagingClientException(response.ResponseStatus, response.StatusCode, null, response.ErrorMessage);

            return Tuple.Create(CurrentDirectoryGuid, response.GetData<T>());
        }

        private static Guid CurrentDirectoryGuid => Guid.TryParse(DirectoryId, out var id) ? id : Guid.Empty;
    }
}
