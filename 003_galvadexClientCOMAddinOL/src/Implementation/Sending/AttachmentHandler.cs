/*
 * Turns a message's attachments into upload records, passes them through a chunked uploader and
 * then writes one serialized upload command per attachment to the add-in's attachment queue.
 * UploadAttachments builds one SecMsgAttachment per MailAttachment, gives each folder upload a
 * light copy of the whole batch, calls UploadAsync and only then marks the source attachments
 * Attached. UploadAsync checks its inputs, calls the uploader (in batches when a folder guid is
 * given), starts the queue handler and enqueues the commands. CreateRootFolder is a separate
 * request that returns the guid the service assigns to a new root folder. The shared state used
 * comes from AddinModule: the queues and the preferences.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs.Pages;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using NLog;
using RestSharp;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Attachments;
using SecMsg.ClientLib.Attachments.Queue;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Common.Serialization;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
namespace galvadex.Client.COMAddin.OL.Implementation.Sending
{
    public class AttachmentHandler
    {
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
        private readonly bool useAsync;
        private readonly long asyncThreshold;

        public AttachmentHandler(bool useAsync, long asyncThreshold)
        {
            this.useAsync = useAsync;
            this.asyncThreshold = asyncThreshold;
        }

        /// <summary>
        /// Every attachment passed in is processed: callers pass only the ones they just added,
        /// which carry the status their list shows (New, Ready, Pending, Attached). They are
        /// marked Attached once queueing finishes.
        /// </summary>
        public async Task UploadAttachments(SecureMessagingClient client,
            IAccountBinding binding,
            Guid messageGuid,
            IEnumerable<MailAttachment> attachments,
            ProgressPage progressPage,
            bool forceAsync = false, bool deleteAfterwards = false,
            Guid? folderGuid = null)
        {
            PerformanceLogging pl = new PerformanceLogging();
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // The list is built once, so the objects that become uploads are the same objects
            // marked Attached later. The type check tries e-signature before folder-file, and any
            // other attachment becomes File. The binding is cast to SecureAccountBinding for
            // BindingKey, so a binding of another type throws InvalidCastException when ToList
            // runs. PreCreateAction, when invoked, copies the upload's AttachmentGuid back onto
            // the view model.
            var viableAttachments = attachments.ToList();

            // Each attachment becomes one SecMsgAttachment. Its FileLength is read from the
            // file on disk at this point, so a missing file throws before any upload begins.
            var uploads = viableAttachments
                .Select(a => new
                {
                    attachument = a,
                    fn = a.FullPath
                }).Select(a => new
                {
                    a.attachument,
                    fi = new System.IO.FileInfo(a.fn)
                })
                .Select(a => new
                {
                    a,
                    attType =       a.attachument is ESignatureAttachmentViewModel ? AttachmentTypeEnum.EsignDocument :
                                    a.attachument is FolderFileAttachmentViewModel ? AttachmentTypeEnum.FolderFiles :
                                    AttachmentTypeEnum.File
                })
                .Select(a => new SecMsgAttachment(a.a.fi.FullName)
                {
                    BindingKey = ((galvadex.Client.COMAddin.OL.Implementation.Accounts.SecureAccountBinding)binding).GetKey(),
                    MessageGuid = messageGuid,
                    FileLength = a.a.fi.Length,
                    AttachmentType = a.attType,
                    Deadline = a.a.attachument.Deadline,
                    PreCreateAction = sma => { a.a.attachument.AttachmentGuid = sma.AttachmentGuid; },
                    IsTemporaryFile = deleteAfterwards,
                    FolderGuid = folderGuid,
                    FolderName = a.a.attachument is FolderFileAttachmentViewModel
                                    ? ((FolderFileAttachmentViewModel)a.a.attachument).FolderName
                                    : ""
                })
                .ToList();

            // Every upload gets FolderGuid = folderGuid, so when folderGuid has a value all
            // uploads match, and when it is null none do. Each match gets a fresh list of copies
            // of every upload, itself included: 3 folder files give 3 lists of 3 entries. The
            // copies carry only name, message, type, folder and length.
            uploads
                .Where(upload => upload.FolderGuid == folderGuid && folderGuid.HasValue)
                .ToList()
                .ForEach(upload =>
                {
                    // Populate missing folder files in uploads list at FolderFilesAttachment
                    upload.FolderFilesAttachment = uploads.Select(u => new SecMsgAttachment
                    {
                        FileName = u.FileName,
                        MessageGuid = messageGuid,
                        AttachmentType = u.AttachmentType,
                        FolderGuid = u.FolderGuid,
                        FolderFilesAttachment = null,
                        FolderName = u.FolderName,
                        FileLength = u.FileLength
                    }).ToList();

                });



            // Empty only when the caller passed no attachments; then nothing is uploaded and no
            // status changes.
            if (!uploads.Any())
            {
                logger.Debug("No new attachments/e-sig docs to upload.");
                pl.WriteLog(new MethodsPerformanceLogModel()
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return;
            }
            // UploadAsync can also return without queueing when the client has no base URL; that
            // path still reaches the status change below.
            await UploadAsync(client, uploads, folderGuid);
            // Statuses change only after UploadAsync returns. If it throws, the attachments keep
            // the status they had.
            viableAttachments.ForEach(a => a.AttachmentStatus = AttachmentStatusEnum.Attached);

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Sends one CreateRootFolder request with the attachment's display name and size, checks
        /// the response status and returns the folder guid from the response.
        /// </summary>
        public async Task<Guid> CreateRootFolder(SecureMessagingClient client, IAccountBinding binding, Guid messageGuid, MailAttachment attachment)
        {
            var response = await client.ExecuteTaskAsync(new CreateRootFolder()
            {
                MessageGuid = messageGuid,
                Name = attachment.DisplayName,
                Size = (int)attachment.Size
            });
            // Runs before FolderGuid is read, so an error status surfaces as an exception rather
            // than as a returned guid.
            SecMsg.ClientLib.SecureMessagingRestClient.ThrowIfErrors(response.Response.ResponseStatus);
            return response.Response.FolderGuid;
        }

        /// <summary>
        /// Its guard clauses only log and return, so a caller cannot tell an early exit from a
        /// completed one.
        /// </summary>
        private async Task UploadAsync(SecureMessagingClient client,
            IEnumerable<SecMsgAttachment> uploads, Guid? folderGuid = null)
        {
            PerformanceLogging pl = new PerformanceLogging();
            logger.Trace("Using Async upload. Adding to the queue");
            // Fetched before the guards, so the queue reference must exist even on paths that
            // return early.
            var q = AddinModule.CurrentInstance.AttachmentQueues;
            // The null-conditional turns a null sequence into a null list, which the first guard
            // logs.
            var uploadsList = uploads?.ToList();
            if (uploadsList == null)
            {
                logger.Error("uploads is null.");
                pl.WriteLog(new MethodsPerformanceLogModel()
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return;
            }
            if (!uploadsList.Any())
            {
                logger.Warn("uploads is empty.");
                pl.WriteLog(new MethodsPerformanceLogModel()
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return;
            }
            // A null client also lands here, because client?.BaseUrl is then null.
            if (client?.BaseUrl == null)
            {
                logger.Error("Client has no BASE URL. Portal settings issue. Cannot continue.");
                pl.WriteLog(new MethodsPerformanceLogModel()
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
                return;
            }

            var chunker = new ChunkedAttachmentUploader();
            try
            {
                if (folderGuid.HasValue)
                {
                    // Batch size for folder uploads. It defaults to 100, and the preference
                    // overrides it only when it parses as an integer above zero. "abc", "0" or
                    // "-5" fall back to 100.
                    int folderFilesCountAtOnce = 100;
                    string folderFilesCountInPreCreateAttachments = AddinModule.Preferences.FolderFilesCountInPreCreateAttachments;
                    if (!string.IsNullOrEmpty(folderFilesCountInPreCreateAttachments))
                    {
                        if (!int.TryParse(folderFilesCountInPreCreateAttachments, out folderFilesCountAtOnce) || folderFilesCountAtOnce <= 0)
                        {
                            folderFilesCountAtOnce = 100;
                        }
                    }
                    // The loop steps by the batch size. With 250 files and a size of 100, i takes
                    // the values 0, 100 and 200, and the batches hold 100, 100 and 50 files.
                    for (int i = 0; i < uploadsList.Count; i = i + folderFilesCountAtOnce)
                    {
                        var uploadsListFolderFiles = uploadsList.Skip(i).Take(folderFilesCountAtOnce).ToList();
                        // The message guid comes from the first upload. Every upload built by
                        // UploadAttachments carries the same messageGuid. Batches are awaited one
                        // after another, and none can be cancelled.
                        await chunker.Upload(client, uploadsList.First().MessageGuid, uploadsListFolderFiles, CancellationToken.None, true, false, folderGuid);
                    }
                }
                else
                {
                    // Without a folder, all uploads go in a single call.
                    await chunker.Upload(client, uploadsList.First().MessageGuid, uploadsList, CancellationToken.None, true, false, folderGuid);
                }
            }
            catch (SecureMessagingServicesException exc)
            {
                // Only error code 59 on a PreCreateAttachmentsResponse is shown to the user as a
                // restricted-file warning; any other service exception is passed to the caller,
                // and nothing is queued.
                if (exc.Data is PreCreateAttachmentsResponse && ((PreCreateAttachmentsResponse)exc.Data).ResponseStatus.ErrorCode == "59")
                {
                    // After the warning, execution continues to the queueing code below.
                    ToolbarMessage.ShowOk(exc.Response.Message, SecMsgResources.Instance[SecMsgResourceKey.Pellemex.RESTRICTED_FILE_TITLE]);
                }
                else
                {
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
            }

            // The projection is lazy, so each record is serialized inside the foreach below, after
            // the uploader calls and the delay. AttachmentGuid and the serialized data are
            // therefore read at that point.
            var items = uploadsList.Select(u => new AttachmentQueueMessageData()
            {
                AttachmentGuid = u.AttachmentGuid,
                UploadFile = new UploadFileData()
                {
                    SessionToken = client.SessionToken,
                    ServiceUri = client.BaseUrl.AbsoluteUri,
                    Data = Serializer.Serialize(u)
                }
            });

            // The code waits a fixed two seconds after starting the launcher before writing any
            // command; it makes no readiness check.
            QueueHandlerLauncher.Start(true);
            await Task.Delay(TimeSpan.FromSeconds(2));
            foreach (var item in items)
            {
                logger.Info("Sending attachment {0} to Queue Monitor.", item.AttachmentGuid);
                var qm = new ClientServiceCommand()
                {
                    UploadFile = item
                };
                // Each attachment goes to the queue as its own ClientServiceCommand, so a failure
                // partway through leaves earlier items already written.
                q.Queue.WriteObject(qm, true);
            }

            // Reached only when the guards pass and no exception other than the restricted-file
            // case was raised.
            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }
    }
}
