/*
 * Tests the client library's rules against a LoopbackService, which answers through a
 * caller-supplied function and records each request it receives. The tests cover version
 * comparison, choosing the HTTP verb from the request type's route, sending the session token,
 * turning response statuses into SecureMessagingServicesException, the on-disk cache and which
 * errors it replays, renewing an expired session, and reading response bodies. Each test builds
 * its own client with NewClient. Tests that touch disk take a fresh folder from TempFolder, so no
 * cache entries leak between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RestResponse = RestSharp.RestResponse;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;
using Xunit;

namespace Security.Tests
{
    public class ClientLibRulesTests
    {
        /// <summary>
        /// The string given to BasicAccountBinding is what the client sends as its session token,
        /// which the test at 45 checks as "s1". Leaving cache null builds a client with no cache.
        /// </summary>
        static SecureMessagingClient NewClient(LoopbackService service, ClientCache cache = null)
        {
            var binding = new BasicAccountBinding("s1") { BaseUrl = service.Url, PortalUser = "user@example.com" };
            return new SecureMessagingClient(new Uri(service.Url), binding, "Tests", "1.0", cache);
        }

        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no dashes, so each call names a new folder.
        /// Nothing is created here.
        /// </summary>
        static string TempFolder() => Path.Combine(Path.GetTempPath(), "secmsg-tests-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void CompareVersion_ComparesMajorMinorBuildRevisionAndReadsMissingPartsAsZero()
        {
            // Parts are compared in order. Here 6 and 0 tie, then build 2 beats 1, so the result
            // is 1 and the revision (0 against 5) is never reached.
            Assert.Equal(1, SecureMessagingClient.CompareVersion("6.0.2.0", new Version(6, 0, 1, 5)));
            // "6.1" has no build or revision, which are read as 0. The minor part 1 beats 0, so
            // the result is 1.
            Assert.Equal(1, SecureMessagingClient.CompareVersion("6.1", new Version(6, 0, 0, 0)));
            Assert.Equal(0, SecureMessagingClient.CompareVersion("6.0", new Version(6, 0, 0, 0)));
        }

        [Fact]
        public async Task RequestBuilding_TakesTheVerbFromTheRouteAndSendsTheSessionToken()
        {
            using (var service = new LoopbackService(c => LoopbackService.Json("{}")))
            {
                var client = NewClient(service);
                await client.ExecuteTaskAsync(new FinishMicroserviceUpload { AttachmentGuid = Guid.NewGuid() });
                await client.ExecuteTaskAsync(new DownloadAllZipProgress { DownloadAllGuid = Guid.NewGuid() });

                // Calls keeps requests in arrival order, so this ties the upload-finish request to
                // POST and the progress query to GET.
                Assert.Equal(new[] { "POST", "GET" }, service.Calls.Select(c => c.Method));
                Assert.Equal("s1", service.Calls[0].SessionToken);
            }
        }

        [Fact]
        public void ThrowIfErrors_ThrowsForAnErrorCodeOrFieldErrorsOnly()
        {
            // A null status and a status with no code or field errors both pass without throwing.
            SecureMessagingRestClient.ThrowIfErrors(null);
            SecureMessagingRestClient.ThrowIfErrors(new ResponseStatus());
            var coded = Assert.Throws<SecureMessagingServicesException>(() => SecureMessagingRestClient.ThrowIfErrors(new ResponseStatus("59", "'a.exe' is restricted")));
            // A top-level code produces "Error code X returned from service. Message." in the
            // exception message.
            Assert.Equal("Error code 59 returned from service. 'a.exe' is restricted.", coded.Message);
            var fields = Assert.Throws<SecureMessagingServicesException>(() => SecureMessagingRestClient.ThrowIfErrors(new ResponseStatus
            {
                Errors = new List<ResponseError> { new ResponseError { ErrorCode = "30", FieldName = "To", Message = "a@example.com" } }
            }));
            // Field errors are reported by code, field name and message instead.
            Assert.Equal("Error code 30. Field: To, message: a@example.com.", fields.Message);

            // GetErrorCode gives -1 for a null status and 0 for a code that is not a number, as
            // with ERR_INVALID_GUID. Otherwise it gives the parsed number.
            Assert.Equal(-1, SecureMessagingRestClient.GetErrorCode(null));
            Assert.Equal(0, SecureMessagingRestClient.GetErrorCode(new ResponseStatus("ERR_INVALID_GUID")));
            Assert.Equal(811, SecureMessagingRestClient.GetErrorCode(new ResponseStatus("811")));
        }

        [Fact]
        public void ClientCache_KeepsMarkedRequestsOnDiskByTypeAndValues()
        {
            var folder = TempFolder();
            // Each insert goes through a separate ClientCache on the same folder, so the reads
            // after reopening at 75 must come from disk.
            new ClientCache(folder).Insert(new GetUserSettings(), new GetUserSettingsResponse { EmailAddress = "user@example.com" });
            new ClientCache(folder).Insert(new Login { Username = "u", Password = "p" }, new LoginResponse { SessionToken = "s" });
            new ClientCache(folder).Insert("key", "value");

            var reopened = new ClientCache(folder);
            Assert.True(reopened.TryGet(new GetUserSettings(), out var settings));
            Assert.Equal("user@example.com", settings.EmailAddress);
            // The Login response was inserted but is not found, so not every request type is kept.
            Assert.False(reopened.TryGet(new Login { Username = "u", Password = "p" }, out _));
            Assert.True(reopened.TryGet("key", out var text));
            Assert.Equal("value", text);

            reopened.Remove(new GetUserSettings());
            Assert.False(reopened.Contains(new GetUserSettings()));

            // A cache with a null folder accepts inserts and keeps nothing.
            var none = new ClientCache((string)null);
            none.Insert("key", "value");
            Assert.False(none.TryGet("key", out _));
        }

        [Fact]
        public async Task CachedError_IsRethrownFromTheCacheOnlyWhenItsCodeIsCacheable()
        {
            using (var service = new LoopbackService(c => LoopbackService.Error("915")))
            {
                var client = NewClient(service, cache: new ClientCache(TempFolder()));
                // Code 915 is marked cacheable. The first call reaches the service and stores the
                // error. The second throws the same code from the cache, so only one call is
                // recorded.
                client.CacheableErrors.Add("915");

                var first = await Assert.ThrowsAsync<SecureMessagingServicesException>(() => client.ExecuteTaskAsync(new GetUserSettings()));
                var second = await Assert.ThrowsAsync<SecureMessagingServicesException>(() => client.ExecuteTaskAsync(new GetUserSettings()));
                Assert.Equal("915", first.Response.ErrorCode);
                Assert.Equal("915", second.Response.ErrorCode);
                Assert.Single(service.Calls);

                // A cached error that is not cacheable is passed over, and the service asked again.
                client.StoreInCache(new GetUserSettings(), new GetUserSettingsResponse { ResponseStatus = new ResponseStatus("12") });
                // Code 12 is stored by hand but is not in the cacheable list, so the cached entry
                // is skipped and a second service call follows.
                client.CacheableErrors.Clear();
                await Assert.ThrowsAsync<SecureMessagingServicesException>(() => client.ExecuteTaskAsync(new GetUserSettings()));
                Assert.Equal(2, service.Calls.Count);
            }
        }

        [Fact]
        public void SynchronousCall_ThrowsAnApiErrorWithoutSendingTheRequestAgain()
        {
            using (var service = new LoopbackService(c => LoopbackService.Error("12")))
            {
                var client = NewClient(service);
                // Only one recorded call shows the synchronous path throws on the API error and
                // does not resend the request.
                var error = Assert.Throws<SecureMessagingServicesException>(() => client.ExecuteTask(new Logout(), RestSharp.Method.POST, bypassCache: true));
                Assert.Equal("12", error.Response.ErrorCode);
                Assert.Single(service.Calls);
            }
        }

        [Fact]
        public async Task ExpiredSession_IsRenewedWithTheAuthTokenAndTheRequestSentAgainWithIt()
        {
            // Only "/authenticate" and requests carrying "s2" succeed. The first call, sent with
            // "s1", gets 811. Call 1 is then the authentication request carrying AuthToken "a1",
            // and call 2 resends the original request with the new token.
            using (var service = new LoopbackService(c =>
                c.PathAndQuery == "/authenticate" ? LoopbackService.Json("{\"SessionToken\":\"s2\"}")
                : c.SessionToken == "s2" ? LoopbackService.Json("{\"Results\":[{\"EmailAddress\":\"alias@example.com\"}]}")
                : LoopbackService.Error("811")))
            {
                var client = NewClient(service);
                client.Account.AuthToken = "a1";

                var aliases = await client.ExecuteTaskAsync(new GetUserAliases());

                Assert.Equal("alias@example.com", aliases.Response.Results.Single().EmailAddress);
                Assert.Equal("s2", client.SessionToken);
                Assert.Contains("\"AuthenticationToken\":\"a1\"", service.Calls[1].Body);
                Assert.Equal("s2", service.Calls[2].SessionToken);
            }
        }

        [Fact]
        public void GetData_ReadsNamesIgnoringCaseAndGivesDefaultForARawBody()
        {
            // The lowercase "sessiontoken" still fills SessionToken, so property names are matched
            // ignoring case.
            Assert.Equal("x", new RestResponse { Content = "{\"sessiontoken\":\"x\"}" }.GetData<LoginResponse>().SessionToken);
            // A body that is not JSON, or an empty response, gives null rather than throwing.
            Assert.Null(new RestResponse { Content = "%PDF-1.4 raw bytes" }.GetData<LoginResponse>());
            Assert.Null(new RestResponse().GetData<LoginResponse>());
        }
    }
}
