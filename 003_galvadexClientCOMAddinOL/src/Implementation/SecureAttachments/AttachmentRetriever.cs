/*
 * Downloads an attachment by guid to a file using the same metadata-then-chunks protocol, but
 * reports progress through events instead of a view model. While writing, DownloadAttachment
 * raises Progress with byte counts. After the file is closed it raises a completion event carrying
 * the output path, and on a service exception it raises an error event and then rethrows. Each
 * constructor of AttachmentDownloadProgressEventArgs fills one kind of payload.
 */
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi.Extensions;
using ServiceStack;
using RestSharp;
using torvelia.Client.ToolbarUi;
using SecMsg.ClientLib;

namespace galvadex.Client.COMAddin.OL.Implementation.SecureAttachments
{
    /// <summary>
    /// The constructor used decides what an instance means: IsComplete is true only for the path
    /// constructor, and Error is set only by the exception constructor.
    /// </summary>
    public class AttachmentDownloadProgressEventArgs : EventArgs
    {
        public long BytesDownloaded { get; private set; }
        public bool IsComplete { get; private set; }
        public string OutputPath { get; private set; }

        public Exception Error { get; private set; }

        internal AttachmentDownloadProgressEventArgs(string fullOutputPath)
        {
            IsComplete = true;
            OutputPath = fullOutputPath;
        }

        internal AttachmentDownloadProgressEventArgs(long bytesDownloaded)
        {
            BytesDownloaded = bytesDownloaded;
        }

        internal AttachmentDownloadProgressEventArgs(Exception err)
        {
            Error = err;
        }
    }

    public class AttachmentRetriever
    {
        /// <summary>
        /// Raised from the stream's BytesWritten handler and again after each chunk is written,
        /// then once more at completion or on a service failure.
        /// </summary>
        public event EventHandler<AttachmentDownloadProgressEventArgs> Progress;

        private Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// isEsig switches to open-ended chunk fetching that stops at error 801. Any non-null
        /// fyeoPassword adds the x-sm-password header, even an empty one.
        /// </summary>
        public async Task DownloadAttachment(Guid attachmentGuid, SecMsg.ClientLib.SecureMessagingClient client, string outpath, AttachmentDownloadType downloadType = AttachmentDownloadType.Compose,
            bool fileTypeIsPdf = false, string fyeoPassword = null, bool isEsig = false)
        {
            try
            {
                // Starts with no headers, so the metadata request goes out without a password
                // unless one is given.
                var headers = new Tuple<string, string>[] { };

                if (fyeoPassword != null)
                {
                    headers = new[] { Tuple.Create("x-sm-password", Convert.ToBase64String(Encoding.UTF8.GetBytes(fyeoPassword))) };
                }

                var attResp = await client.ExecuteTaskAsync(new GetAttachment { AttachmentGuid = attachmentGuid }, headers: headers);
                long downloaded = 0;

                using (FileStream f = new FileStream(outpath, FileMode.Create))
                {
                    using (EventStream es = new EventStream(f))
                    {
                        using (BinaryWriter wr = new BinaryWriter(es))
                        {
                            int offset = 0;
                            GetAttachmentResponse getAttResp = attResp.Response;

                            // Reports the stream's count capped at FileSize, because the last
                            // chunk can be longer than the file.
                            es.BytesWritten += (s, e) =>
                            {
                                downloaded = e.BytesWritten;
                                if (downloaded > getAttResp.FileSize)
                                {
                                    Progress.RaiseEvent(this, new AttachmentDownloadProgressEventArgs(getAttResp.FileSize));
                                }
                                else
                                {
                                    Progress.RaiseEvent(this, new AttachmentDownloadProgressEventArgs(downloaded));
                                }
                            };

                            string orgExt = getAttResp.OriginalFileExtension.ToLower();
                            string outputExt = Path.GetExtension(outpath).ToLower();
                            orgExt = orgExt.StartsWith(".") ? orgExt : "." + orgExt;
                            outputExt = outputExt.StartsWith(".") ? outputExt : "." + outputExt;

                            int chunkCount = getAttResp.ChunkCount;

                            // Chunk numbers are 1-based. E-sign downloads keep looping until the
                            // 801 break below.
                            for (int i = 1; i <= (isEsig ? Int32.MaxValue : chunkCount); i++)
                            {
                                byte[] chunk = null;

                                try
                                {
                                    if (fileTypeIsPdf)
                                    {
                                        chunk = await client.ExecuteTaskAsyncRaw(new DownloadAttachmentChunk { AttachmentGuid = attachmentGuid, ChunkNumber = i, DownloadFileType = AttachmentDownloadFileType.Pdf.ToString(), DownloadType = downloadType.ToString() });
                                    }
                                    else
                                    {
                                        chunk = await client.ExecuteTaskAsyncRaw(new DownloadAttachmentChunk { AttachmentGuid = attachmentGuid, ChunkNumber = i, DownloadType = downloadType.ToString() });
                                    }
                                }
                                catch (SecureMessagingServicesException x)
                                {
                                    // For e-sign, the 801 error marks the end and is reported as
                                    // full-size progress. Every other service error goes to the
                                    // outer catch.
                                    if (x.Response.ErrorCode == "801" && isEsig)
                                    {
                                        logger.Info("Reached last chunk.");
                                        Progress.RaiseEvent(this, new AttachmentDownloadProgressEventArgs(getAttResp.FileSize));
                                        break;
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }

                                offset += chunk.Length;
                                wr.Write(chunk);
                                downloaded += chunk.Length;
                                // Math.Min keeps reported progress at or below FileSize, e.g. 1200
                                // bytes downloaded of a 1000-byte file reports 1000.
                                Progress.RaiseEvent(this, new AttachmentDownloadProgressEventArgs(Math.Min(downloaded, getAttResp.FileSize)));
                            }
                        }
                    }
                }
                // Sent once the writer and file are disposed, so a handler sees the whole file.
                Progress.RaiseEvent(this, new AttachmentDownloadProgressEventArgs(outpath));
            }
            catch (SecureMessagingServicesException x)
            {
                // Handlers see the error before the caller does. Other exception types raise no
                // error event.
                Progress.RaiseEvent(this, new AttachmentDownloadProgressEventArgs(x));
                throw;
            }            
        }

        /// <summary>
        /// Builds one x-sm-password header when the unique FYEO password is non-empty, and no
        /// header otherwise.
        /// </summary>
        private IEnumerable<Tuple<string, string>> UnlockPasswordIfNeeded(SecureMessageViewModel message)
        {
            if (!string.IsNullOrEmpty(message.Options.FYEOUniquePassword))
            {
                yield return Tuple.Create("x-sm-password", Convert.ToBase64String(Encoding.UTF8.GetBytes(message.Options.FYEOUniquePassword)));
            }
        }
    }
}
