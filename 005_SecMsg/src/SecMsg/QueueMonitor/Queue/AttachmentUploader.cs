/*
 * Uploads one queued attachment in chunks and shows its progress in the tray app's file list. An
 * uploader is built from a queue item, and Prepare must run before Start, because Start reads the
 * attachment that Prepare deserializes from the item's data. Start finds or adds the row for the
 * file or its folder and runs the chunked upload. On each progress event it updates that row on
 * the UI thread, saves the next chunk to resume from back into the item's data, and sums folder
 * totals. Progress figures are queued in DisplayUpdater, whose background loop (started by Run)
 * passes them to App.Queues.ShowProgress one by one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using NLog;
using RestSharp;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Attachments;
using SecMsg.ClientLib.Attachments.Queue;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecMsg.QueueMonitor.Commands;
using SecMsg.QueueMonitor.ViewModels;
using SecureMessaging.Common.Serialization;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceWire.NamedPipes;
using Hardcodet.Wpf.TaskbarNotification;
using System.Linq;

namespace SecMsg.QueueMonitor.Queue {
    internal class AttachmentUploader {

        /// <summary>
        /// Joined with USER_DATA_FOLDER and "reset-queue" under the local application data root to
        /// build AttachmentsResetFolder.
        /// </summary>
        private const String ROOT_USER_TOOLBAR_FOLDER = "PelleMex\\Toolbar";
        private const String USER_DATA_FOLDER = "data";
        /// <summary>
        /// Kept as the private subtype so the progress handler and Prepare can use it, while State
        /// exposes it only as the base type.
        /// </summary>
        private UploaderAttachmentState state;
        private AttachmentQueues queues;
        private AttachmentQueueMessageData queueItem;
        private NpClient<IClientService> progressClient;

        /// <summary>
        /// Tracks pause and resume with a ManualResetEventSlim that starts set, meaning running.
        /// Pause resets it and Resume sets it, and each checks IsSet first, so calling either one
        /// twice changes nothing.
        /// </summary>
        private class UploaderAttachmentState : UploadAttachmentState {

            public UploaderAttachmentState(UploadFileData item)
                : base(item) {
                Running = new ManualResetEventSlim(true);
            }

            public ManualResetEventSlim Running { get; private set; }

            public override void Pause() {
                if(Running.IsSet) {
                    Running.Reset();
                }
            }

            public override void Resume() {
                if(Running.IsSet == false) {
                    Running.Set();
                }
            }
        }

        /// <summary>
        /// Gives callers the base type, so Pause and Resume are reached only through the
        /// UploadAttachmentState overrides.
        /// </summary>
        public UploadAttachmentState State { get { return state; } }

        /// <summary>
        /// The row Start shows the upload in; the files of a folder share the folder's row.
        /// </summary>
        public UploadingFileViewModel Row { get; private set; }

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so the first-message balloon appears once for all uploaders in the process, not
        /// once per uploader.
        /// </summary>
        private static bool firstNotificationDisplayed = false;

        public AttachmentUploader(AttachmentQueues queues, AttachmentQueueMessageData item) {
            this.queues = queues;
            queueItem = item;
            // The state's Attachment stays unset until Prepare runs.
            state = new UploaderAttachmentState(item.UploadFile);
        }



        /// <summary>
        /// Copies the data from State.Item.Data into State.Attachment
        /// </summary>
        public void Prepare() {
            var attachment = Serializer.Deserialize<SecMsgAttachment>(State.Item.Data);
            State.Attachment = attachment;
        }

        /// <summary>
        /// Cuts the root at the first double backslash, if there is one, before appending the fixed
        /// subfolders. For example, "A\\B" becomes "A".
        /// </summary>
        private static String AttachmentsResetFolder {
            get {
                var root = App.LocalApplicationDataPath;

                int hostIndex;
                if((hostIndex = root.IndexOf(@"\\")) >= 0) {
                    root = root.Substring(0, hostIndex);
                }

                return Path.Combine(Path.Combine(Path.Combine(root, ROOT_USER_TOOLBAR_FOLDER), USER_DATA_FOLDER), "reset-queue");
            }
        }

        /// <summary>
        /// Uploads the attachment
        /// </summary>
        public async Task Start(CancellationToken token) {

            var attachment = State.Attachment;
            var localPath = attachment.SourceFileFullPath;

            // The source may have been moved or deleted since it was queued. In that case the
            // method returns without adding a row or contacting the service.
            if(File.Exists(localPath) == false) {
                logger.Warn("File " + localPath + " no longer exists. Dropping upload.");
                return;
            }

            UploadingFileViewModel file = null;
            try {
                // Files is locked on the UI thread, as the progress handler locks it, so this
                // thread never holds the lock while it waits for the UI thread.
                App.CurrentApp.NotifyIcon.Dispatcher.Invoke(() => {
                lock(App.CurrentApp.ViewModel.Files) {
                    // Files of a folder share one row keyed by FolderGuid, so the second file of a
                    // folder reuses the row the first one added, instead of adding a new one.
                    file = (attachment.FolderGuid != null) ? (App.CurrentApp.ViewModel.Files.FirstOrDefault(f => f.AttachmentGuid == attachment.FolderGuid) as UploadingFileViewModel)
                                                            : (App.CurrentApp.ViewModel.Files.FirstOrDefault(f => f.AttachmentGuid == attachment.AttachmentGuid) as UploadingFileViewModel);
                    var previouslyAdded = (file != null);
                    if(previouslyAdded == false) {
                        file = new UploadingFileViewModel(attachment);
                    }
                    // Status and cancel command are reset even on a reused row, so a row left from
                    // an earlier attempt goes back to pending.
                    file.AttachmentStatus = AttachmentStatusEnum.UploadPending;
                    file.RemoveCommand = new CancelUploadCommand(file);
                    if(previouslyAdded == false) {
                        // This code is already on the UI thread, and Invoke from the dispatcher's
                        // own thread runs the insert at once. Index 0 puts the newest upload at
                        // the top.
                        App.CurrentApp.NotifyIcon.Dispatcher.Invoke(() => {
                            App.CurrentApp.ViewModel.Files.Insert(0, file);
                        });
                    }
                }
                });
            }
            catch(Exception ex) {
                logger.Error(ex, "Error during setup of status and adding attachment to view model files.");
            }
            // If the setup above threw, file is still null here, and Row is null too.
            Row = file;
            // QueueMonitor's own assembly name and version identify this client to the service.
            var caller = typeof(AttachmentUploader).Assembly;
            // A new client per upload, built from the queued item's service URI and session token.
            var client = new SecureMessagingClient(new Uri(State.Item.ServiceUri, UriKind.Absolute), new BasicAccountBinding(State.Item.SessionToken), caller.FullName, caller.GetName().Version.ToString(), new ClientCache((string)null));
            try {
                var attachUploader = new ChunkedAttachmentUploader();
                attachUploader.UploadStart += (sender, started) => {
                    logger.Info("Uploading {0} started.", started.Attachment.FileName);
                };
                attachUploader.UploadProgress += (sender, uploadProgress) => {
                    App.CurrentApp.NotifyIcon.Dispatcher.Invoke(() => {
                        // A cancel sets UploadCanceled on the row, and later progress events must
                        // not overwrite it with UploadInProgress.
                        if(file.AttachmentStatus == AttachmentStatusEnum.UploadCanceled) {
                            // the upload was canceled; keep that status
                            return;
                        }
                        file.AttachmentStatus = AttachmentStatusEnum.UploadInProgress;

                        if(uploadProgress.Position == uploadProgress.Attachment.FileSize) {
                            logger.Info("Upload completed: {0}. Sent {1} bytes.", uploadProgress.Attachment.FileSize, uploadProgress.Attachment.FileSize);
                        }

                        // Resume point: after a chunk from the saved StartChunk on finishes,
                        // StartChunk becomes the next chunk, so finishing chunk 4 with StartChunk
                        // 4 stores 5. Re-serializing into Item.Data persists this so a restarted
                        // upload skips chunks already sent.
                        if(uploadProgress.ChunkNumber >= state.Attachment.StartChunk) {
                            state.Attachment.StartChunk = uploadProgress.ChunkNumber + 1;
                            state.Item.Data = Serializer.Serialize(state.Attachment);
                        }

                        // Position is the byte offset sent so far, so once it equals the file size
                        // the file is done.
                        file.BytesUploaded = uploadProgress.Position;
                        // refresh folder uploaded data
                        if(file.FolderGuid != null) {
                            FolderFileProgress folderFileProgress = null;
                            try {
                                // Progress is tracked per file within a folder, so the folder
                                // total is the sum over all its files, not this file's position.
                                // A file enters the list with its first progress; the folder's
                                // size is the sum of the lengths of the folder's files.
                                folderFileProgress = FolderProgress.ListFolderFilesProgress.FirstOrDefault(folderFile => folderFile.FolderGuid == attachment.FolderGuid && folderFile.FolderFileGuid == attachment.AttachmentGuid);
                                if(folderFileProgress == null) {
                                    // FolderSize is the total of FileLength over the folder's
                                    // files. For files of 100 and 300 bytes, it is 400.
                                    folderFileProgress = new FolderFileProgress { FolderGuid = attachment.FolderGuid.Value, FolderName = attachment.FolderName, FolderFileGuid = attachment.AttachmentGuid, FolderFilePath = attachment.SourceFileFullPath, FolderSize = attachment.FolderFilesAttachment.Sum(folderFile => folderFile.FileLength) };
                                    FolderProgress.ListFolderFilesProgress.Add(folderFileProgress);
                                }
                                if(folderFileProgress != null) {
                                    folderFileProgress.BytesUploaded = file.BytesUploaded;
                                    // - update collection data
                                    var folderSize = FolderProgress.ListFolderFilesProgress.Where(folderFile => folderFile.FolderGuid == attachment.FolderGuid).ToList().Sum(folderFile => folderFile.BytesUploaded);
                                    DisplayUpdater.UpdateProgress(file.FolderGuid.Value, folderSize);

                                    if(folderSize == folderFileProgress.FolderSize) {
                                        lock(App.CurrentApp.ViewModel.Files) {
                                            App.CurrentApp.ViewModel.Files.Remove(file);
                                        }
                                        // show complete ballon
                                        var completeBalloon = App.CurrentApp.NotifyIcon.FindResource("CompleteBalloon") as System.Windows.Controls.UserControl;
                                        // The last path segment names the folder, so a FolderName
                                        // of "C:\x\Reports" shows as "Reports".
                                        completeBalloon.DataContext = String.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.QueueMonitor.CompletedUploading], folderFileProgress.FolderName.Split(Path.DirectorySeparatorChar).LastOrDefault());
                                        App.CurrentApp.NotifyIcon.ShowCustomBalloon(completeBalloon, PopupAnimation.Fade, 3000);
                                    }
                                }
                            }
                            catch(Exception ex) {
                                logger.Error(ex, "Error during evulating of folder upload progress.");
                            }
                        }
                        else {
                            // A file outside a folder reports its own byte count under its own
                            // guid.
                            DisplayUpdater.UpdateProgress(file.AttachmentGuid, file.BytesUploaded);

                            if(file.BytesUploaded == file.Size) {
                                // remove it from the list when its sent
                                try {
                                    // Runs as soon as the last byte is reported. The removal after
                                    // the awaited upload below then finds the row already gone.
                                    App.CurrentApp.ViewModel.Files.Remove(file);
                                    var completeBalloon = App.CurrentApp.NotifyIcon.FindResource("CompleteBalloon") as System.Windows.Controls.UserControl;
                                    completeBalloon.DataContext = String.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.QueueMonitor.CompletedUploading], file.DisplayName);
                                    App.CurrentApp.NotifyIcon.ShowCustomBalloon(completeBalloon, PopupAnimation.Fade, 3000);
                                }
                                catch(Exception ex) {
                                    logger.Error(ex, "Error when showing complete ballon for attachment");
                                }
                            }
                        }
                    });
                };

                // The upload is started before the first-message balloon is shown, so the balloon
                // does not hold it up. The task is awaited afterwards.
                var uploadTask = attachUploader.Upload(client, attachment.MessageGuid, new List<SecMsgAttachment> { attachment }, token);
                if(firstNotificationDisplayed == false) {
                    string msg = SecMsgResources.Instance.GetString(SecMsgAddinResourceKey.QueueMonitor.FirstMessage);
                    App.CurrentApp.NotifyIcon.Dispatcher.Invoke(() => {
                        var firstNotificationBalloon = App.CurrentApp.NotifyIcon.FindResource("FirstBalloon") as System.Windows.Controls.UserControl;
                        firstNotificationBalloon.DataContext = msg;
                        App.CurrentApp.NotifyIcon.ShowCustomBalloon(firstNotificationBalloon, PopupAnimation.Fade, 3000);
                    });
                    // Set after the balloon is shown, so later uploads skip this block.
                    firstNotificationDisplayed = true;
                }
                await uploadTask;
                // remove it from the list when its sent; a folder's row goes when the whole folder is
                App.CurrentApp.NotifyIcon.Dispatcher.Invoke(() => {
                    // A folder's row is removed only by the progress handler, once the whole
                    // folder total is reached.
                    if(attachment.FolderGuid == null)
                        App.CurrentApp.ViewModel.Files.Remove(file);
                    if(attachment.IsTemporaryFile) {
                        try {
                            logger.Info("Deleting " + attachment.SourceFileFullPath + " because it's marked temporary.");
                            File.Delete(attachment.SourceFileFullPath);
                            var directory = Path.GetDirectoryName(attachment.SourceFileFullPath);
                            // The directory is removed only if it has no files and no
                            // subdirectories, and the delete is non-recursive. A shared temp
                            // folder with other content is therefore kept.
                            if(Directory.GetFiles(directory).Length == 0 && Directory.GetDirectories(directory).Length == 0) {
                                logger.Info("Deleting " + directory + " because it's empty.");
                                Directory.Delete(directory, recursive: false);
                            }
                        }
                        catch(System.Exception ex) {
                            logger.Error(ex, "Couldn't delete temp file.");
                        }
                    }
                });
            }
            catch(SecureMessagingServicesException) {
                throw;
            }
            catch(Exception e) {
                // When Contains finds an OperationCanceledException in e, and the user canceled
                // the row, a DeleteAttachment request is sent. Its task is not awaited, and the
                // original exception is still rethrown.
                if(e.Contains<OperationCanceledException>()) {
                    // remove attachment from to be uploaded
                    if(file.AttachmentStatus == AttachmentStatusEnum.UploadCanceled) {
                        client.ExecuteTaskAsync(new DeleteAttachment() { AttachmentGuid = file.AttachmentGuid }, method: Method.DELETE);
                    }
                }
                throw;
            }
        }
    }

    public static class DisplayUpdater {
        /// <summary>
        /// Producer-consumer queue: upload progress handlers add (guid, position) pairs, and the
        /// loop started by Run takes them in order.
        /// </summary>
        private static System.Collections.Concurrent.BlockingCollection<Tuple<Guid, long>> updates = new System.Collections.Concurrent.BlockingCollection<Tuple<Guid, long>>();
        /// <summary>
        /// MinValue makes the five-second check pass until the first failure happens.
        /// </summary>
        private static DateTime lastFailure = DateTime.MinValue;

        public static void UpdateProgress(Guid fileGuid, long position) {
            // Only queues the update. Nothing is displayed until Run's loop takes it.
            updates.Add(Tuple.Create<Guid, long>(fileGuid, position));
        }

        public static void Run(CancellationToken token) {
            Task.Factory.StartNew(() => {
                while(true) {
                    token.ThrowIfCancellationRequested();
                    // Blocks until an update arrives. If the token is canceled while waiting, it
                    // throws and the loop ends.
                    var file = updates.Take(token);
                    // For five seconds after a failed ShowProgress, updates are taken and dropped,
                    // not retried. After a failure at 10:00:00, an update at 10:00:03 is discarded
                    // and one at 10:00:06 is shown.
                    if((DateTime.Now.Subtract(lastFailure) < TimeSpan.FromSeconds(5))) {
                        continue;
                    }
                    try {
                        App.Queues.ShowProgress(file.Item1, file.Item2);
                    }
                    catch {
                        lastFailure = DateTime.Now;
                    }
                }
            }, token);
        }
    }
}
