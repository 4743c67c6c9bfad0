/*
 * Runs the add-in's reading code against the shared service fixture: the message fetch, the
 * session's notification store and the attachment download. SentFile builds the messages directly
 * in the service's state under its lock, so no send route runs. Each test then logs in a fresh
 * reader and calls the add-in class, using reflection to set private fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Reading;
using galvadex.Client.COMAddin.OL.Implementation.SecureAttachments;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using SecureMessagingServer;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The add-in's reading jobs against the service stand-in, where their code names no WPF type:
    /// SecureMessageViewModel holds a WPF field and cannot load under Mono, so only the parts below
    /// it run here. A message to read is put in the service's state as the send routes leave it.
    /// </summary>
    [Collection("service")]
    public class AddinReadingJobsTests
    {
        private readonly ServiceFixture service;

        public AddinReadingJobsTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Logs in with the password "secret" that the accounts here are given. The assert stops
        /// the test at once if log-in is refused.
        /// </summary>
        async Task<SecureMessagingClient> LoggedIn(SecMsg.ClientLib.Utilities.BasicAccountBinding account)
        {
            var client = await service.Sessions.GetSessionFromBinding(() => account).GetClient();
            Assert.True(await client.Login(account.PortalUser, "secret", CancellationToken.None));
            return client;
        }

        /// <summary>A sent message to the reader with one file in 5-byte chunks, as SendMessage leaves it.</summary>
        StoredAttachment SentFile(string from, string to, string fileName, string contents)
        {
            lock (service.State)
            {
                var owner = service.State.FindUser(from);
                // The message belongs to the sender's user. The reader appears only in the To list
                // of its Saved copy.
                var message = new StoredMessage { Owner = owner, ConversationGuid = Guid.NewGuid(), Status = "Sent", SentOn = DateTime.UtcNow };
                message.Saved = new SaveMessage { MessageGuid = message.Guid, To = new List<string> { to }, Subject = "Report", Body = "<p>Body</p>", BodyFormat = "Html" };
                var data = Encoding.UTF8.GetBytes(contents);
                // A ChunkSize of 5 splits the 22 bytes of "contents of report.txt" into five
                // chunks: four of 5 bytes and one of 2.
                var attachment = new StoredAttachment { MessageGuid = message.Guid, Owner = owner, FileName = fileName, TotalBytes = data.Length, ChunkSize = 5, Data = data };
                // The attachment is stored under its own Guid and the message lists that Guid, so
                // the link is set on both sides.
                service.State.Attachments[attachment.Guid] = attachment;
                message.Attachments.Add(attachment.Guid);
                service.State.Messages[message.Guid] = message;
                return attachment;
            }
        }

        /// <summary>The pane's fetch of a message, with the client RetrieveMessage gives it.</summary>
        static Task<SecureMessagingClientResult<GetMessageResponse>> Read(SecureMessagingClient client, Guid messageGuid)
        {
            var retriever = new MessageRetriever();
            // The private client field is written by reflection. The fetch is then called with
            // null for its other arguments.
            typeof(MessageRetriever).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(retriever, client);
            return retriever.GetMessageFromBindingAsync(null, messageGuid, null);
        }

        [Fact]
        public async Task AConfidentialMessageAnswers38WithTheSummaryThePaneReads()
        {
            var sender = service.NewAccount();
            var reader = service.NewAccount();
            var guid = SentFile(sender.PortalUser, reader.PortalUser, "a.txt", "a").MessageGuid;
            lock (service.State)
                service.State.Messages[guid].Saved.MessageOptions = new MessageOptions { FYEOType = "AccountPassword" };

            var error = await Assert.ThrowsAsync<SecureMessagingServicesException>(async () => await Read(await LoggedIn(reader), guid));
            Assert.Equal("38", error.Response.ErrorCode);
            // The exception's Data is the GetMessageResponse itself, so the confidential options
            // still reach the caller when the fetch fails.
            Assert.Equal("AccountPassword", ((GetMessageResponse)error.Data).MessageOptions.FYEOType);
        }

        [Fact]
        public void TheFirstSecureNotificationOfAMessageIsKeptWithItsLatestParticipants()
        {
            var session = service.Sessions.GetSessionFromBinding(() => service.NewAccount());
            var messageGuid = Guid.NewGuid();
            // The first text embeds a message key between ReadingMessageInfo's start and end
            // markers; the second text has none.
            var notification = "<p>You have a secure message.</p>" + ReadingMessageInfo.MESSAGE_KEY_START + "x" + ReadingMessageInfo.MESSAGE_KEY_END;

            session.SetNotificationText(messageGuid, notification, NotificationFormat.Html);
            // A second call for the same message, with another text and format, leaves the first
            // text and format in place but takes its participants. The kept entry ends with Ann as
            // its only TO: participant.
            session.SetNotificationText(messageGuid, "<p>The secret body</p>", NotificationFormat.Text,
                new[] { new MessageParticipant { Name = "Ann", EmailAddress = "ann@example.com", ParticipantType = "TO:" } });

            var kept = session.GetNotificationByMessageGuid(messageGuid);
            Assert.Equal(notification, kept.NotificationText);
            Assert.Equal(NotificationFormat.Html, kept.NotificationFormat);
            Assert.Equal("TO:ann@example.com", kept.Participants.Single().ParticipantType + kept.Participants.Single().EmailAddress);
            // A message guid with no stored notification gets null, not an empty entry.
            Assert.Null(session.GetNotificationByMessageGuid(Guid.NewGuid()));
        }

        /// <summary>SentItemSynchronizer's download of a sent message's file into the Sent Items copy.</summary>
        [Fact]
        public async Task ASentFileIsDownloadedChunkByChunkForTheSentItemsCopy()
        {
            var sender = service.NewAccount();
            var reader = service.NewAccount();
            var client = await LoggedIn(reader);
            var attachment = SentFile(sender.PortalUser, reader.PortalUser, "report.txt", "contents of report.txt");
            // A new temp file name for each run, which DownloadAttachment writes.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            var progress = new List<AttachmentDownloadProgressEventArgs>();
            var retriever = new AttachmentRetriever();
            string seenOnCompletion = null;
            // The handler reads the file during the completion event, so the first assert shows
            // that the file is whole when IsComplete is raised.
            retriever.Progress += (s, e) =>
            {
                progress.Add(e);
                if (e.IsComplete)
                    seenOnCompletion = File.ReadAllText(e.OutputPath);
            };

            await retriever.DownloadAttachment(attachment.Guid, client, path, AttachmentDownloadType.Main, false);

            Assert.Equal("contents of report.txt", seenOnCompletion);
            Assert.Equal(path, progress.Last(e => e.IsComplete).OutputPath);
            // Events before completion carry a running byte count; its largest value must equal
            // TotalBytes, 22 here.
            Assert.Equal(attachment.TotalBytes, progress.Where(e => !e.IsComplete).Max(e => e.BytesDownloaded));
        }
    }
}
