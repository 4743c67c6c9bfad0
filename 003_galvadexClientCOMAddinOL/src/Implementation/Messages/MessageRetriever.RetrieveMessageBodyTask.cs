/*
 * Fetches a secure message's body from the messaging service and applies the result to the Outlook
 * mail item and the toolbar view model. RetrieveMessageBodyTask first awaits RetrieveMessageBody,
 * throws on service error 907, prepares extensions, runs the reply-to-notification check and
 * records the conversation. Only after that does it start five concurrent tasks: tracking refresh,
 * a UI-thread view update, mail-item updates, e-signature fetching and folder fetching. All five
 * share this.message and the response, and the method completes once every one of them has
 * finished. The two fields decide whether, and up to what file size, attachments are saved into
 * Outlook automatically.
 */
using Newtonsoft.Json;
using NLog;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using ms = SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Requests;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using torvelia.Client.Extensions;
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.Client.COMAddin.OL.Implementation.Features;
using galvadex.Client.COMAddin.OL.Implementation.Sessions;
using galvadex.Client.COMAddin.OL.Implementation.SecureAttachments;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Properties;
using SecMsg.Common;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Other;
using SecMsg.Serialization;
using ServiceModel.ServiceErrorsV2;
using AddressResolutionmct = galvadex.Client.COMAddin.OL.Implementation.AddressResolution;
using galvadex.Client.COMAddin.OL.Implementation.Messages.Participants;
using AddressResolution;
using GlobalInstances.Models.UserFilseystem;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public partial class MessageRetriever
    {
        /// <summary>
        /// When true and the message is not recalled, the mail-item task saves attachments from the
        /// response into Outlook.
        /// </summary>
        private bool autoRetrieveAttachments;

        /// <summary>
        /// Compared with each attachment's FileSize; when null, the lifted comparison yields false,
        /// so no size limit applies.
        /// </summary>
        private int? autoRetrieveAttachmentsSize;

        /// <summary>
        /// Resumes the given Outlook transaction before retrieving. An exception from the retrieval
        /// or from the 907 check propagates before any of the five tasks is started.
        /// </summary>
        public async Task RetrieveMessageBodyTask(string msgGuid, SecMsg.ClientLib.Sessions.ISecureMessagingClientSession session, string mailItemEntryId, string transaction, ISecureConversations secureConversations)
        {
            SecureMessaging.Messaging.API.ServiceModel.Services.GetMessageResponse gmr = null;

            OutlookTransaction.Continue(transaction);

            gmr = (await this.RetrieveMessageBody(msgGuid, session, this.message, this.password, this.token, true)).Response;

            int errCode = 0;

            // A missing or non-numeric code fails TryParse and leaves errCode at 0, so nothing
            // happens. For example, "907" throws, while "12" is only logged and processing
            // continues.
            if (int.TryParse(gmr?.ResponseStatus?.ErrorCode ?? "", out errCode) && errCode > 0)
            {
                if (errCode == 907)
                {
                    throw new SecureMessagingServicesException(gmr.ResponseStatus, gmr);
                }
                else
                {
                    logger.Info($"Retrieve returned {errCode}.");
                }
            }

            // Called before the attachments' Extensions are read by the signature and folder tasks
            // below.
            this.PrepareExtensions(gmr, this.message);

            // The resolver is created for the host's major version, and the resolved sender
            // address feeds the notification-reply check.
            galvadex.Client.COMAddin.OL.Implementation.AddressResolution.ResolvedAddress resolvedAddr = galvadex.Client.COMAddin.OL.Implementation.AddressResolution.AddressResolver.CreateInstance(
                AddinModule.CurrentInstance.HostMajorVersion
                ).Resolve(mailItem.SenderEmailAddress);

            logger.Info("Checking if message is a reply to notification.");

            // If TestMessage throws, the following log line and all later steps are skipped.
            ReplyToNotificationDetection.TestMessage(resolvedAddr, gmr, this.message, this.message.Binding as SecureAccountBinding);

            logger.Info("Message is not a reply to notification.");

            this.message.ConversationGuid = gmr.ConversationGuid;

            // Attachments are split by type so that the signature and folder tasks each request
            // only their own items.
            var esigs = gmr.Attachments
                .Where(a => a.Type.EnumEquals(SecureMessaging.Messaging.API.ServiceModel.Enumerations.AttachmentTypeEnum.Esignature)).ToList();

            var folders = gmr.Attachments
                .Where(a => a.Type.EnumEquals(SecureMessaging.Messaging.API.ServiceModel.Enumerations.AttachmentTypeEnum.Folder)).ToList();

            // The tasks run concurrently and all write to this.message. WhenAll at the end waits
            // for every one of them.
            var tasks = new Task[5];

            tasks[0] = this.refreshTracking(transaction, msgGuid, session, this.message, trkr, participantsLoaded, token);
            tasks[1] = AddinModule.CurrentInstance.Runner.RunInUIThread(this.UpdateMessageViewInUi);
            tasks[2] = AddinModule.CurrentInstance.Runner.Run<Outlook._MailItem>(mi =>
            {
                this.token.ThrowIfCancellationRequested();

                if (gmr != null)
                {
                    // Body format defaults to 0 and status to Sent before the response strings are
                    // parsed.
                    ms.MessageBodyFormatEnum bodyFormat = 0;

                    EnumConverter.EnumTryParse(gmr.BodyFormat, out bodyFormat);

                    ms.MessageStatusEnum status = ms.MessageStatusEnum.Sent;

                    EnumConverter.EnumTryParse(gmr.Status, out status);

                    this.message.Details.BodyFormat = bodyFormat;

                    // Dates are converted to local time for display; optional dates that are null
                    // stay null.
                    this.message.TrackingInfo.DateCreated = gmr.Date.ToLocalTime();
                    this.message.TrackingInfo.ExpiryDate = gmr.ExpiryDate?.ToLocalTime();
                    this.message.TrackingInfo.ArchiveDate = gmr.LastArchiveDate?.ToLocalTime();
                    this.message.TrackingInfo.RetentionDate = gmr.RetentionDate?.ToLocalTime();
                    this.message.TrackingInfo.MessageId = gmr.Guid.ToString();

                    ProductTypeUtils.SetMessageTrackingInfoMethodAndHeaderTitleBasedOnMessageProductType(this.message);

                    this.message.TrackingInfo.StatusEnum = status;
                }

                // Recall is detected by comparing the tracking status text with the converted
                // Recalled status string.
                this.message.IsRecalled = this.message.TrackingInfo.Status == torvelia.Client.ToolbarUi.Resources.UniversalConverter.ConvertToString(ms.MessageStatusEnum.Recalled);

                // For a recalled message, every regular, e-signature and folder attachment is
                // flagged as recalled, and auto-retrieval is skipped.
                if (this.message.IsRecalled)
                {
                    foreach (MailAttachment a in this.message.Attachments)
                    {
                        a.IsRecalled = this.message.IsRecalled;
                    }

                    foreach (torvelia.Client.ToolbarUi.ViewModels.ESignatureAttachmentViewModel a in this.message.ESignatureDocuments)
                    {
                        ((MailAttachment)a).IsRecalled = this.message.IsRecalled;
                    }

                    foreach (torvelia.Client.ToolbarUi.ViewModels.FolderAttachmentViewModel a in this.message.Folders)
                    {
                        ((MailAttachment)a).IsRecalled = this.message.IsRecalled;
                    }
                }
                else if (gmr != null && this.autoRetrieveAttachments)
                {
                    foreach (AttachmentSummary aSum in gmr.Attachments)
                    {
                        // Because this is a break, the whole loop stops, so attachments listed
                        // after the first Deleted one are not auto-retrieved either.
                        if (aSum.Status == "Deleted")
                        {
                            logger.Trace("Attachment status is 'Deleted', not auto-retrieving.");

                            break;
                        }

                        long fSize = aSum.FileSize;

                        // For example, with a limit of 1000, a FileSize of 2000 is skipped, while
                        // 500 passes; with no limit, every size passes. Names already present
                        // among the Outlook attachments are also skipped.
                        if (!(fSize > autoRetrieveAttachmentsSize) && !olAttachmentNames.Contains(aSum.FileName))
                        {
                            MailAttachment mAtt = this.message.Attachments.FirstOrDefault((avm) => avm.AttachmentGuid == aSum.Guid);

                            // Only attachments that are neither downloading nor already downloaded
                            // are saved, which avoids starting a second save for the same
                            // attachment.
                            if (mAtt != null && !mAtt.IsDownloading)
                            {
                                if (!mAtt.IsDownloaded)
                                {
                                    SaveInOutlookCommand saveCmd = new SaveInOutlookCommand(this.message, mAtt);

                                    // A failing save is logged, and the loop continues with the
                                    // next attachment.
                                    try
                                    {
                                        saveCmd.Execute(null);
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error(e, "Auto-Retrieve attachments failed.");
                                    }
                                }
                            }
                        }
                    }
                }

                // Once a body has arrived, the message is no longer retrievable; without a
                // response, it stays retrievable unless recalled.
                if (gmr != null)
                {
                    this.message.IsRetrievable = false;
                }
                else
                {
                    this.message.IsRetrievable = !this.message.IsRecalled;
                }

                this.message.TrackingInfo.ShowTracking = true;

                // The mail item's own e2m data is tried first; the notification body is used as a
                // fallback only when storing in Outlook is allowed.
                CE2mItem e2mItem = COlState.GetE2MItem(mailItem, false);

                if (e2mItem == null && (this.message.IsStoreInOlAllowed))
                {
                    // The second argument is true unless IsNotificationHtml is explicitly false,
                    // so a null value is treated as HTML.
                    e2mItem = COlState.GetE2MItem(this.message.NotificationBody, !(this.message.IsNotificationHtml == false));
                }

                if (e2mItem != null)
                {
                    // save info to e2m...

                    this.message.SaveInfoToE2m(e2mItem);
                }

                if (this.message.IsRecalled)
                {
                    this.message.ParticipantsChanged();
                }

                COlUtils.UpdateEmail2Categories(mailItem);

                // The body update runs last in this task, after the e2m info and categories have
                // been updated.
                MessageRetriever.UpdateBody(mailItem, message, e2mItem, gmr);
            }, mailItem);
            tasks[3] = Task.Run(async () =>
            {
                // Requests all e-signature attachments of the message in one call, with empty
                // Includes.
                var esignatures = await session.Client.GetSignaturesAsync(new GetSignaturesRequest
                {
                    Guid = msgGuid,
                    Items = esigs
                    .Select(a => new GetAttachmentRequest()
                    {
                    Includes = "",
                    Guid = a.Guid
                    }).ToArray()
                });

                var extensions = esigs.Select(x => x.Extensions.OfType<EsignatureExtension<ESignatureDocumentModel>>().FirstOrDefault());

                // Each response entry is paired with the extension at the same index, so the
                // response order must match the order of esigs. The extensions query is
                // re-enumerated by every ElementAt call.
                var docs = esignatures.Response
                .Select((x, i) => new KeyValuePair<ESignatureDocumentModel, EsignSigning>(x.Document, ESigManager.ConvertListToObject(x.Data, extensions.ElementAt(i).getType()))).ToList();

                // Replaces the whole e-signature document list with new view models.
                message.ESignatureDocuments = docs.Select(e => new torvelia.Client.ToolbarUi.ViewModels.ESignatureAttachmentViewModel(e.Key, e.Value)).ToList();
            });
            tasks[4] = Task.Run(async () =>
            {
                // One extension per folder attachment, null where none of type TFidelityExtension
                // is attached.
                var extension = folders.Select(x => x.Extensions.OfType<TFidelityExtension>().FirstOrDefault());

                var folderResponse = await session.Client.GetFoldersAsync(new GetFolderRequest()
                {
                    Guid = msgGuid,
                    Items = folders.Select(x => new GetAttachmentRequest
                    {
                        Includes = "",
                        Guid = x.Guid
                    }).ToArray()
                });

                // As with signatures, folder responses are matched to extensions by position.
                var docs = folderResponse.Response.Select((x, i) => 
                {
                    NuoTemplateRequest folder = null;
                    // Only an extension that is a NuoTemplateRequest is kept; any other type, or
                    // null, leaves the folder template null.
                    switch (extension.ElementAt(i))
                    {
                        case NuoTemplateRequest tFolder:
                        {
                            folder = tFolder;
                            break;
                        }
                        default: break;
                    }
                    return new KeyValuePair<ESignatureFolderModel, NuoTemplateRequest>(x.Document, folder);
                }).ToList();

                // Replaces the whole folder list with new view models.
                message.Folders = docs.Select(f => new torvelia.Client.ToolbarUi.ViewModels.FolderAttachmentViewModel(f.Key, f.Value)).ToList(); ;
            });

            await Task.WhenAll(tasks);
        }
    }
}
