/*
 * Prepares a secure message view model for retrieval and fetches its body, tracking and attachment
 * state through the message's session. CheckMessageHeader marks the message's modules as
 * processing and fills its participants, either from a cached session notification or from the
 * Outlook mail item. RetrieveMessageBody asks the session for the body; an error code of 79 is
 * turned into a locally rendered information body by HandleRetrieveMessageStatus for expired,
 * recalled, shredded or deleted messages. Tracking is fetched page by page and merged into the
 * first page, and RetrieveTrackingAndAttachments pairs it with an upload-progress lookup for
 * attachments still in progress. View model updates from async code go through the add-in runner's
 * UI thread.
 */
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Utilities;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using System.Windows.Media;
using NLog;
using ServiceStack;
using SecureMessaging.Messaging.API.ServiceModel.Requests.Messages;
using Action = SecureMessaging.Messaging.API.ServiceModel.Requests.Messages.Action;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public partial class MessageRetriever
    {
        /// <summary>
        /// Shared by RetrieveTracking and RetrieveSignatures; RetrieveSignatures assigns it from
        /// the session only while it is null and reuses it afterwards, while RetrieveTracking reads
        /// it without assigning it.
        /// </summary>
        private SecureMessagingClient client;

        /// <summary>
        /// Check the message header and prepare the message for retrieval.
        /// </summary>
        /// <returns>
        /// The message guid.
        /// </returns>
        public Guid CheckMessageHeader(SecureMessageViewModel message, string password = null, CancellationToken token = default(CancellationToken))
        {
            // The header is marked Populated before the basic-message check, so a basic message
            // also reports its header as done.
            message.HeaderState = SecureMessageModuleState.Populated;

            var msgGuid = message.MessageGuid;
            // A missing PenInfo counts as basic: the guid is returned without changing any other
            // module state or loading participants.
            if (message.PenInfo == null || message.PenInfo.IsBasic)
            {
                logger.Warn("Not retrieving message. Message is basic.");
                return msgGuid;
            }

            if (token == default) token = CancellationToken.None;

            logger.Info("Header is good.");
            message.IsDetailsExpanded = true;
            // Every detail module is set to Processing here; RetrieveTrackingAndAttachments later
            // moves files, e-signature documents and folders back to Populated when it finds
            // pending items.
            message.State = PelleMexState.MessageRetrieved;
            message.TrackingState = SecureMessageModuleState.Processing;
            message.SecureFilesState = SecureMessageModuleState.Processing;
            message.EsigDocumentsState = SecureMessageModuleState.Processing;
            message.FoldersState = SecureMessageModuleState.Processing;
            message.OverviewState = SecureMessageModuleState.Processing;
            message.SecurePoliciesState = SecureMessageModuleState.Processing;
            message.Token = token;
            message.TrackingInfo.ShowTracking = true;

            var binding = message.Binding;
            // The session can be null, in which case the cache lookup is skipped and participants
            // come from the mail item.
            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);

            // Stays true unless a cached notification exists and has at least one participant; an
            // empty participant list still falls back to the mail item.
            bool toCreate = true;

            if (session != null)
            {
                var notification = session.GetNotificationByMessageGuid(msgGuid);
                if (notification != null && notification.Participants.Any())
                {
                    toCreate = false;
                    foreach (var participant in notification.Participants)
                    {
                        message.Participants.Add(new PelleMexParticipant()
                        {
                            EmailAddress = participant.EmailAddress ?? string.Empty,
                            Name = participant.Name ?? string.Empty,
                            RecipientType = participant.ParticipantType,
                            IsTracked = participant.ParticipantType != "FR:"
                        });
                    }

                    // Flags the cache as the participant source and raises the change notification
                    // once, after all participants are added.
                    message.ParticipantsLoadedFromCache = true;
                    message.ParticipantsChanged();
                }
            }

            if (toCreate)
            {
                // The container scopes the COM objects obtained through it, so the mail item is
                // only used inside this block.
                using (var comContainer = new CComContainer())
                {
                    PrepopulateParticipants(message.GetMailItem(comContainer), message);
                }
            }

            return msgGuid;
        }

        /// <summary>
        /// Manages the Retrieval of the message Body.
        /// </summary>
        /// <param name="msgGuid"></param>
        /// <param name="session"></param>
        /// <param name="message"></param>
        /// <param name="password"></param>
        /// <param name="token"></param>
        /// <param name="bypassCache"></param>
        /// <returns></returns>
        private async Task<SecureMessagingClientResult<GetMessageResponse>> RetrieveMessageBody(Guid msgGuid, Session session,
            SecureMessageViewModel message, string password = null, CancellationToken token = default(CancellationToken),
            bool bypassCache = false)
        {
            SecureMessagingClientResult<GetMessageResponse> respResult = null;

            try
            {
                // Opens the message with the optional password; bypassCache is passed through so
                // callers can force a fresh server read.
                respResult = await session.GetMessagePassword(msgGuid, Action.Open, password, token, bypassCache);
                logger.Trace($"Received body for message {msgGuid} with subject {respResult.Response.Subject}");
            }
            catch (SecureMessagingServicesException ex)
            {
                // A missing response or error code is treated as "0", so only an explicit code of
                // 79 is routed to the status handling below.
                if (int.Parse(ex?.Response?.ErrorCode ?? "0") == 79)
                {
                    // The error payload is converted into a GetMessageResponse and a result is
                    // built from it instead of propagating the exception.
                    return HandleRetrieveMessageStatus(ex.GetResponse<GetMessageResponse>(), message, ex);
                }

                // Every other service error, or a code other than 79, propagates to the caller
                // unchanged.
                throw;
            }


            return respResult;
        }

        /// <summary>
        /// Picks the body to show from the status in the error payload; if the status string does
        /// not parse into MessageStatusEnum, the original exception is thrown again.
        /// </summary>
        private SecureMessagingClientResult<GetMessageResponse> HandleRetrieveMessageStatus(
            GetMessageResponse resp,
            SecureMessageViewModel message,
            Exception ex)
        {
            if (!((MessageSummary) resp).Status.EnumTryParse(out MessageStatusEnum status))
            {
                throw ex; // re-throwing exception
            }
            var body = string.Empty;
            // Expired: the template is rendered on the runner with RunAndWait, which blocks until
            // the lambda finishes, so body is set before it is used below.
            if (status == MessageStatusEnum.Expired)
            {
                message.IsExpired = true;
                CComContainer comContainer;
                using (comContainer = new CComContainer())
                {
                    var originalMailItem = message.GetMailItem(comContainer);
                    AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                    {
                        body = StandardInfoTemplate.Apply(
                            originalMailItem, 
                            message, 
                            "expired", 
                            new SolidColorBrush(Color.FromRgb(76, 5, 232)), 
                            SecMsgResources.Instance[
                                SecMsgAddinResourceKey.Message.Expired.MessageExpiredContent]);
                    });
                }
                // The rendered template is used as a format string that receives the expiry date
                // converted to local time; without an expiry date resp.Body keeps whatever the
                // server returned.
                if (((MessageSummary) resp).ExpiryDate != null)
                {
                    resp.Body = string.Format(body, ((MessageSummary) resp).ExpiryDate.Value.ToLocalTime());
                }

                ((MessageSummary) resp).BodyFormat = (MessageBodyFormatEnum.Text).ToString();

                // Returns early, so the plain-text body format set just above applies only to the
                // expired case.
                return new SecureMessagingClientResult<GetMessageResponse>(resp, false, null);
            }
            else if (status == MessageStatusEnum.Recalled)
            {
                // Recalled: the message itself and every attachment, e-signature document and
                // folder are flagged, not just the message.
                message.IsRecalled = true;
                foreach (var attachment in message.Attachments)
                {
                    attachment.IsRecalled = true;
                }

                foreach (var att in message.ESignatureDocuments)
                {
                    att.IsRecalled = true;
                }

                foreach (var att in message.Folders)
                {
                    att.IsRecalled = true;
                }

                using (var comContainer = new CComContainer())
                {
                    var originalMailItem = message.GetMailItem(comContainer);
                    AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                    {
                        // The recall reason from the response is formatted into the localized
                        // recall text before it is rendered.
                        body = StandardInfoTemplate.Apply(
                            originalMailItem,
                            message,
                            "recall",
                            new SolidColorBrush(Color.FromRgb(76, 5, 232)),
                            string.Format(SecMsgResources.Instance[
                                SecMsgAddinResourceKey.Message.Recalled.MessageRecalledContent], resp.RecallReason));
                    });
                    // Assigned after RunAndWait returns, so body already holds the rendered
                    // template.
                    resp.Body = body;
                }
                return new SecureMessagingClientResult<GetMessageResponse>(resp, false, null);
            }
            else if (status == MessageStatusEnum.Shredded)
            {
                // Shredded: only the body is replaced; no flags change on the message, and control
                // falls through to the common return at the end.
                using (var comContainer = new CComContainer())
                {
                    var originalMailItem = message.GetMailItem(comContainer);
                    AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                    {
                        body = StandardInfoTemplate.Apply(
                            originalMailItem,
                            message,
                            "trash-bin",
                            new SolidColorBrush(Color.FromRgb(76, 5, 232)),
                            SecMsgResources.Instance[SecMsgResourceKey.Message.MESSAGE_SHREDDED]);
                    });

                    resp.Body = body;
                }
            }
            else if (int.Parse(resp?.ResponseStatus?.ErrorCode ?? "0") == 79)
            {
                // Any other parsed status still yields a body when the response itself carries
                // error code 79; it is rendered in red with the server's message, or "Deleted.."
                // if none is given.
                using (var comContainer = new CComContainer())
                {
                    var originalMailItem = message.GetMailItem(comContainer);
                    AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                    {
                        body = StandardInfoTemplate.Apply(
                            originalMailItem,
                            message,
                            "caution",
                            new SolidColorBrush(Color.FromRgb(255, 44, 44)),
                            resp?.ResponseStatus?.Message ?? "Deleted..");
                    });

                    resp.Body = body;

                }

            }
            else
            {
                // Parsed statuses that match none of the cases above rethrow the caught exception.
                throw ex; // re-throwing exception
            }

            // Shared return for the shredded and error-79 branches; the expired and recalled
            // branches return earlier.
            return new SecureMessagingClientResult<GetMessageResponse>(resp, false, null);
        }

        // Retrieve tracking information and other message specific state, such as e-Signatures, etc.
        #region RetrieveTracking
        public async Task UpdateTracking(SecureMessageViewModel message, bool bypassCache = false)
        {
            // Prefers the PenInfo binding and falls back to the message's own binding; both being
            // null stops the update.
            var binding = message?.PenInfo?.Binding ?? message.Binding;
            if (binding == null)
            {
                logger.Warn("Message without PenInfo/Binding as argument. Cannot update tracking.");
                return;
            }
            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);

            // Waits one second before querying tracking; RetrieveTrackingAndAttachments does the
            // same.
            await Task.Delay(TimeSpan.FromSeconds(1));
            // Uses whatever client the client field already holds; the session passed here is not
            // used by RetrieveTracking.
            var trkr = await this.RetrieveTracking(message.MessageGuid, session, message, bypassCache);

            // A null result or a null Results list leaves the tracking display unchanged.
            if (trkr != null && trkr.Response.Results != null)
            {
                await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                {
                    // By populating the MessageTrackingInfo, this will get updated to the Object Model
                    this.PopulateTrackingInfo(message, trkr.Response.Results);
                    message.ParticipantsChanged();

                    // Update the cache if needed. 
                    if (trkr.FromCache)
                    {
                        // A cached result triggers a second pass with bypassCache set; the call is
                        // not awaited, so the fresh data repopulates tracking later in the
                        // background.
                        this.UpdateTracking(message, true);
                    }
                });
            }
        }

        /// <summary>
        /// Requests tracking pages until the server reports none left, then folds all results into
        /// the first page and returns it.
        /// </summary>
        private async Task<SecureMessagingClientResult<SearchTrackingPagedResponse>> RetrieveTracking(Guid msgGuid, Session session, SecureMessageViewModel message, bool bypassCache, CancellationToken token = default)
        {
            var pages = new List<SecureMessagingClientResult<SearchTrackingPagedResponse>>();
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            // Starts at 1 so the loop always runs at least once, even before the page count is
            // known.
            int pagesLeft = 1; // start loop condition

            // The first request sends no page number; later requests send the page after the one
            // just received.
            int? page = null;
            while (pagesLeft > 0)
            {
                // grab a page
                var searchResult = await client.ExecuteTaskAsync<SearchTrackingPagedResponse>(
                    new SearchMessageTracking()
                    {
                        Filter = new MessageTrackingFilter()
                        {
                            MessageGuids = new List<Guid> { msgGuid }
                        },
                        Page = page
                    }, token: token, bypassCache: bypassCache);

                // Example: TotalPages 3 and CurrentPage 1 give pagesLeft 2 and next page 2; at
                // CurrentPage 3 pagesLeft becomes 0 and the loop ends.
                pagesLeft = searchResult.Response.TotalPages - searchResult.Response.CurrentPage;
                page = searchResult.Response.CurrentPage + 1;

                pages.Add(searchResult);
            }

            sw.Stop();
            logger.Info($"SearchMessageTracking retrieved MessageGuid: '{msgGuid}' in {sw.ElapsedMilliseconds} ms.");

            logger.Debug("Retrieved tracking information. Updating pellemex.");

            // Just Add the remaining pages and return only the first page
            for (int p = 1; p < pages.Count; p++)
            {
                // Appends in page order into the first page's Results list, so the first result
                // object is modified and holds every row.
                pages[0].Response.Results.AddRange(pages[p].Response.Results);
            }

            // Callers only see the first page, which by now carries all results.
            return pages.Count > 0 ? pages[0] : null;
        }
        #endregion RetrieveTracking

        #region RetrieveSignatures
        /// <summary>
        /// Get the esignature response which contains a list of signatatures
        /// </summary>
        /// <param name="getMessageResponse"></param>
        /// <param name="session"></param>
        /// <param name="message"></param>
        /// <param name="password"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<IEnumerable<Tuple<Guid, GetSignaturesResponse>>> RetrieveSignatures(GetMessageResponse getMessageResponse, Session session, SecureMessageViewModel message, string password = null,
            CancellationToken token = default(CancellationToken))
        {
            // The client is fetched from the session only when the field is still null, so later
            // calls reuse the first client.
            this.client = this.client ?? await session.GetClient();

            // Only ESignature attachments are queried; the query is deferred and enumerated by
            // both Select and Zip, which see it in the same order.
            var esigs = ((MessageSummary)getMessageResponse).Attachments.Where(a =>
                a.Type.EnumEquals(AttachmentTypeEnum.ESignature));

            // All signature requests run concurrently and always bypass the cache.
            var responses = await Task.WhenAll(esigs.Select(a =>
                client.ExecuteTaskAsync<GetSignaturesResponse>(new GetSignatures() { AttachmentGuid = a.Guid },
                    token: token, bypassCache: true)));
            // Task.WhenAll keeps input order, so Zip pairs each response with the guid of the
            // attachment it was requested for.
            return responses.Zip(esigs, (r, e) => Tuple.Create(e.Guid, r.Response)).ToArray();
        }
        #endregion RetrieveSignatures

        #region RetrieveAttachmentStatuses
        /// <summary>
        /// Retrieves track details and attachment status.
        /// 
        /// Loads after the initial loading of the message is complete.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<bool> RetrieveTrackingAndAttachments(SecureMessageViewModel message, CancellationToken token = default(CancellationToken))
        {
            if (token == default(CancellationToken))
                token = CancellationToken.None;

            // Stops before any work if cancellation was already requested.
            token.ThrowIfCancellationRequested();

            var msgGuid = message.MessageGuid;

            // An empty message guid returns false without touching any module state.
            if (msgGuid == default(Guid))
                return false;

            // Uses PenInfo.Binding directly, with no fallback to message.Binding as in
            // UpdateTracking.
            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(message.PenInfo.Binding);
            if (session == null)
            {
                return false;
            }

            // Statuses are compared as strings, so an item counts as pending only if its Status
            // equals the InProgress or Processed name exactly.
            var attachmentInProgressStatuses = new[]
            {
                AttachmentStatusEnum.InProgress.ToString(),
                AttachmentStatusEnum.Processed.ToString()
            };
            // Get all attachment guids that are possibly being uploaded
            var attachmentGuids = message.Attachments.Where(esig =>
                attachmentInProgressStatuses.Contains(esig.Status)).Select(esig => esig.AttachmentGuid).ToList();

            var esigGuids = message.ESignatureDocuments.Where(esig =>
                attachmentInProgressStatuses.Contains(esig.Status)).Select(esig => esig.AttachmentGuid).ToList();

            var folderGuids = message.Folders.Where(folder => attachmentInProgressStatuses.Contains(folder.Status))
                .Select(folder => folder.AttachmentGuid)
                .ToList();

            // Tracking is always set to Processing, while files, e-signatures and folders are set
            // only when they have pending items.
            message.TrackingState = SecureMessageModuleState.Processing;

            if (attachmentGuids.Any())
            {
                message.SecureFilesState = SecureMessageModuleState.Processing;
            }

            if (esigGuids.Any())
            {
                message.EsigDocumentsState = SecureMessageModuleState.Processing;
            }

            if (folderGuids.Any())
            {
                message.FoldersState = SecureMessageModuleState.Processing;
            }

            // Retrieve tracking asynchronously.
            message.TrackingState = SecureMessageModuleState.Processing;
            SearchTrackingPagedResponse trkr = null;
            await session.GetClient();
            try
            {
                // Same one-second wait as UpdateTracking, then a cache-bypassing fetch that
                // honours the token.
                await Task.Delay(TimeSpan.FromSeconds(1));
                trkr = (await this.RetrieveTracking(msgGuid, session, message, true, token)).Response;
            }
            catch (SecureMessagingServicesException storageExceptionRethrow)
            {
                // Error "910" clears the tracking display with an empty list; other service error
                // codes are caught too and leave trkr null, so tracking is simply not repopulated.
                if (storageExceptionRethrow.Response.ErrorCode == "910")
                {
                    trkr = null;
                    await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                    {
                        this.PopulateTrackingInfo(message, new TrackingDetail[] { });
                        message.ParticipantsChanged();
                    });
                }
            }

            if (trkr != null && trkr.Results != null)
            {
                await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                {
                    this.PopulateTrackingInfo(message, trkr.Results);
                    message.ParticipantsChanged();
                });
            }

            // One progress request covers the pending attachments, e-signature documents and
            // folders together.
            if (esigGuids.Any() || attachmentGuids.Any() || folderGuids.Any())
            {
                var attachmentsUpdate = await RetrieveAttachmentStatuses(message,
                    attachmentGuids.Concat(esigGuids).Concat(folderGuids).ToList(), session, token, true);

                // Module states become Populated only when the response contains at least one
                // progress entry; otherwise they stay Processing.
                if (attachmentsUpdate.Response.AttachmentProgresses.Any())
                {
                    await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                    {
                        this.UpdateAttachmentStatus(message, attachmentsUpdate.Response);
                        if (attachmentGuids.Any())
                        {
                            message.SecureFilesState = SecureMessageModuleState.Populated;
                        }

                        if (esigGuids.Any())
                        {
                            message.EsigDocumentsState = SecureMessageModuleState.Populated;
                        }

                        if (folderGuids.Any())
                        {
                            message.FoldersState = SecureMessageModuleState.Populated;
                        }
                    });
                }
            }

            // Returns true for every path that gets this far; only an empty guid or missing
            // session give false.
            return true; // non meaningful response
        }

        /// <summary>
        /// For each progress entry, looks up the item by guid in attachments, then e-signature
        /// documents, then folders, and the first match takes the status.
        /// </summary>
        private void UpdateAttachmentStatus(SecureMessageViewModel message,
            GetAttachmentsUploadProgressResponse attachmentsUpdate)
        {
            foreach (var attachmentResp in attachmentsUpdate.AttachmentProgresses)
            {
                var attachGuid = attachmentResp.AttachmentGuid;
                var attach = message.Attachments.FirstOrDefault(a => a.AttachmentGuid == attachGuid);
                if (attach == null)
                {
                    attach = message.ESignatureDocuments.FirstOrDefault(e => e.AttachmentGuid == attachGuid);
                }

                if (attach == null)
                {
                    attach = message.Folders.FirstOrDefault(e => e.AttachmentGuid == attachGuid);
                }

                // The enum is stored as its name, matching the string comparison
                // RetrieveTrackingAndAttachments uses to find pending items.
                attach.Status = attachmentResp.Status.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Uses the recipient's display name and address for the MakeUser overload that takes those
        /// two strings.
        /// </summary>
        private static SecureMessaging.Messaging.API.ServiceModel.Entities.User MakeUser(Microsoft.Office.Interop.Outlook.Recipient r)
        {
            return MakeUser(r.Name, r.Address);
        }

    }
}
