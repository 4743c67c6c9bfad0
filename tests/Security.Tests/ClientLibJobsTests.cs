/*
 * Exercises the client library's sessions and requests against the service held by ServiceFixture.
 * It covers login and token renewal, the service version check, settings refresh, cached answers
 * and error codes, chunked upload with resume, the directory lookup of a portal's address, and the
 * single renewal of an expired session. Tests that change shared service.State values take its
 * lock and restore the old value in finally, because every class in the "service" collection sees
 * the same state. Eventually polls for effects that arrive only after a call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Attachments;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The client library's jobs, driven as the add-in drives it (SessionManager, Session,
    /// SecureMessagingClient) against the service stand-in.
    /// </summary>
    [Collection("service")]
    public class ClientLibJobsTests
    {
        private readonly ServiceFixture service;

        public ClientLibJobsTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Gets the account's session client and logs in with the password "secret", failing the
        /// test at once if login is refused.
        /// </summary>
        async Task<SecureMessagingClient> LoggedIn(BasicAccountBinding account)
        {
            var client = await service.Sessions.GetSessionFromBinding(() => account).GetClient();
            Assert.True(await client.Login(account.PortalUser, "secret", CancellationToken.None));
            return client;
        }

        /// <summary>
        /// Checks the condition up to 50 times, 100 ms apart, for about five seconds in total. It
        /// then asserts once more, so a late success still passes and a timeout fails as a plain
        /// assertion.
        /// </summary>
        static async Task Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition());
        }

        /// <summary>
        /// Checks four things in turn: the manager returns one Session object per account,
        /// re-authenticating replaces the session token, the new token serves a request, and a
        /// cancelled contact fetch throws without spoiling the next call.
        /// </summary>
        [Fact]
        public async Task LogsInKeepsOneSessionPerAccountAndAuthenticatesWithTheToken()
        {
            var account = service.NewAccount();
            var client = await LoggedIn(account);
            // Assert.Same requires the very same instance from both lookups, not two equal ones.
            Assert.Same(service.Sessions.GetSessionFromBinding(() => account), service.Sessions.GetSessionFromBinding(() => account));

            Assert.True(await client.GetAuthToken(CancellationToken.None));
            var firstSession = account.SessionToken;
            Assert.True(await client.ReAuthenticate(CancellationToken.None));
            Assert.NotEqual(firstSession, account.SessionToken);
            Assert.NotNull((await client.ExecuteTaskAsync(new GetUserAliases())).Response);

            // A contact fetch that was cancelled is not handed to the next caller.
            var session = service.Sessions.GetSessionFromBinding(() => account);
            // new CancellationToken(true) is cancelled from the start, so the fetch throws at
            // once; the next call with None must still return a result.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => session.GetContacts(new CancellationToken(true), false));
            Assert.NotNull(await session.GetContacts(CancellationToken.None, false));
        }

        [Fact]
        public async Task ChecksTheServiceVersion()
        {
            var client = await service.Sessions.GetSessionFromBinding(() => service.NewAccount()).GetClient();
            Assert.Equal("6.5.0.0", client.Ping().Build);
            Assert.True(await client.IsVersionSupported(6, 0, 0, 0));

            // The build is kept from the first check: no second ping reaches the service.
            var stdout = Console.Out;
            // The check relies on requests writing their path to the console; the original writer
            // is restored in finally so later tests keep their output.
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Assert.False(await client.IsVersionSupported(7, 0, 0, 0));
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.DoesNotContain("/public/ping", log.ToString());
        }

        /// <summary>
        /// Waits for the account's settings to load after login and checks that the client holds
        /// the service's current settings version. It then turns FYEO on in the service and expects
        /// a ping to bring the change to the account.
        /// </summary>
        [Fact]
        public async Task RefreshesTheSettingsWhenTheServiceChangesThem()
        {
            var account = service.NewAccount();
            var client = await LoggedIn(account);
            await Eventually(() => account.UserSettings?.EmailAddress == account.PortalUser);
            Assert.Equal("Secure Messaging", account.ServiceSettings.ServiceName);
            // service.State is shared with other tests, so every read and write of it takes its
            // lock.
            lock (service.State)
                Assert.Equal(service.State.ServiceSettingsVersion, client.Status.SettingsVersion);

            lock (service.State)
                service.State.SetServiceSetting("FYEO", "true");
            try
            {
                // The change may land on the account only after the ping returns, so Eventually
                // polls for it.
                await client.PingAsync();
                await Eventually(() => account.ServiceSettings.FYEO?.Enabled == true);
            }
            finally
            {
                // FYEO is written back to false even when the wait fails, so later tests do not
                // see it on.
                lock (service.State)
                    service.State.SetServiceSetting("FYEO", "false");
            }
        }

        /// <summary>
        /// The first GetUserSettings bypasses the cache and must come from the service; the second
        /// must report FromCache. RegisterUser is answered with an error status, which the client
        /// raises as SecureMessagingServicesException carrying code "70".
        /// </summary>
        [Fact]
        public async Task KeepsMarkedAnswersAndThrowsServiceErrors()
        {
            var client = await LoggedIn(service.NewAccount());
            Assert.False((await client.ExecuteTaskAsync(new GetUserSettings(), bypassCache: true)).FromCache);
            Assert.True((await client.ExecuteTaskAsync(new GetUserSettings())).FromCache);

            var error = await Assert.ThrowsAsync<SecureMessagingServicesException>(() => client.ExecuteTaskAsync(new RegisterUser()));
            Assert.Equal("70", error.Response.ErrorCode);
        }

        /// <summary>
        /// Lowers the service's chunk size to 1000 bytes, then restores the old value in finally.
        /// With that size, 2500 bytes split into chunks of 1000, 1000 and 500, so ChunkCount is 3.
        /// </summary>
        [Fact]
        public async Task UploadsInChunksResumesFromStartChunkAndDownloadsTheSameBytes()
        {
            long chunkSize;
            lock (service.State)
            {
                chunkSize = service.State.ChunkSize;
                service.State.ChunkSize = 1000;
            }
            try
            {
                await UploadAndDownload();
            }
            finally
            {
                lock (service.State)
                    service.State.ChunkSize = chunkSize;
            }
        }

        /// <summary>
        /// Uploads 2500 bytes, cancelling the first run from its progress handler after chunk 1,
        /// and resumes with a second uploader from chunk 2. It then downloads every chunk and
        /// compares the result with the original bytes.
        /// </summary>
        async Task UploadAndDownload()
        {
            var client = await LoggedIn(service.NewAccount());
            var path = Path.GetTempFileName();
            // The values run 0 to 255 and repeat, so a chunk stored at the wrong offset would
            // change the compared bytes.
            var bytes = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, bytes);
            var message = (await client.ExecuteTaskAsync(new PreCreateMessage { ActionCode = "New" })).Response;
            var attachment = new SecMsgAttachment(path);

            // The first run stops after chunk 1; the second goes on from chunk 2.
            var stop = new CancellationTokenSource();
            var uploader = new ChunkedAttachmentUploader();
            var chunks = new List<int>();
            // The handler cancels on the first progress event, so only chunk 1 is recorded. The
            // second uploader has no handler, so chunks stays [1].
            uploader.UploadProgress += (s, p) => { chunks.Add(p.ChunkNumber); stop.Cancel(); };
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => uploader.Upload(client, message.MessageGuid, new List<SecMsgAttachment> { attachment }, stop.Token, preCreate: true));
            // The same attachment object is reused, so the resumed run adds to the first upload
            // instead of starting a new one.
            attachment.StartChunk = 2;
            await new ChunkedAttachmentUploader().Upload(client, message.MessageGuid, new List<SecMsgAttachment> { attachment }, CancellationToken.None);
            Assert.Equal(new[] { 1 }, chunks);

            var info = (await client.ExecuteTaskAsync(new GetAttachment { AttachmentGuid = attachment.AttachmentGuid })).Response;
            Assert.Equal(3, info.ChunkCount);
            var downloaded = new List<byte>();
            // Chunks are numbered from 1 through ChunkCount, and the raw answers are appended in
            // order to rebuild the file.
            for (int chunk = 1; chunk <= info.ChunkCount; chunk++)
                downloaded.AddRange(await client.ExecuteTaskAsyncRaw(new DownloadAttachmentChunk { AttachmentGuid = attachment.AttachmentGuid, ChunkNumber = chunk }));
            Assert.Equal(bytes, downloaded.ToArray());
        }

        /// <summary>
        /// A known account gets its service address from the directory, equal to the host URL. A
        /// binding with a random portal GUID gets SecureMessagingClient.Dummy and is marked
        /// blocked.
        /// </summary>
        [Fact]
        public async Task TheDirectoryGivesTheServiceAddressAndBlocksAnUnknownPortal()
        {
            var account = service.NewAccount();
            var client = await service.Sessions.GetSessionFromBinding(() => account).GetClient();
            Assert.Equal(service.Host.Url, account.BaseUrl);
            Assert.Equal(service.Host.Url, account.PublicServiceInfo.Urls[ServiceUrlType.MessageService]);
            Assert.False(account.IsBlocked);

            var unknown = new BasicAccountBinding(null) { PortalGuid = Guid.NewGuid(), PortalUser = "nobody@example.com" };
            Assert.Same(SecureMessagingClient.Dummy, await service.Sessions.GetSessionFromBinding(() => unknown).GetClient());
            Assert.True(unknown.IsBlocked);
        }

        /// <summary>
        /// A SessionLifetime of zero makes each new session expire at once. The client's single
        /// renewal therefore fails too, and the service error "811" reaches the caller instead of
        /// another retry.
        /// </summary>
        [Fact]
        public async Task ExpiredSession_IsRenewedOnceAndNotInALoop()
        {
            var account = service.NewAccount();
            var client = await LoggedIn(account);
            Assert.True(await client.GetAuthToken(CancellationToken.None));

            // A new session that is expired at once: one renewal, then the error.
            lock (service.State)
                service.State.SessionLifetime = TimeSpan.Zero;
            try
            {
                // Replacing the token with a random GUID means the next request no longer carries
                // the session from login.
                account.SessionToken = Guid.NewGuid().ToString();
                var error = await Assert.ThrowsAsync<SecureMessagingServicesException>(() => client.ExecuteTaskAsync(new GetUserAliases()));
                Assert.Equal("811", error.Response.ErrorCode);
            }
            finally
            {
                // The lifetime goes back to 30 minutes even when the assertion fails.
                lock (service.State)
                    service.State.SessionLifetime = TimeSpan.FromMinutes(30);
            }
        }
    }
}
