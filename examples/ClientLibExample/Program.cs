// Example of SecMsg.ClientLib: logs in to a secure messaging service found through its directory,
// checks the service version, reads the settings, uploads a small file and downloads it again.
//   mono ClientLibExample.exe SERVICE_URL USER PASSWORD PORTAL_GUID
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Attachments;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace ClientLibExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Returns 2 for wrong usage and 0 after a full run; any other failure ends in an
            // exception.
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Usage: ClientLibExample SERVICE_URL USER PASSWORD PORTAL_GUID");
                return 2;
            }
            // Guid.Parse throws on a malformed portal before anything is contacted. GetResult
            // rethrows the original exception, not an AggregateException.
            Run(args[0], args[1], args[2], Guid.Parse(args[3])).GetAwaiter().GetResult();
            return 0;
        }

        static async Task Run(string url, string user, string password, Guid portal)
        {
            var token = CancellationToken.None;
            // The library's local cache is placed under the temp folder before any client exists.
            SecureMessagingClient.LocalCacheRootPath = Path.Combine(Path.GetTempPath(), "ClientLibExample");
            DirectoryClient.CreateInstance("ClientLibExample", "1.0");
            DirectoryClient.SetDirectoryUrl(url);

            var binding = new BasicAccountBinding(null) { PortalGuid = portal, PortalUser = user };
            var sessions = new SessionManager { AppName = "ClientLibExample", AppVersion = "1.0" };
            var session = sessions.GetSessionFromBinding(() => binding);
            var client = await session.GetClient();
            Console.WriteLine($"Directory: portal {portal} is served at {binding.BaseUrl}");

            Console.WriteLine($"Login: {await client.Login(user, password, token)}, session {client.SessionToken}");
            Console.WriteLine($"Auth token: {await client.GetAuthToken(token)}");

            var ping = await client.PingAsync();
            Console.WriteLine($"Service build {ping.Build}, version 6.0 supported: {await client.IsVersionSupported(6, 0, 0, 0)}");

            var publicSettings = await session.GetPublicSettings(token);
            var userSettings = await session.GetUserSettingsAsync(token);
            var serviceSettings = (await client.ExecuteTaskAsync(new GetServiceSettings())).Response;
            Console.WriteLine($"Settings: service \"{serviceSettings.ServiceName}\", user {userSettings.EmailAddress} since {userSettings.RegistrationDate:d}, feature flags [{string.Join(", ", publicSettings.FeatureFlags)}]");

            // A random name keeps runs apart. The text is 100 × 26 = 2600 ASCII bytes, and
            // WriteAllText adds no BOM, so the file's bytes are exactly what is uploaded and
            // compared.
            var path = Path.Combine(Path.GetTempPath(), "ClientLibExample-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, string.Concat(Enumerable.Repeat("Secure messaging example. ", 100)));
            // preCreate: true below goes with a message made by PreCreateMessage here.
            var message = (await client.ExecuteTaskAsync(new PreCreateMessage { ActionCode = "New" })).Response;
            var attachment = new SecMsgAttachment(path);
            var uploader = new ChunkedAttachmentUploader();
            uploader.UploadProgress += (s, p) => Console.WriteLine($"  chunk {p.ChunkNumber}: {p.Position} of {p.Attachment.FileSize} bytes");
            await uploader.Upload(client, message.MessageGuid, new List<SecMsgAttachment> { attachment }, token, preCreate: true);
            Console.WriteLine($"Uploaded {attachment.FileName} as attachment {attachment.AttachmentGuid} of message {message.MessageGuid}");

            var info = (await client.ExecuteTaskAsync(new GetAttachment { AttachmentGuid = attachment.AttachmentGuid })).Response;
            var downloaded = new List<byte>();
            // Chunks are numbered from 1 to ChunkCount, and they are joined in that order to
            // rebuild the file.
            for (int chunk = 1; chunk <= info.ChunkCount; chunk++)
                downloaded.AddRange(await client.ExecuteTaskAsyncRaw(new DownloadAttachmentChunk { AttachmentGuid = attachment.AttachmentGuid, ChunkNumber = chunk }));
            var same = downloaded.SequenceEqual(File.ReadAllBytes(path));
            Console.WriteLine($"Downloaded {downloaded.Count} bytes in {info.ChunkCount} chunk(s) ({info.OriginalFileExtension}), same as sent: {same}");
            // Take(26) prints exactly one copy of the repeated sentence.
            Console.WriteLine("Text starts: " + Encoding.UTF8.GetString(downloaded.Take(26).ToArray()));
            // The temp file is deleted only when the run gets this far; an exception before this
            // leaves it in place.
            File.Delete(path);
        }
    }
}
