// Part of the stand-in for the secure messaging service: message shells and attachment data,
// uploaded in chunks and downloaded in chunks.
using System;
using System.IO;
using System.Linq;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace SecureMessagingServer
{
    public static class AttachmentRoutes
    {
        public static void Register(ServiceHost host)
        {
            var state = host.State;

            host.Handle<PreCreateMessage>(r =>
            {
                var request = (PreCreateMessage)r.Dto;
                lock (state)
                {
                    var message = new StoredMessage { Owner = r.Session.User, FyeoPassword = request.Password };
                    message.ConversationGuid = request.ParentGuid.HasValue && state.Messages.TryGetValue(request.ParentGuid.Value, out var parent)
                        ? parent.ConversationGuid : Guid.NewGuid();
                    state.Messages[message.Guid] = message;
                    return new PreCreateMessageResponse { MessageGuid = message.Guid };
                }
            });

            host.Handle<PreCreateAttachments>(r =>
            {
                var request = (PreCreateAttachments)r.Dto;
                lock (state)
                {
                    var message = state.OwnMessage(r.Session, request.MessageGuid);
                    var response = new PreCreateAttachmentsResponse { UseUploadService = request.CanUseUploadService };
                    foreach (var placeholder in request.AttachmentPlaceholders)
                    {
                        var attachment = new StoredAttachment
                        {
                            MessageGuid = message.Guid,
                            FolderGuid = request.FolderGuid,
                            Owner = r.Session.User,
                            FileName = placeholder.FileName,
                            TotalBytes = placeholder.TotalBytesLength,
                            ChunkSize = state.ChunkSize
                        };
                        state.Attachments[attachment.Guid] = attachment;
                        message.Attachments.Add(attachment.Guid);
                        response.AttachmentPlaceholders.Add(new AttachmentPlaceholder
                        {
                            AttachmentGuid = attachment.Guid,
                            FileName = attachment.FileName,
                            FileSize = attachment.TotalBytes,
                            ChunkSize = attachment.ChunkSize,
                            ChunkCount = attachment.ChunkCount
                        });
                    }
                    return response;
                }
            });

            host.Handle<UploadAttachmentChunk>(r =>
            {
                var request = (UploadAttachmentChunk)r.Dto;
                lock (state)
                {
                    var attachment = state.OwnAttachment(r.Session, request.AttachmentGuid);
                    if (request.ChunkNumber < 1 || request.ChunkNumber > attachment.ChunkCount || !r.Files.TryGetValue("upload", out var bytes))
                        throw new ServiceError(ErrorCodes.InvalidRequest, $"Chunk {request.ChunkNumber} of {attachment.ChunkCount} without its data.");
                    attachment.Chunks[request.ChunkNumber] = bytes;
                    return new UploadAttachmentChunkResponse();
                }
            });

            host.Handle<FinishMicroserviceUpload>(r =>
            {
                lock (state)
                {
                    var attachment = state.OwnAttachment(r.Session, ((FinishMicroserviceUpload)r.Dto).AttachmentGuid);
                    var missing = Enumerable.Range(1, attachment.ChunkCount).Where(n => !attachment.Chunks.ContainsKey(n)).ToList();
                    if (missing.Any())
                        throw new ServiceError(ErrorCodes.InvalidRequest, "Chunks missing: " + string.Join(", ", missing) + ".");
                    attachment.Data = Enumerable.Range(1, attachment.ChunkCount).SelectMany(n => attachment.Chunks[n]).ToArray();
                    attachment.TotalBytes = attachment.Data.Length;
                    attachment.Chunks.Clear();
                    return new FinishMicroserviceUploadResponse();
                }
            });

            host.Handle<DeleteAttachment>(r =>
            {
                lock (state)
                {
                    var attachment = state.OwnAttachment(r.Session, ((DeleteAttachment)r.Dto).AttachmentGuid);
                    Drop(state, attachment);
                    return new DeleteAttachmentResponse();
                }
            });

            host.Handle<RemoveAttachment>(r =>
            {
                var request = (RemoveAttachment)r.Dto;
                lock (state)
                {
                    var message = state.OwnMessage(r.Session, request.MessageGuid);
                    if (!message.Attachments.Contains(request.AttachmentGuid))
                        throw new ServiceError(ErrorCodes.InvalidGuid, "No attachment " + request.AttachmentGuid + " on the message.");
                    Drop(state, state.Attachments[request.AttachmentGuid]);
                    return new RemoveAttachmentResponse();
                }
            });

            host.Handle<GetAttachment>(r =>
            {
                lock (state)
                {
                    var attachment = state.VisibleAttachment(r.Session, ((GetAttachment)r.Dto).AttachmentGuid);
                    // A folder has no data of its own: its size is its files'.
                    if (attachment.IsFolder)
                        return new GetAttachmentResponse { FileSize = state.FolderFiles(attachment).Sum(f => f.TotalBytes) };
                    Complete(attachment);
                    return new GetAttachmentResponse
                    {
                        FileSize = attachment.Data.Length,
                        ChunkCount = attachment.ChunkCount,
                        OriginalFileExtension = Path.GetExtension(attachment.FileName)
                    };
                }
            });

            host.Handle<DownloadAttachmentChunk>(r =>
            {
                var request = (DownloadAttachmentChunk)r.Dto;
                lock (state)
                {
                    var attachment = Complete(state.VisibleAttachment(r.Session, request.AttachmentGuid));
                    if (request.ChunkNumber > attachment.ChunkCount)
                        throw new ServiceError(ErrorCodes.NoMoreChunks, "No more chunks.");
                    if (request.ChunkNumber < 1)
                        throw new ServiceError(ErrorCodes.InvalidRequest, "Chunks are numbered from 1.");
                    var start = (request.ChunkNumber - 1) * attachment.ChunkSize;
                    return attachment.Data.Skip((int)start).Take((int)attachment.ChunkSize).ToArray();
                }
            });
        }

        static StoredAttachment Complete(StoredAttachment attachment)
        {
            if (attachment.Data == null)
                throw new ServiceError(ErrorCodes.InvalidRequest, "The attachment is still uploading.");
            return attachment;
        }

        static void Drop(ServiceState state, StoredAttachment attachment)
        {
            state.Attachments.Remove(attachment.Guid);
            // A root folder (its own FolderGuid) takes its files with it.
            foreach (var file in state.Attachments.Values.Where(a => a.FolderGuid == attachment.Guid).ToList())
                Drop(state, file);
            if (state.Messages.TryGetValue(attachment.MessageGuid, out var message))
                message.Attachments.Remove(attachment.Guid);
        }
    }
}
