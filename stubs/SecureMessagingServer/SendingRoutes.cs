// Part of the stand-in for the secure messaging service: message sending: saving, linking attachments, sending, extensions, invites, challenge-response codes and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;

namespace SecureMessagingServer
{
    /// <summary>A message notification the service mailed itself.</summary>
    public class NotificationMail
    {
        public string EmailAddress;
        public Guid MessageGuid;
        public string Text;
    }

    public partial class ServiceState
    {
        /// <summary>Portal setting: the service mails the notifications itself, and still answers the body asked for.</summary>
        public bool SendsNotifications { get; set; }

        /// <summary>The notifications the service mailed, oldest first.</summary>
        public List<NotificationMail> NotificationMails { get; } = new List<NotificationMail>();
    }

    public static class SendingRoutes
    {
        public static void Register(ServiceHost host)
        {
            var state = host.State;

            host.Handle<SaveMessage>(r =>
            {
                var request = (SaveMessage)r.Dto;
                lock (state)
                {
                    var message = Draft(state, r.Session, request.MessageGuid);
                    // The client HTML-encodes the body for the wire; it is kept as written.
                    request.Body = WebUtility.HtmlDecode(request.Body);
                    request.To = request.To ?? new List<string>();
                    request.Cc = request.Cc ?? new List<string>();
                    request.Bcc = request.Bcc ?? new List<string>();
                    message.Saved = request;
                    return new SaveMessageResponse();
                }
            });

            host.Handle<LinkAttachment>(r =>
            {
                var request = (LinkAttachment)r.Dto;
                lock (state)
                {
                    var message = Draft(state, r.Session, request.MessageGuid);
                    // Any attachment the user may read, e.g. a forwarded message's, may be linked.
                    state.VisibleAttachment(r.Session, request.AttachmentGuid);
                    if (!message.Attachments.Contains(request.AttachmentGuid))
                        message.Attachments.Add(request.AttachmentGuid);
                    return new LinkAttachmentResponse();
                }
            });

            host.Handle<CreateRootFolder>(r =>
            {
                var request = (CreateRootFolder)r.Dto;
                lock (state)
                {
                    var message = Draft(state, r.Session, request.MessageGuid);
                    // A root folder is the attachment whose folder is itself; it holds the files
                    // pre-created with this FolderGuid and is ready when they are.
                    var folder = new StoredAttachment { MessageGuid = message.Guid, Owner = r.Session.User, FileName = request.Name, TotalBytes = request.Size, ChunkSize = state.ChunkSize };
                    folder.FolderGuid = folder.Guid;
                    state.Attachments[folder.Guid] = folder;
                    message.Attachments.Add(folder.Guid);
                    return new CreateRootFolderResponse { FolderGuid = folder.Guid };
                }
            });

            host.Handle<SetESignatureDeadline>(r =>
            {
                var request = (SetESignatureDeadline)r.Dto;
                lock (state)
                {
                    var attachment = state.OwnAttachment(r.Session, request.AttachmentGuid);
                    state.Messages[attachment.MessageGuid].ESignatureDeadlines[attachment.Guid] = request.ESignatureDeadline;
                    return new SetESignatureDeadlineResponse();
                }
            });

            host.Handle<GetDraftESignatures>(r =>
            {
                lock (state)
                {
                    var attachment = state.VisibleAttachment(r.Session, ((GetDraftESignatures)r.Dto).AttachmentGuid);
                    state.Messages[attachment.MessageGuid].DraftSignatures.TryGetValue(attachment.Guid, out var drafts);
                    return new GetDraftESignaturesResponse { Signatures = drafts ?? new List<SignatureDraft>() };
                }
            });

            host.Handle<SetMessageExtensions>(r =>
            {
                var request = (SetMessageExtensions)r.Dto;
                lock (state)
                {
                    var message = state.OwnMessage(r.Session, request.MessageGuid);
                    foreach (var extension in request.Extensions ?? new List<Extension>())
                    {
                        message.Extensions.RemoveAll(e => e.Name == extension.Name);
                        message.Extensions.Add(extension);
                    }
                    return new SetMessageExtensionsResponse();
                }
            });

            host.Handle<SendMessage>(r =>
            {
                var request = (SendMessage)r.Dto;
                lock (state)
                {
                    var message = Draft(state, r.Session, request.MessageGuid);
                    var saved = message.Saved ?? throw new ServiceError(ErrorCodes.InvalidRequest, "The message was never saved.");
                    var recipients = saved.To.Concat(saved.Cc).Concat(saved.Bcc).Select(a => a.Trim().ToLowerInvariant()).Distinct().ToList();
                    if (!recipients.Any())
                        throw new ServiceError(ErrorCodes.InvalidRequest, "The message has no recipients.");

                    if (!string.IsNullOrEmpty(request.Password))
                        message.FyeoPassword = request.Password;
                    if (saved.MessageOptions?.FYEOType == "UniquePassword" && string.IsNullOrEmpty(message.FyeoPassword))
                        throw new ServiceError(ErrorCodes.NoFyeoPassword, "An eyes-only message needs its password.");

                    var newRecipients = recipients.Where(a => state.FindUser(a) == null).ToList();
                    if (newRecipients.Any() && !request.InviteNewUsers)
                    {
                        // The addresses travel in Errors, one per entry, as well as in the text.
                        return new SendMessageResponse
                        {
                            ResponseStatus = new ResponseStatus(ErrorCodes.NotRegistered.ToString(), "These recipients are not registered:\n" + string.Concat(newRecipients.Select(a => " - " + a + "\n")))
                            {
                                Errors = newRecipients.Select(a => new ResponseError { ErrorCode = ErrorCodes.NotRegistered.ToString(), FieldName = "Recipients", Message = a }).ToList()
                            }
                        };
                    }

                    // With challenge-response on, a new recipient is invited only with the code the
                    // sender gives them, one new recipient per message.
                    var cra = state.ServiceSettings.CRA?.CRACaption;
                    if (newRecipients.Any() && !string.IsNullOrEmpty(cra))
                    {
                        if (newRecipients.Count > 1)
                            throw new ServiceError(ErrorCodes.OneNewRecipientAtATime, "Only one new recipient can be invited at a time.");
                        if (string.IsNullOrWhiteSpace(request.CraCode))
                            throw new ServiceError(ErrorCodes.ChallengeCodeNeeded, "A challenge-response code is needed for the new recipient:\r\n - " + newRecipients[0] + " \r\n" + cra);
                        message.ChallengeCodes[newRecipients[0]] = request.CraCode.Trim();
                    }
                    foreach (var address in newRecipients)
                        state.AddUser(address, null, pending: true);

                    message.Status = "Sent";
                    message.SentOn = DateTime.UtcNow;
                    message.SentFromClient = r.Header("x-sm-client-name");

                    var response = new SendMessageResponse { NotificationSent = request.SendNotification || state.SendsNotifications };
                    var link = state.BaseUrl + "messages/" + message.Guid.ToString("D");
                    var sender = r.Session.User.Email;
                    if (response.NotificationSent)
                        state.NotificationMails.AddRange(recipients.Select(a => new NotificationMail { EmailAddress = a, MessageGuid = message.Guid, Text = $"{sender} has sent you a secure message: {saved.Subject}\r\n{link}" }));
                    var formats = request.NotificationFormats ?? new List<string> { "TEXT" };
                    if (formats.Any(f => string.Equals(f, "HTML", StringComparison.OrdinalIgnoreCase)))
                        response.NotificationBodyHtml = $"<html><body><p>{WebUtility.HtmlEncode(sender)} has sent you a secure message: {WebUtility.HtmlEncode(saved.Subject)}</p><p><a href=\"{link}\">{link}</a></p></body></html>";
                    if (formats.Any(f => string.Equals(f, "TEXT", StringComparison.OrdinalIgnoreCase)))
                        response.NotificationBodyText = $"{sender} has sent you a secure message: {saved.Subject}\r\n{link}";
                    return response;
                }
            });

            host.Handle<SearchAttachments>(r =>
            {
                var request = (SearchAttachments)r.Dto;
                lock (state)
                {
                    var hash = HashFunction(request.Filter?.HashAlgorithm);
                    var value = request.Filter?.HashValue?.ToLowerInvariant();
                    var found = state.Messages.Values
                        .Where(m => m.SentOn.HasValue && (m.Owner == r.Session.User || m.Saved.To.Concat(m.Saved.Cc).Concat(m.Saved.Bcc).Any(r.Session.User.Owns)))
                        .OrderByDescending(m => m.SentOn)
                        .SelectMany(m => m.Attachments)
                        .Select(g => state.Attachments.TryGetValue(g, out var a) ? a : null)
                        .Where(a => a?.Data != null && hash != null && value != null
                                    && string.Concat(hash.ComputeHash(a.Data).Select(b => b.ToString("x2"))) == value)
                        .Select(a => new Attachment { Guid = a.Guid })
                        .ToList();
                    var size = request.PageSize ?? 25;
                    return new SearchAttachmentsResponse { Results = found.Skip(((request.Page ?? 1) - 1) * size).Take(size).ToList() };
                }
            });
        }

        /// <summary>A message of the session's user that is still a draft.</summary>
        static StoredMessage Draft(ServiceState state, Session session, Guid messageGuid)
        {
            var message = state.OwnMessage(session, messageGuid);
            if (message.SentOn.HasValue)
                throw new ServiceError(ErrorCodes.InvalidRequest, "Message " + messageGuid + " was already sent.");
            return message;
        }

        /// <summary>The hashes the service keeps of stored files; SHA-3 is not among them.</summary>
        static HashAlgorithm HashFunction(string name)
        {
            switch (name)
            {
                case "SHA2_256": return SHA256.Create();
                case "SHA2_512": return SHA512.Create();
                default: return null;
            }
        }
    }
}
