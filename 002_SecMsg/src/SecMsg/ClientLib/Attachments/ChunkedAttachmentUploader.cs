using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using RestSharp;
using SecMsg.ClientLib.Models;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace SecMsg.ClientLib.Attachments
{
    /// <summary>
    /// How far the upload of one attachment is: Position bytes sent, the last of them in chunk
    /// ChunkNumber.
    /// </summary>
    public class AttachmentUploadProgress : EventArgs
    {
        public AttachmentPlaceholder Attachment { get; set; }
        public long Position { get; set; }
        public int ChunkNumber { get; set; }
    }

    /// <summary>
    /// Uploads files to a message: the service first creates the attachments (pre-create), then
    /// the bytes go in numbered chunks, and the service is told when the last one is in. An upload
    /// goes on from the attachment's StartChunk, so an interrupted one does not send again what
    /// the service already has.
    /// </summary>
    public class ChunkedAttachmentUploader
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public const long DefaultChunkSize = 1024 * 1024;

        public event EventHandler<AttachmentUploadProgress> UploadStart;
        public event EventHandler<AttachmentUploadProgress> UploadProgress;

        /// <summary>
        /// With preCreate the service first creates the attachments, and each item gets its
        /// AttachmentGuid and Placeholder before its PreCreateAction runs; with upload the bytes
        /// are sent. The add-in pre-creates and leaves the upload to QueueMonitor; QueueMonitor
        /// uploads what the add-in pre-created.
        /// </summary>
        public async Task Upload(SecureMessagingClient client, Guid messageGuid, List<SecMsgAttachment> items, CancellationToken token,
            bool preCreate = false, bool upload = true, Guid? folderGuid = null)
        {
            if (preCreate)
                await PreCreate(client, messageGuid, items, token, folderGuid);

            if (!upload)
                return;

            foreach (var item in items)
            {
                token.ThrowIfCancellationRequested();
                await UploadChunks(client, item, token);
            }
        }

        private async Task PreCreate(SecureMessagingClient client, Guid messageGuid, List<SecMsgAttachment> items, CancellationToken token, Guid? folderGuid)
        {
            var request = new PreCreateAttachments
            {
                MessageGuid = messageGuid,
                FolderGuid = folderGuid,
                AttachmentPlaceholders = items.Select(i => new PreCreateAttachmentPlaceholder { FileName = i.FileName, TotalBytesLength = i.FileLength }).ToList()
            };
            var response = (await client.ExecuteTaskAsync(request, Method.POST, token)).Response;

            for (int i = 0; i < items.Count && i < response.AttachmentPlaceholders.Count; i++)
            {
                var item = items[i];
                var placeholder = response.AttachmentPlaceholders[i];
                item.MessageGuid = messageGuid;
                item.FolderGuid = folderGuid ?? item.FolderGuid;
                item.AttachmentGuid = placeholder.AttachmentGuid;
                item.Placeholder = placeholder;
                item.PreCreateAction?.Invoke(item);
            }
        }

        private async Task UploadChunks(SecureMessagingClient client, SecMsgAttachment item, CancellationToken token)
        {
            var placeholder = item.Placeholder ?? new AttachmentPlaceholder { AttachmentGuid = item.AttachmentGuid, FileName = item.FileName };
            placeholder.FileSize = new FileInfo(item.SourceFileFullPath).Length;
            var chunkSize = placeholder.ChunkSize > 0 ? placeholder.ChunkSize : DefaultChunkSize;
            var chunkCount = (int)Math.Max(1, (placeholder.FileSize + chunkSize - 1) / chunkSize);
            var firstChunk = Math.Max(item.StartChunk, 1);

            UploadStart?.Invoke(this, new AttachmentUploadProgress { Attachment = placeholder, Position = (firstChunk - 1) * chunkSize, ChunkNumber = firstChunk - 1 });

            using (var file = File.OpenRead(item.SourceFileFullPath))
            {
                var buffer = new byte[chunkSize];
                for (int chunk = firstChunk; chunk <= chunkCount; chunk++)
                {
                    token.ThrowIfCancellationRequested();
                    file.Position = (chunk - 1) * chunkSize;
                    var read = file.Read(buffer, 0, buffer.Length);
                    using (var part = new MemoryStream(buffer, 0, read))
                    {
                        await client.ExecuteTaskAsync(new UploadAttachmentChunk { AttachmentGuid = item.AttachmentGuid, ChunkNumber = chunk },
                            Method.POST, token, part, item.FileName);
                    }
                    UploadProgress?.Invoke(this, new AttachmentUploadProgress { Attachment = placeholder, Position = file.Position, ChunkNumber = chunk });
                }
            }

            await client.ExecuteTaskAsync(new FinishMicroserviceUpload { AttachmentGuid = item.AttachmentGuid }, Method.POST, token);
            logger.Info("Uploaded {0} ({1} bytes in {2} chunks).", item.FileName, placeholder.FileSize, chunkCount);
        }
    }
}
