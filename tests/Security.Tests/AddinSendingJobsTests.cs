/*
 * Drives the add-in's sending jobs against the service held by ServiceFixture. Each test logs in a
 * fresh account, builds mail items through OutlookApplication, and then checks either what the
 * add-in's helpers produce or what the service recorded in service.State. The private helpers
 * follow one order. A message is pre-created with POST to get its GUID, then saved with PUT under
 * that GUID, and only after that sent or given attachments. Classes in the "service" collection
 * share one fixture, so each test makes its own account with NewAccount instead of reusing another
 * test's state. The last test swaps the add-in module's static instance and puts it back in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using AddinExpress.MSO;
using galvadex.Client.COMAddin.OL;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Drafts;
using galvadex.Client.COMAddin.OL.Implementation.HideEmailAddresses;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using RestSharp;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Attachments;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using Xunit;
using static galvadex.Client.COMAddin.OL.Implementation.Features.DefaultSecure;

namespace Security.Tests
{
    /// <summary>
    /// The add-in's sending jobs. SecureMessageViewModel has a WPF field, so jobs enter where the
    /// add-in names no WPF type: the mail item, the requests the send builds, what the service
    /// stored.
    /// </summary>
    [Collection("service")]
    public class AddinSendingJobsTests
    {
        /// <summary>
        /// Shared fixture that supplies the session manager (Sessions), the state the service
        /// recorded (State) and fresh accounts.
        /// </summary>
        private readonly ServiceFixture service;

        public AddinSendingJobsTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Gets the account's session client and logs in with the password "secret". The assertion
        /// fails the test at once if login is refused, so callers can count on an authenticated
        /// client.
        /// </summary>
        async Task<SecureMessagingClient> LoggedIn(BasicAccountBinding account)
        {
            var client = await service.Sessions.GetSessionFromBinding(() => account).GetClient();
            Assert.True(await client.Login(account.PortalUser, "secret", CancellationToken.None));
            return client;
        }

        /// <summary>
        /// Pre-creates a message with action "New" to get its GUID, then saves recipients, a fixed
        /// subject and the given FYEO type under that GUID. The save has to come second because it
        /// names the GUID that the pre-create returned.
        /// </summary>
        static async Task<Guid> Draft(SecureMessagingClient client, string fyeo, params string[] to)
        {
            var guid = (await client.ExecuteTaskAsync(new PreCreateMessage { ActionCode = "New" }, Method.POST)).Response.MessageGuid;
            await client.ExecuteTaskAsync(new SaveMessage { MessageGuid = guid, To = to.ToList(), Subject = "s", MessageOptions = new MessageOptions { FYEOType = fyeo } }, Method.PUT);
            return guid;
        }

        /// <summary>
        /// Sends a saved message and asks for HTML notifications; returns the service's answer
        /// unchanged.
        /// </summary>
        static async Task<SendMessageResponse> Send(SecureMessagingClient client, Guid guid) =>
            (await client.ExecuteTaskAsync(new SendMessage { MessageGuid = guid, NotificationFormats = new List<string> { "HTML" } }, Method.PUT)).Response;

        /// <summary>
        /// Writes the text to a temp file and uploads it as one attachment of the message,
        /// optionally inside a folder. FileLength is text.Length, which equals the byte count only
        /// for single-byte text such as the ASCII used here.
        /// </summary>
        static async Task<SecMsgAttachment> Upload(SecureMessagingClient client, Guid guid, string text, Guid? folder = null)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            var upload = new SecMsgAttachment(file) { MessageGuid = guid, FileLength = text.Length, FolderGuid = folder };
            await new ChunkedAttachmentUploader().Upload(client, guid, new List<SecMsgAttachment> { upload }, CancellationToken.None, true, true, folder);
            return upload;
        }

        /// <summary>
        /// Puts a resolved recipient and a plain-text body containing an ampersand on a mail item,
        /// extracts both into NewMessageDetailsViewModel, saves and sends. The checks confirm that
        /// the extracted body keeps the raw ampersand and that the service stored the recipient and
        /// the PlainText format.
        /// </summary>
        [Fact]
        public async Task SendStoresTheMailsRecipientsAndBody()
        {
            var sender = service.NewAccount();
            var bob = service.NewAccount().PortalUser;
            var client = await LoggedIn(sender);
            var mail = (_MailItem)new OutlookApplication().CreateItem(OlItemType.olMailItem);
            mail.Recipients.Add(bob);
            mail.Recipients.ResolveAll();
            mail.BodyFormat = OlBodyFormat.olFormatPlain;
            mail.Body = "Terms & conditions";
            var details = new NewMessageDetailsViewModel();
            Assert.True(mail.ExtractBodyInto(details, out _));
            Assert.True(mail.ExtractRecipientsInto(details));

            var guid = (await client.ExecuteTaskAsync(new PreCreateMessage { ActionCode = "New" }, Method.POST)).Response.MessageGuid;
            // The body is HTML-encoded before saving, so "Terms & conditions" reaches the service
            // as "Terms &amp; conditions". BodyFormat is the enum name of details.Format, which
            // the last assertion expects to be PlainText.
            await client.ExecuteTaskAsync(new SaveMessage
            {
                MessageGuid = guid, To = details.To, Cc = details.Cc, Bcc = details.Bcc, Body = WebUtility.HtmlEncode(details.Body),
                BodyFormat = details.Format.ToString(), MessageOptions = new MessageOptions { AllowReply = true, FYEOType = "Disabled" }
            }, Method.PUT);
            await Send(client, guid);

            // TrimEnd drops any trailing whitespace the extraction leaves before the body is
            // compared.
            Assert.Equal("Terms & conditions", details.Body.TrimEnd());
            var stored = service.State.Messages[guid];
            // Both values sit in one array so a mismatch reports them together; Single also fails
            // if more than one To recipient was stored.
            Assert.Equal(new[] { bob, "PlainText" }, new[] { stored.Saved.To.Single(), stored.Saved.BodyFormat });
        }

        /// <summary>
        /// Writes a draft key built from message GUID, portal GUID and user onto a mail item and
        /// stores draft info under it in the session. A second key, built separately from the same
        /// parts, must find that entry, so the lookup goes by the key's values and not by the
        /// instance.
        /// </summary>
        [Fact]
        public async Task DraftIsSavedUnderItsKeyAndRestoredFromTheSession()
        {
            var account = service.NewAccount();
            var guid = await Draft(await LoggedIn(account), "Disabled", account.PortalUser);

            var mail = (_MailItem)new OutlookApplication().CreateItem(OlItemType.olMailItem);
            var key = new DraftKey(guid, service.State.PortalGuid.ToString(), account.PortalUser);
            Assert.True(key.ToMailItem(mail));
            // The stored user property joins "mse" with the message GUID, then the portal GUID and
            // the user, with '|' between the three parts.
            Assert.Equal($"mse{guid}|{service.State.PortalGuid}|{account.PortalUser}", mail.UserProperties["secMsgDraftKey"].Value);

            var session = service.Sessions.GetSessionFromBinding(() => account);
            // Only AllowForward is read back after the round trip, so that flag has to survive
            // storing.
            session.Store(key, new SecureMessageDraftInfo(Guid.Empty) { MessageGuid = guid, AllowForward = true });
            Assert.True(session.TryGet(new DraftKey(guid, service.State.PortalGuid.ToString(), account.PortalUser), out SecureMessageDraftInfo restored));
            Assert.True(restored.AllowForward);
        }

        /// <summary>
        /// Creates a root folder attachment named Docs for a draft and uploads a file into it. The
        /// service must link the file to the folder and list the folder before the file on the
        /// message.
        /// </summary>
        [Fact]
        public async Task SharedFolderIsCreatedWithItsFiles()
        {
            var account = service.NewAccount();
            var client = await LoggedIn(account);
            var guid = await Draft(client, "Disabled", account.PortalUser);
            // CreateRootFolder returns the folder's GUID, which Upload passes on as FolderGuid.
            var folder = await new AttachmentHandler(true, 0).CreateRootFolder(client, null, guid, new FolderAttachmentViewModel { DisplayName = "Docs", Size = 3 });
            var inFolder = await Upload(client, guid, "abc", folder);
            Assert.Equal(folder, service.State.Attachments[inFolder.AttachmentGuid].FolderGuid);
            // The order asserted is the order of creation: the folder first, then the file inside
            // it.
            Assert.Equal(new[] { folder, inFolder.AttachmentGuid }, service.State.Messages[guid].Attachments);
        }

        /// <summary>
        /// Adds placeholder attachments for one file and one folder to a saved mail item, through a
        /// Redemption session opened on the same message. Each placeholder is a .txt file named
        /// after its item, and it starts with the resource text that matches the item's kind.
        /// </summary>
        [Fact]
        public void SentCopyGetsOnePlaceholderPerAttachmentNamingItsKind()
        {
            var outlook = new OutlookApplication();
            var mail = (_MailItem)outlook.CreateItem(OlItemType.olMailItem);
            // The item is saved first because GetMessageFromID looks it up by EntryID.
            mail.Save();
            var rdo = RedemptionLoader.NewRdoSession();
            // Sharing MAPIOBJECT puts the Redemption session on the same store as Outlook's, so
            // attachments added through it appear in mail.Attachments.
            rdo.MAPIOBJECT = outlook.Session.MAPIOBJECT;
            EmailAddressConcealer.AddPlaceholderAttachments(new[] { new MailAttachment { DisplayName = "a.pdf" }, new FolderAttachmentViewModel { DisplayName = "Docs" } },
                Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), rdo.GetMessageFromID(mail.EntryID).Attachments);

            var placeholders = mail.Attachments.Cast<OutlookAttachment>().ToList();
            // Worked example: "a.pdf" becomes "a.pdf.txt" and the folder "Docs" becomes
            // "Docs.txt". The file gets PlaceholderText and the folder gets
            // PlaceholderTextFolders; each is compared with the first line of its stored file.
            Assert.Equal(new[] { "a.pdf.txt", "Docs.txt" }, placeholders.Select(a => a.FileName));
            Assert.Equal(new[] { SecMsgAddinResourceKey.Sending.PlaceholderText, SecMsgAddinResourceKey.Sending.PlaceholderTextFolders }.Select(SecMsgResources.Instance.GetString),
                placeholders.Select(a => File.ReadLines(a.StoredPath).First()));
        }

        /// <summary>
        /// Sets a policy with DefaultSecure "Default", attachment listing on, embedded images
        /// excluded and one secure domain. The expected results are NotApplicable for an image
        /// alone, UseSecure once a PDF is added, and NotApplicable for a recipient outside the
        /// domain list. Once DefaultSecure is "Disabled", the attachment check gives NotApplicable
        /// even with the PDF attached.
        /// </summary>
        [Fact]
        public void DefaultSecureConvertsForPolicyAttachmentsButNotForImagesOtherDomainsOrWhenDisabled()
        {
            var binding = new SecureAccountBinding { PortalUser = "me@example.com", ServiceSettings = new GetServiceSettingsResponse() };
            // policy is the same object the binding's settings hold, so changing
            // policy.DefaultSecure later changes what both checks read.
            var policy = binding.ServiceSettings.DefaultSecureSettings = new DefaultSecureSettings { DefaultSecure = "Default", DefaultSecureListAttach = new BoolFeature { Enabled = true }, DefaultSecureAttachExcludeEmbedImg = new BoolFeature { Enabled = true }, DefaultSecureDomainList = new List<string> { "secure.example" } };
            var mail = (_MailItem)new OutlookApplication().CreateItem(OlItemType.olMailItem);
            var image = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllText(image, "png");
            mail.Attachments.Add(image);
            // With only the .png attached the result is NotApplicable, since
            // DefaultSecureAttachExcludeEmbedImg is enabled.
            Assert.Equal(EDefaultSecureUserSelection.NotApplicable, CheckDefaultSecureAttachments(binding, mail.Attachments));

            // The PDF reuses the image's random name with a .pdf extension, so it cannot clash
            // with files from other runs.
            File.WriteAllText(Path.ChangeExtension(image, ".pdf"), "pdf");
            mail.Attachments.Add(Path.ChangeExtension(image, ".pdf"));
            Assert.Equal(EDefaultSecureUserSelection.UseSecure, CheckDefaultSecureAttachments(binding, mail.Attachments));
            // Only one address is passed; the other two address arguments are empty.
            Assert.Equal(EDefaultSecureUserSelection.NotApplicable, CheckDefaultSecureDomains(binding, "bob@other.example", "", ""));
            policy.DefaultSecure = "Disabled";
            Assert.Equal(EDefaultSecureUserSelection.NotApplicable, CheckDefaultSecureAttachments(binding, mail.Attachments));
        }

        /// <summary>
        /// Maps four button ids to compose actions: 354 to 356 give the three secure actions and 4
        /// gives None. It then runs ForwardSecure on a mail item and expects the active inspector
        /// to hold a forward whose subject gains "FW: ".
        /// </summary>
        [Fact]
        public void SecureReplyButtonsMapToComposeActionsAndOpenTheForward()
        {
            Assert.Equal(new[] { ComposeAction.ReplySecure, ComposeAction.ReplyAllSecure, ComposeAction.ForwardSecure, ComposeAction.None },
                new[] { 354, 355, 356, 4 }.Select(ComposeActionRegistry.ButtonIdToComposeAction).ToArray());
            var outlook = new OutlookApplication();
            var mail = (_MailItem)outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = "Question";
            // Null goes in the argument before the mail item; the forward is not returned, so it
            // is read back from the active inspector.
            Composing.DoAction(ComposeAction.ForwardSecure, null, mail);
            Assert.Equal("FW: Question", ((_MailItem)outlook.ActiveInspector().CurrentItem).Subject);
        }

        /// <summary>
        /// Registers two Outlook accounts and one secure binding, then installs a bare AddinModule
        /// as the current add-in instance, with OutlookApplication as its host. Running
        /// NewSecureCommand for the chosen binding must open a mail that is sent from that
        /// binding's address.
        /// </summary>
        [Fact]
        public void NewSecureMessageFromTheNewMenuIsSentFromTheChosenAccount()
        {
            var outlook = new OutlookApplication();
            var chosen = new SecureAccountBinding { PortalGuid = service.State.PortalGuid, PortalUser = service.NewAccount().PortalUser };
            outlook.AddAccount("default@example.com");
            outlook.AddAccount(chosen.PortalUser);
            SecureAccountBinding.Add(chosen);
            // currentInstance is a private static field of ADXAddinModule. Its old value is kept
            // so that finally can restore it and later tests see the module they had.
            var current = typeof(ADXAddinModule).GetField("currentInstance", BindingFlags.NonPublic | BindingFlags.Static);
            var before = current.GetValue(null);
            // GetUninitializedObject builds the module without running its constructor, so
            // HostApplication is the only thing set on it.
            var module = FormatterServices.GetUninitializedObject(typeof(AddinModule));
            typeof(ADXAddinModule).GetProperty("HostApplication").SetValue(module, outlook);
            current.SetValue(null, module);
            try
            {
                // NewSecureCommand is created by reflection from the assembly that holds
                // Composing, with the binding as its constructor argument, and then cast to
                // BasicCommand.
                var command = (BasicCommand)Activator.CreateInstance(typeof(Composing).Assembly.GetType("galvadex.Client.COMAddin.OL.Implementation.New.NewSecureCommand"), chosen);
                command.OnExecute(null);
                // The ?. turns a missing SendUsingAccount into null, so the assertion fails
                // instead of throwing.
                Assert.Equal(chosen.PortalUser, ((_MailItem)outlook.ActiveInspector().CurrentItem).SendUsingAccount?.SmtpAddress);
            }
            finally { current.SetValue(null, before); }
        }
    }
}
