using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Models;
using System.Windows;
using SecMsg.ClientLib.Extensions;
using torvelia.Client.ToolbarUi;
using SecureMessaging.Common.Serialization;
using System.IO;
using BasicMq;
using SecMsg.ClientLib.Attachments.Queue;

namespace SecMsg.QueueMonitor.Queue
{
    /// <summary>
    /// Reads upload and cancel requests from the local queue and runs each upload on its own task.
    /// The state is static, so every instance shares it.
    /// </summary>
    public class QueueRunner : IDisposable
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One entry per attachment that has an upload scheduled or running. It stops a duplicate
        /// request for the same GUID from starting a second upload.
        /// </summary>
        private static ConcurrentDictionary<Guid, CancellationTokenSource> tokenSources = new ConcurrentDictionary<Guid, CancellationTokenSource>();
        /// <summary>
        /// The app shuts down after TimeOut only while this is empty. An entry is added as soon as
        /// an upload request is read.
        /// </summary>
        private static ConcurrentDictionary<Guid, bool> inprogAttachmentGuids = new ConcurrentDictionary<Guid, bool>();
        /// <summary>
        /// The folder of each upload of a folder's file, so a cancel of the folder's GUID reaches
        /// the uploads of its files.
        /// </summary>
        private static ConcurrentDictionary<Guid, Guid> uploadFolders = new ConcurrentDictionary<Guid, Guid>();

        public TimeSpan TimeOut { get; set; }

        /// <summary>
        /// Cancelled GUIDs are never removed, so a later upload request for the same attachment is
        /// always dropped. It is written only from the RunQueue loop thread, under its lock, and
        /// the upload continuations read it under that lock.
        /// </summary>
        static HashSet<Guid> cancelledItems = new HashSet<Guid>();

        private void RemoveInProgAttachment( Guid attachmentGuid)
        {
            bool success;
            // Once the last in-progress attachment is gone, the idle countdown starts again.
            inprogAttachmentGuids.TryRemove(attachmentGuid, out success);
            if (!inprogAttachmentGuids.Any())
            {
                StartTimeout();
            }
        }

        /// <summary>
        /// The idle check runs again after the delay, because new work may have arrived while it
        /// was waiting. Shutdown goes through the dispatcher because it must run on the UI thread.
        /// </summary>
        private async Task StartTimeout()
        {
            await Task.Delay(TimeOut);
            if (!inprogAttachmentGuids.Any())
            {
                App.CurrentApp.Dispatcher.Invoke(App.CurrentApp.Shutdown);
            }
        }

        public void RunQueue(CancellationToken token, string writePipeHandle, string readPipeHandle)
        {
            // This arms the idle shutdown at startup, so the app closes if no request arrives
            // within TimeOut.
            StartTimeout();
            var q = App.Queues;
            logger.Info("Looking in {0} for queue message files.", App.AttachmentsUploadFolder);

            q.Start(writePipeHandle, readPipeHandle, token);

            try
            {
                while (true)
                {
                    var message = q.Queue.ReadObject(token);
                    var command = message?.Data;
                    // The token is checked after the read, so a cancelled read that returned null
                    // still ends the loop rather than spinning.
                    token.ThrowIfCancellationRequested();
                    if (message == null)
                    {
                        //nothing found
                        continue;
                    }

                    if (command.UploadFile != null)
                    {
                        var uf = command.UploadFile;
                        var s = uf.UploadFile?.Data;

                        SecMsgAttachment sma = null;
                        CancellationTokenSource tokSrc = null;
                        if (uf.UploadFile != null && uf.Command == AttachmentQueueCommand.Upload)
                        {
                            sma = SecureMessaging.Common.Serialization.Serializer.Deserialize<SecMsgAttachment>(s);
                            logger.Info("Received upload file request for file " + sma.FileName);
                            // The GUID is marked in progress before the duplicate and missing-file
                            // checks. A duplicate leaves it marked for the upload already running;
                            // the other early exits clear it.
                            inprogAttachmentGuids[sma.AttachmentGuid] = true;

                            tokSrc = new CancellationTokenSource();

                            if (tokenSources.ContainsKey(sma.AttachmentGuid))
                            {
                                logger.Info("File: " + sma.FileName + " already processing.");
                                message.Ack();
                                continue;
                            }

                            if (!File.Exists(sma.SourceFileFullPath))
                            {
                                logger.Warn("File " + sma.SourceFileFullPath + " does not currently exist. Can't upload. Skipping.");
                                message.Ack();
                                RemoveInProgAttachment(sma.AttachmentGuid);
                                continue;
                            }
                            // The token source is registered before the cancelled check, so a
                            // cancelled item stays in tokenSources and later duplicates are
                            // skipped as "already processing".
                            tokenSources[sma.AttachmentGuid] = tokSrc;
                            if (sma.FolderGuid != null)
                                uploadFolders[sma.AttachmentGuid] = sma.FolderGuid.Value;
                            if (cancelledItems.Contains(sma.AttachmentGuid) || (sma.FolderGuid != null && cancelledItems.Contains(sma.FolderGuid.Value)))
                            {
                                logger.Error("Item was cancelled. GUID: {0}, {1}", sma.AttachmentGuid, sma.SourceFileFullPath);
                                message.Ack();
                                RemoveInProgAttachment(sma.AttachmentGuid);
                                continue;
                            }
                            if (uf.UploadFile.Status == "Done")
                            {
                                logger.Error("Item is done. GUID: {0}, {1}", sma.AttachmentGuid, sma.SourceFileFullPath);
                                message.Ack();
                                RemoveInProgAttachment(sma.AttachmentGuid);
                                continue;
                            }
                            var uploader = new AttachmentUploader(q, uf);
                            uploader.Prepare();

                            // Backoff grows with the failure count and is capped at 8 failures.
                            // For example, 3 failures gives 45 ms, and 10 or more gives 120 ms.
                            Task.Delay(TimeSpan.FromMilliseconds(15 * Math.Min(uf.Failures, 8))).ContinueWith(c =>
                            {

                                return uploader.Start(tokSrc.Token).ContinueWith(t =>
                                    {
                                        var e = t?.Exception.GetInner<SecureMessagingServicesException>();
                                        // On cancellation the message is acked and the row removed
                                        // if the upload's row is still marked UploadCanceled (set by
                                        // CancelFile; a folder's files share its row) or the add-in
                                        // cancelled its GUID or its folder, which also ends an upload
                                        // whose row did not exist yet or was already removed.
                                        if (t.Status == TaskStatus.Canceled)
                                        {
                                            tokenSources.TryRemove(sma.AttachmentGuid, out tokSrc);
                                            bool cancelled;
                                            lock (cancelledItems)
                                                cancelled = cancelledItems.Contains(sma.AttachmentGuid) || (sma.FolderGuid != null && cancelledItems.Contains(sma.FolderGuid.Value));

                                            App.CurrentApp.Dispatcher.Invoke(() =>
                                            {
                                                lock (App.CurrentApp.ViewModel.Files)
                                                {
                                                    var item = uploader.Row;
                                                    if (cancelled || item != null && item.AttachmentStatus == SecureMessaging.Messaging.API.ServiceModel.Enumerations.AttachmentStatusEnum.UploadCanceled)
                                                    {
                                                        var fileData = Serializer.Deserialize<SecMsgAttachment>(uf.UploadFile.Data);

                                                        var name = item?.DisplayName ?? fileData?.FileName;
                                                        var key = item?.AttachmentGuid ?? sma.AttachmentGuid;
                                                        logger.Info($"File {name} [{key} msg: {fileData.MessageGuid}] cancelled.");
                                                        message.Ack();
                                                        RemoveInProgAttachment(sma.AttachmentGuid);
                                                        App.CurrentApp.ViewModel.Files.Remove(item);
                                                    }
                                                }
                                            });
                                        }
                                        else if (t.Exception != null)
                                        {
                                            // Error code 811 means the session expired. The
                                            // message is requeued with a fresh session from the
                                            // toolbar, and the failure count is not raised. The
                                            // token source is dropped, so the requeued copy is
                                            // uploaded again.
                                            if (e != null && e.Response.ErrorCode == "811")
                                            {
                                                //SessionKey is no longer valid
                                                logger.Error(e, "Session is no longer valid. Need a new session from Toolbar.");
                                                var fileData = Serializer.Deserialize<SecMsgAttachment>(uf.UploadFile.Data);
                                                var resp = App.Queues.ResetSession(fileData.BindingKey);

                                                uf.UploadFile.ServiceUri = resp.ServiceUrl;
                                                uf.UploadFile.SessionToken = resp.SessionToken;
                                                tokenSources.TryRemove(sma.AttachmentGuid, out tokSrc);
                                                q.Queue.ReEnqueue(message);
                                            }
                                            else
                                            {
                                                // Other failures drop the token source and raise the
                                                // failure count, so the requeued copy is accepted
                                                // again after a longer backoff.
                                                message.Ack();
                                                logger.Error(t.Exception, "Uploading attachment failed. Will retry.");
                                                tokenSources.TryRemove(sma.AttachmentGuid, out tokSrc);

                                                uf.Failures++;

                                                q.Queue.ReEnqueue(message);
                                            }
                                        }
                                        else
                                        {
                                            logger.Info($"Done with msg {message.Id} for attachment {sma.SourceFileFullPath}");

                                            message.Ack();
                                            tokenSources.TryRemove(sma.AttachmentGuid, out tokSrc);
                                            RemoveInProgAttachment(sma.AttachmentGuid);

                                            // Completion is logged for every attachment type
                                            // except UploadOnly.
                                            if (sma.AttachmentType != SecureMessaging.Messaging.API.ServiceModel.Enumerations.AttachmentTypeEnum.UploadOnly)
                                            {

                                                var item = App.CurrentApp.ViewModel.Files.FirstOrDefault(ma => ma.AttachmentGuid == sma.AttachmentGuid);
                                                var fileData = Serializer.Deserialize<SecMsgAttachment>(uf.UploadFile.Data);

                                                var name = item?.DisplayName ?? fileData?.FileName;
                                                var key = item?.AttachmentGuid ?? sma.AttachmentGuid;
                                                logger.Info($"File {name} [{key} msg: {fileData.MessageGuid}] completed.");
                                            }
                                        }
                                    });
                            });
                        }
                        else
                        {
                            //Is a command
                            if (uf.Command == AttachmentQueueCommand.Cancel)
                            {
                                // A cancel that arrives before its upload is still recorded, so
                                // the later upload request is rejected. The add-in's cancel names
                                // the attachment, or the folder, by its GUID alone. A running
                                // upload is cancelled as the tray's cancel does it, so its
                                // continuation ends it.
                                var cancelGuid = uf.UploadFile != null ? SecureMessaging.Common.Serialization.Serializer.Deserialize<SecMsgAttachment>(s).AttachmentGuid : uf.AttachmentGuid;
                                lock (cancelledItems)
                                    cancelledItems.Add(cancelGuid);
                                RemoveInProgAttachment(cancelGuid);
                                CancelFile(cancelGuid);
                                message.Ack();
                            }
                        }
                    }
                }
            }
            finally
            {
                // The queue is disposed on any exit from the loop, including cancellation.
                q.Dispose();
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dispose cancels every upload still running, across all instances, because
                    // tokenSources is static.
                    foreach (var kvp in tokenSources)
                    {
                        kvp.Value.Cancel();
                    }
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Does nothing when no upload has the GUID, as its own or as its folder's. The row is set
        /// to UploadCanceled before cancelling, so the cancel continuation will find it and remove
        /// it. A row not yet (or no longer) in Files is not marked.
        /// </summary>
        public void CancelFile(Guid fileGuid)
        {
            var cancelSrcs = tokenSources.Where(kvp => kvp.Key == fileGuid || (uploadFolders.TryGetValue(kvp.Key, out var folder) && folder == fileGuid)).Select(kvp => kvp.Value).ToList();
            if (cancelSrcs.Any())
            {
                lock (App.CurrentApp.ViewModel.Files)
                {
                    var file = App.CurrentApp.ViewModel.Files.FirstOrDefault(ma => ma.AttachmentGuid == fileGuid);
                    if (file != null)
                        file.AttachmentStatus = SecureMessaging.Messaging.API.ServiceModel.Enumerations.AttachmentStatusEnum.UploadCanceled;

                    cancelSrcs.ForEach(cancelSrc => cancelSrc.Cancel());
                }
            }
        }
    }
}
