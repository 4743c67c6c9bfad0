// Part of the stand-in for the secure messaging service: reading: messages, tracking, recall, attachment and download-all data, signatures.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using QRCoder;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;
using User = SecureMessagingServer.User;

namespace SecureMessagingServer
{
    public partial class StoredMessage
    {
        public string RecallReason;
        /// <summary>What readers did with the message (RETRIEVED ...), in order.</summary>
        public List<TrackingDetail> Tracking = new List<TrackingDetail>();
    }

    public partial class ServiceState
    {
        /// <summary>Zips made for download all, by their guid.</summary>
        public Dictionary<Guid, byte[]> Zips { get; } = new Dictionary<Guid, byte[]>();
        /// <summary>Download-all zips of a message: (message, type) to zip guid.</summary>
        public Dictionary<Tuple<Guid, string>, Guid> DownloadAlls { get; } = new Dictionary<Tuple<Guid, string>, Guid>();
        /// <summary>Download tokens of a folder: token to folder guid.</summary>
        public Dictionary<Guid, Guid> DownloadTokens { get; } = new Dictionary<Guid, Guid>();

        public static bool IsRecipient(User user, StoredMessage message) =>
            message.SentOn != null && message.Saved != null &&
            new[] { message.Saved.To, message.Saved.Cc, message.Saved.Bcc }.Where(l => l != null).SelectMany(l => l).Any(user.Owns);

        /// <summary>The owner and recipients read a message; with ShareDS on, any user of the portal reads a sent one.</summary>
        public bool CanRead(User user, StoredMessage message) =>
            message.Owner == user || IsRecipient(user, message) || (ServiceSettings.ShareDS?.Enabled == true && message.SentOn != null);

        public StoredMessage ReadableMessage(Session session, Guid messageGuid)
        {
            if (Messages.TryGetValue(messageGuid, out var message) && CanRead(session.User, message))
                return message;
            throw new ServiceError(ErrorCodes.InvalidGuid, "No message " + messageGuid + ".");
        }

        public IEnumerable<StoredAttachment> FolderFiles(StoredAttachment folder) =>
            Attachments.Values.Where(a => a.FolderGuid == folder.Guid && a != folder);
    }

    /// <summary>The file behind a download-all link; the link is opened without a session.</summary>
    [Route("/v1/downloadAll/{DownloadAllGuid}/file", "GET")]
    public class DownloadAllFile
    {
        public Guid DownloadAllGuid { get; set; }
    }

    public static class ReadingRoutes
    {
        public static void Register(ServiceHost host)
        {
            var state = host.State;

            host.Handle<GetMessage>(r =>
            {
                var request = (GetMessage)r.Dto;
                lock (state)
                {
                    var message = state.ReadableMessage(r.Session, request.MessageGuid);
                    var reader = r.Session.User;
                    var isOwner = message.Owner == reader;
                    var response = Summarize<GetMessageResponse>(state, message);
                    response.RecallReason = message.RecallReason;
                    response.Extensions = message.Extensions.ToList();
                    if (!isOwner)
                    {
                        if (message.Status == "Recalled")
                            throw new ServiceError(ErrorCodes.MessageRecalled, message.RecallReason ?? "");
                        // A locked message answers 38 with its summary, whose options tell the
                        // add-in eyes-only from confidential.
                        try
                        {
                            CheckPassword(message, reader, r.Header("x-sm-password"));
                        }
                        catch (ServiceError e) when (e.Code == ErrorCodes.FyeoPasswordNeeded)
                        {
                            response.ResponseStatus = new ResponseStatus(e.Code.ToString(), e.Message);
                            return response;
                        }
                    }
                    if (request.RetrieveBody != false && (isOwner || response.Status != "Expired"))
                        response.Body = message.Saved?.Body;
                    if (!isOwner && !message.Tracking.Any(t => t.ActorUserGuid == reader.Guid && t.TrackingType == "RETRIEVED"))
                        message.Tracking.Add(new TrackingDetail { MessageGuid = message.Guid, ActorUserGuid = reader.Guid, ActorUserEmail = reader.Email, TrackingType = "RETRIEVED", Date = DateTime.UtcNow, ClientName = r.Header("x-sm-client-name") });
                    response.DownloadAll = state.DownloadAlls.Where(d => d.Key.Item1 == message.Guid)
                        .Select(d => new DownloadAllSummary { Type = d.Key.Item2, DownloadAllGuid = d.Value, DownloadLink = FileLink(state, d.Value) }).ToList();
                    return response;
                }
            });

            host.Handle<SearchMessages>(r =>
            {
                var request = (SearchMessages)r.Dto;
                lock (state)
                {
                    var user = r.Session.User;
                    var found = state.Messages.Values
                        .Where(m => m.Owner == user || ServiceState.IsRecipient(user, m))
                        .Where(m => request.Filter?.MessageGuids == null || request.Filter.MessageGuids.Contains(m.Guid))
                        .Where(m => request.Filter?.Types == null || !request.Filter.Types.Contains("Sent") || (m.Owner == user && m.SentOn != null))
                        .OrderByDescending(m => m.SentOn ?? DateTime.MinValue)
                        .ToList();
                    var size = request.PageSize ?? 25;
                    var page = request.Page ?? 1;
                    return new SearchMessagesPagedResponse
                    {
                        Results = found.Skip((page - 1) * size).Take(size).Select(m => (MessageSummary)Summarize<MessageSummary>(state, m)).ToList(),
                        CurrentPage = page,
                        TotalPages = Math.Max(1, (found.Count + size - 1) / size)
                    };
                }
            });

            host.Handle<SearchMessageTracking>(r =>
            {
                var request = (SearchMessageTracking)r.Dto;
                const int size = 50;
                lock (state)
                {
                    var details = new List<TrackingDetail>();
                    foreach (var guid in request.Filter?.MessageGuids ?? new List<Guid>())
                    {
                        var message = state.ReadableMessage(r.Session, guid);
                        var isOwner = message.Owner == r.Session.User;
                        var options = message.Saved?.MessageOptions;
                        if (options != null && (isOwner ? !options.AllowTracking : !options.ShareTracking))
                            throw new ServiceError(ErrorCodes.TrackingOff, "Tracking is not available for this message.");
                        if (message.SentOn != null)
                            details.Add(new TrackingDetail { MessageGuid = message.Guid, ActorUserGuid = message.Owner.Guid, ActorUserEmail = message.Owner.Email, TrackingType = isOwner ? "MyMessageSent" : "MessageSent", Date = message.SentOn.Value, ClientName = message.SentFromClient });
                        details.AddRange(message.Tracking);
                    }
                    if (request.Filter?.Types != null)
                        details = details.Where(d => request.Filter.Types.Contains(d.TrackingType)).ToList();
                    var page = request.Page ?? 1;
                    return new SearchTrackingPagedResponse
                    {
                        Results = details.Skip((page - 1) * size).Take(size).ToList(),
                        CurrentPage = page,
                        TotalPages = Math.Max(1, (details.Count + size - 1) / size),
                        TotalItems = details.Count
                    };
                }
            });

            host.Handle<GetAttachmentsUploadProgress>(r =>
            {
                lock (state)
                {
                    return new GetAttachmentsUploadProgressResponse
                    {
                        AttachmentProgresses = (((GetAttachmentsUploadProgress)r.Dto).AttachmentGuids ?? new List<Guid>())
                            .Select(g => state.VisibleAttachment(r.Session, g))
                            .Select(a => new AttachmentProgress { AttachmentGuid = a.Guid, Status = AttachmentStatus(state, a) }).ToList()
                    };
                }
            });

            host.Handle<GetConversation>(r =>
            {
                var request = (GetConversation)r.Dto;
                lock (state)
                {
                    var user = r.Session.User;
                    var messages = state.Messages.Values
                        .Where(m => m.ConversationGuid == request.ConversationGuid && (m.Owner == user || ServiceState.IsRecipient(user, m))).ToList();
                    var response = new GetConversationResponse();
                    if (request.ReturnMessageSummaries)
                        response.MessageSummaries = messages.Select(m => (MessageSummary)Summarize<MessageSummary>(state, m)).ToList();
                    if (request.ReturnAttachmentSummaries)
                        response.AttachmentSummaries = messages.SelectMany(m => Attachments(state, m))
                            .Select(a => { a.Type = a.Type == "ESignature" ? "EsignDoc" : a.Type == "Folder" ? "AttachedFolder" : "AttachedFile"; return a; }).ToList();
                    return response;
                }
            });

            host.Handle<RecallMessage>(r =>
            {
                var request = (RecallMessage)r.Dto;
                lock (state)
                {
                    var message = state.OwnMessage(r.Session, request.MessageGuid);
                    var recalled = request.SingleRecall == false
                        ? state.Messages.Values.Where(m => m.ConversationGuid == message.ConversationGuid && m.Owner == message.Owner && m.SentOn != null).ToList()
                        : new List<StoredMessage> { message };
                    foreach (var m in recalled)
                    {
                        m.Status = "Recalled";
                        m.RecallReason = request.RecallReason;
                    }
                    return new RecallMessageResponse();
                }
            });

            host.Handle<DownloadMessageQrCode>(r =>
            {
                Guid trackingNumber;
                lock (state)
                    trackingNumber = state.ReadableMessage(r.Session, ((DownloadMessageQrCode)r.Dto).MessageGuid).Guid;
                // The code carries the tracking number as the tracking window shows it.
                using (var code = new QRCodeGenerator().CreateQrCode(trackingNumber.ToString("N"), QRCodeGenerator.ECCLevel.M))
                    return new PngByteQRCode(code).GetGraphic(8);
            });

            host.Handle<GetSignatures>(r =>
            {
                lock (state)
                {
                    var attachment = state.VisibleAttachment(r.Session, ((GetSignatures)r.Dto).AttachmentGuid);
                    var message = state.Messages[attachment.MessageGuid];
                    // One entry per signer: every recipient; signing happens in the web app. Each
                    // signature keeps the guid it was first given.
                    foreach (var e in Recipients(message).Where(e => !message.SignatureGuids.ContainsKey(Tuple.Create(attachment.Guid, e))).ToList())
                        message.SignatureGuids[Tuple.Create(attachment.Guid, e)] = Guid.NewGuid();
                    return new GetSignaturesResponse
                    {
                        Signatures = Recipients(message).Select(e => new Signature { Guid = message.SignatureGuids[Tuple.Create(attachment.Guid, e)], User = ToUser(state, e) }).ToList()
                    };
                }
            });

            host.Handle<CreateAttachmentDownloadToken>(r =>
            {
                var request = (CreateAttachmentDownloadToken)r.Dto;
                lock (state)
                {
                    var attachment = state.VisibleAttachment(r.Session, request.AttachmentGuid);
                    var message = state.Messages[attachment.MessageGuid];
                    if (message.Owner != r.Session.User)
                        CheckPassword(message, r.Session.User, request.Password == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(request.Password)));
                    return new CreateAttachmentDownloadTokenResponse { DownloadToken = Guid.NewGuid() };
                }
            });

            host.Handle<GetDownloadFolderToken>(r =>
            {
                var request = (GetDownloadFolderToken)r.Dto;
                lock (state)
                {
                    var folder = state.VisibleAttachment(r.Session, request.FolderGuid);
                    var message = state.Messages[folder.MessageGuid];
                    if (!folder.IsFolder)
                        throw new ServiceError(ErrorCodes.InvalidGuid, "No folder " + folder.Guid + ".");
                    if (message.Owner != r.Session.User)
                        CheckPassword(message, r.Session.User, request.Password == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(request.Password)));
                    var token = Guid.NewGuid();
                    state.DownloadTokens[token] = folder.Guid;
                    return new GetDownloadFolderTokenResponse { Token = token.ToString("N") };
                }
            });

            host.Handle<DownloadFolder>(r =>
            {
                lock (state)
                {
                    if (!Guid.TryParse(((DownloadFolder)r.Dto).Token, out var token) || !state.DownloadTokens.TryGetValue(token, out var guid) || !state.Attachments.TryGetValue(guid, out var folder) || !folder.IsFolder)
                        throw new ServiceError(ErrorCodes.InvalidGuid, "No such download token.");
                    return Zip(state.FolderFiles(folder));
                }
            }, isPublic: true);

            host.Handle<CreateAttachmentZip>(r =>
            {
                lock (state)
                {
                    var files = ((CreateAttachmentZip)r.Dto).AttachmentGuids.Select(g => state.VisibleAttachment(r.Session, g)).ToList();
                    var guid = Guid.NewGuid();
                    state.Zips[guid] = Zip(files);
                    return new CreateAttachmentZipResponse { ZipFileGuid = guid };
                }
            });

            host.Handle<CheckAttachmentZipStatus>(r =>
            {
                lock (state)
                {
                    if (!state.Zips.ContainsKey(((CheckAttachmentZipStatus)r.Dto).ZipFileGuid))
                        throw new ServiceError(ErrorCodes.InvalidGuid, "No such zip.");
                    return new CheckAttachmentZipStatusResponse { Status = "Completed", PercentComplete = 100 };
                }
            });

            host.Handle<DownloadAttachmentZip>(r =>
            {
                lock (state)
                {
                    if (!state.Zips.TryGetValue(((DownloadAttachmentZip)r.Dto).ZipFileGuid, out var zip))
                        throw new ServiceError(ErrorCodes.InvalidGuid, "No such zip.");
                    return zip;
                }
            });

            host.Handle<InitDownloadAll>(r =>
            {
                var request = (InitDownloadAll)r.Dto;
                lock (state)
                {
                    var message = state.ReadableMessage(r.Session, Guid.Parse(request.MessageGuid));
                    // The request names Files/Documents, the message lists SecureMessage/ESignature.
                    var type = request.Type == "Documents" || request.Type == "ESignature" ? "ESignature" : "SecureMessage";
                    var files = message.Attachments.Where(state.Attachments.ContainsKey).Select(g => state.VisibleAttachment(r.Session, g))
                        .Where(a => a.FolderGuid == null && type == AttachmentType(message, a)).ToList();
                    var guid = Guid.NewGuid();
                    state.Zips[guid] = Zip(files);
                    state.DownloadAlls[Tuple.Create(message.Guid, type)] = guid;
                    return new InitDownloadAllResponse { DownloadAllGuid = guid };
                }
            });

            host.Handle<DownloadAllZipProgress>(r =>
            {
                var guid = ((DownloadAllZipProgress)r.Dto).DownloadAllGuid;
                lock (state)
                {
                    if (!state.Zips.ContainsKey(guid))
                        throw new ServiceError(ErrorCodes.InvalidGuid, "No such download.");
                    return new DownloadAllZipProgressResponse { Progress = 100, DownloadLink = FileLink(state, guid), AvailableUntil = DateTime.UtcNow.AddDays(7).ToString("o") };
                }
            });

            host.Handle<UpdateDownloadAllTracking>(r =>
            {
                lock (state)
                {
                    var guid = ((UpdateDownloadAllTracking)r.Dto).DownloadAllGuid;
                    var entry = state.DownloadAlls.FirstOrDefault(d => d.Value == guid);
                    if (entry.Key == null)
                        throw new ServiceError(ErrorCodes.InvalidGuid, "No such download.");
                    var message = state.ReadableMessage(r.Session, entry.Key.Item1);
                    if (message.Owner != r.Session.User)
                        message.Tracking.Add(new TrackingDetail { MessageGuid = message.Guid, ActorUserGuid = r.Session.User.Guid, ActorUserEmail = r.Session.User.Email, TrackingType = "DOWNLOADED", Date = DateTime.UtcNow, ClientName = r.Header("x-sm-client-name") });
                    return new UpdateDownloadAllTrackingResponse();
                }
            });

            host.Handle<DownloadAllFile>(r =>
            {
                lock (state)
                {
                    if (!state.Zips.TryGetValue(((DownloadAllFile)r.Dto).DownloadAllGuid, out var zip))
                        throw new ServiceError(ErrorCodes.InvalidGuid, "No such download.");
                    return zip;
                }
            }, isPublic: true);
        }

        /// <summary>
        /// A recipient of a message for your eyes only gives its password, of a confidential one the
        /// account password (Base64 of UTF-8 in x-sm-password); without it either answers 38.
        /// </summary>
        static void CheckPassword(StoredMessage message, User reader, string header)
        {
            var type = message.Saved?.MessageOptions?.FYEOType;
            if (type == null || type == "Disabled")
                return;
            var expected = type == "AccountPassword" ? reader.Password : message.FyeoPassword;
            if (string.IsNullOrEmpty(header))
                throw new ServiceError(ErrorCodes.FyeoPasswordNeeded, "This message needs a password.");
            if (Encoding.UTF8.GetString(Convert.FromBase64String(header)) != expected)
                throw new ServiceError(ErrorCodes.WrongPassword, "The password is not correct.");
        }

        static T Summarize<T>(ServiceState state, StoredMessage message) where T : MessageSummary, new()
        {
            var saved = message.Saved ?? new SaveMessage();
            var expired = saved.ExpiryDate != null && saved.ExpiryDate.Value.ToUniversalTime() < DateTime.UtcNow;
            return new T
            {
                Guid = message.Guid,
                ConversationGuid = message.ConversationGuid,
                Subject = saved.Subject,
                BodyFormat = saved.BodyFormat,
                Status = message.Status == "Recalled" ? "Recalled" : expired ? "Expired" : message.SentOn != null ? "Sent" : "Draft",
                Date = message.SentOn ?? DateTime.UtcNow,
                ExpiryDate = saved.ExpiryDate,
                Sender = ToUser(state, message.Owner.Email),
                To = (saved.To ?? new List<string>()).Select(e => ToUser(state, e)).ToList(),
                Cc = (saved.Cc ?? new List<string>()).Select(e => ToUser(state, e)).ToList(),
                Bcc = (saved.Bcc ?? new List<string>()).Select(e => ToUser(state, e)).ToList(),
                Attachments = Attachments(state, message).ToList(),
                MessageOptions = saved.MessageOptions
            };
        }

        static IEnumerable<AttachmentSummary> Attachments(ServiceState state, StoredMessage message) =>
            message.Attachments.Where(state.Attachments.ContainsKey).Select(g => state.Attachments[g]).Where(a => a.FolderGuid == null || a.IsFolder).Select(a => new AttachmentSummary
            {
                Guid = a.Guid,
                FileName = a.FileName,
                OriginalFileExtension = Path.GetExtension(a.FileName),
                Type = AttachmentType(message, a),
                Status = AttachmentStatus(state, a),
                FileSize = a.TotalBytes,
                UploadedBy = a.Owner.Email,
                UploadDate = message.SentOn ?? DateTime.UtcNow,
                ESignatureDeadline = message.ESignatureDeadlines.TryGetValue(a.Guid, out var deadline) ? deadline : null
            });

        /// <summary>Root folders are listed as Folder (their files under them), documents sent for signing as ESignature, the other files as SecureMessage.</summary>
        static string AttachmentType(StoredMessage message, StoredAttachment attachment) =>
            attachment.IsFolder ? "Folder" : message.ESignatureDeadlines.ContainsKey(attachment.Guid) ? "ESignature" : "SecureMessage";

        /// <summary>A folder is ready when all its files are.</summary>
        static string AttachmentStatus(ServiceState state, StoredAttachment attachment) =>
            (attachment.IsFolder ? state.FolderFiles(attachment).All(f => f.Data != null) : attachment.Data != null) ? "Ready" : "InProgress";

        static IEnumerable<string> Recipients(StoredMessage message) =>
            new[] { message.Saved?.To, message.Saved?.Cc, message.Saved?.Bcc }.Where(l => l != null).SelectMany(l => l);

        static SecureMessaging.Messaging.API.ServiceModel.Entities.User ToUser(ServiceState state, string email)
        {
            var user = state.FindUser(email);
            return new SecureMessaging.Messaging.API.ServiceModel.Entities.User { Guid = user?.Guid, Email = email, FirstName = user?.FirstName, LastName = user?.LastName };
        }

        static string FileLink(ServiceState state, Guid guid) => state.BaseUrl + "v1/downloadAll/" + guid.ToString("D") + "/file";

        static byte[] Zip(IEnumerable<StoredAttachment> files)
        {
            using (var buffer = new MemoryStream())
            {
                using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
                    foreach (var file in files.Where(f => f.Data != null))
                        using (var entry = zip.CreateEntry(file.FileName).Open())
                            entry.Write(file.Data, 0, file.Data.Length);
                return buffer.ToArray();
            }
        }
    }
}
