/*
 * Retrieves a secure message for an Outlook mail item and fills its view model with participants,
 * attachments, tracking, body and settings from the messaging service. RetrieveMessage resolves
 * the session and client, checks the service version and updates, and may swap the item's body for
 * stored notification text. It then starts refreshTracking on a worker thread while the message
 * itself is fetched, with a TaskCompletionSource making tracking wait until participants are in.
 * Tracking results from a cache queue a second refresh into the message's PendingTasks, which
 * RetrieveMessage awaits before marking the message ready. The remaining helpers build, merge and
 * order participants, copy state to other open views of the same message, and load extensions.
 */
using Microsoft.Office.Interop.Outlook;
using NLog;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.AddressResolution;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Features;
using galvadex.Client.COMAddin.OL.Implementation.Reading;
using galvadex.Client.COMAddin.OL.Implementation.SecureAttachments;
using galvadex.Client.COMAddin.OL.Implementation.Update;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using SecMsg.Common.ErrorCodes;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages {
    public partial class MessageRetriever {
        /// <summary>
        /// Splits a display name at its first space, so "Ada Lovelace Byron" gives first name "Ada"
        /// and last name "Lovelace Byron". A name with no space, or one starting with a space
        /// (index 0), goes whole into the first name, and a null or empty name leaves both parts
        /// empty.
        /// </summary>
        private static User MakeUser(string name, string email) {
            var firstName = string.Empty;
            var lastName = string.Empty;

            if (!string.IsNullOrEmpty(name)) {
                var spaceIdx = name.IndexOf(' ');
                if (spaceIdx > 0) {
                    firstName = name.Substring(0, spaceIdx);
                    lastName = name.Substring(spaceIdx + 1);
                } else {
                    firstName = name;
                }
            }

            return new User {
                FirstName = firstName,
                LastName = lastName,
                Email = email,
            };
        }

        /// <summary>
        /// Used for draft/send mode as well as for return existing email.
        /// </summary>
        public static void PrepopulateParticipants(_MailItem mailItem, SecureMessageViewModel message) {
            // The container created here is disposed when the method returns, and the recipients
            // are added to it.
            using var cc = new CComContainer();
            List<Recipient> recipients = cc
                .AddRange<Recipient>(cc.Add(mailItem.Recipients)).ToList();

            // Recipients are grouped by Outlook's recipient type values, where 1 is To, 2 is Cc
            // and 3 is Bcc.
            IEnumerable<User> toUsers = recipients.Where(r => r.Type == 1).Select(MakeUser);
            IEnumerable<User> ccUsers = recipients.Where(r => r.Type == 2).Select(MakeUser);
            IEnumerable<User> bccUsers = recipients.Where(r => r.Type == 3).Select(MakeUser);

            // The collection is cleared and then rebuilt from the item, so participants already on
            // the view model never survive.
            message.Participants.Clear();
            // The sender comes first under the "FR:" prefix, and a null sender name becomes an
            // empty string before it is split.
            var participants = ConvertToParticipants("FR:", new[] { MakeUser(mailItem.SenderName ?? "", mailItem.SenderEmailAddress) })
                .Concat(ConvertToParticipants("TO:", toUsers))
                .Concat(ConvertToParticipants("CC:", ccUsers))
                .Concat(ConvertToParticipants("BCC:", bccUsers))
                .ToList();
            message.Participants.AddRange(participants);
            ArrangeParticipants(message);
        }

        /// <summary>
        /// Requires the caller to ensure that IsRetrieved is false.
        /// At the end, the MessageRetriever properties are all set.
        /// </summary>
        public async Task<bool> RetrieveMessage(SecureMessageViewModel message, string password = null,
            CancellationToken token = default,
            bool manualRetrieve = false, bool saveNotification = true, SecureMessagingClient smClient = null) {
            using var cc = new CComContainer();
            MailItem mailItem = (MailItem)message.GetMailItem(cc);
            // Attachment names already in the Outlook item are captured now, so auto-retrieve
            // below skips any file the item already holds under the same name.
            HashSet<string> olAttachmentNames = new(mailItem.GetAllAttachmentNames());
            SetModuleVisibility(message);
            if (token == default) {
                token = CancellationToken.None;
            }
            // Cancellation is checked only after module visibility is set, so the UI state is
            // updated even for a cancelled call.
            token.ThrowIfCancellationRequested();

            var msgGuid = message.MessageGuid;
            // A message without a GUID returns false before any session or network work.
            if (msgGuid == Guid.Empty) {
                return false;
            }

            message.IsInbox = mailItem.IsSentItem() != true;

            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(message.Binding);
            if (session == null) {
                logger.Warn("Session is null. Can't retrieve message now.");
                return false;
            }

            // A client passed by the caller takes precedence over the session's client, and it is
            // stored in the shared client field used by other members of this class.
            client = smClient ?? await session.GetClient();
            message.Client = client;

            if (!await client.IsVersionSupported(6, 0, 0, 0)) {
                throw new MessageRetrieverException(ToolbarErrorCodes.ServiceOutdated) {
                    PenInfo = new CAuthPenInfo(message.Binding?.PortalGuid.ToString("D"), message.Binding?.ServiceSettings?.ServiceName,
                        client.BaseUrl.ToString(), client.BaseUrl.ToString(), 0, CAuthPenInfo.AuthPenInfoState.Unknown)
                };
            }

            AccountAuthentication.SetupAutoAuthenticationUi(message, client, token);
            message.Client = client;

            // When the update check reports false, retrieval stops and returns false.
            if (!await UpdateCheck.CheckForUpdates(message, message.Binding as SecureAccountBinding, client, token)) {
                return false;
            }

            // The retrieved state is read before any server work, so the notification handling
            // below can tell a first retrieval from a repeat.
            bool wasRetrieved = message.IsRetrieved;

            // Public settings bypass the cache, so the download-all feature flag reflects the
            // service's current value.
            SecureMessagingClientResult<GetServicePublicSettingsResponse> servicePublicSettingsResponse = await client.ExecuteTaskAsync(
                new GetServicePublicSettings(),
                token: token,
                bypassCache: true);

            message.CanUseDownloadAll = FeatureFlagUtils.IsFeatureFlagEnabled(servicePublicSettingsResponse?.Response?.FeatureFlags, FeatureFlagEnum.ConsumerDownloadAllAttachments);
            if (message.CanUseDownloadAll) {
                logger.Info($"DOWNLOAD_ALL - Use download all service for message: {message.MessageGuid}");
            } else {
                logger.Info($"DOWNLOAD_ALL - Not use download all service for message: {message.MessageGuid}");
            }

            SecureMessagingClientResult<GetServiceSettingsResponse> settings = await client.ExecuteTaskAsync(
                new GetServiceSettings(),
                token: token);

            await client.ExecuteTaskAsync(
                new GetUserSettings(),
                token: token);
            var notification = session.GetNotificationByMessageGuid(msgGuid);
            bool notificationSaved = notification != null;
            bool othersOpen = message.FindOthersOpen().Any();

            // The limit is configured in megabytes and converted to bytes, so a setting of 5 gives
            // 5242880. It stays null when the account or its settings are missing.
            bool autoRetrieveAttachments = client.Account?.ServiceSettings?.AutoRetrieveAttachments?.Enabled == true;
            int? autoRetrieveAttachmentsSize = client.Account?.ServiceSettings?.AutoRetrieveAttachMaxSize * 1024 * 1024;

            if (client.Account != null) {
                // The store-in-Outlook permission is only updated when an account exists.
                // Otherwise the view model keeps its earlier value.
                message.IsStoreInOlAllowed = MessageRules.IsOlStoreAllowed(client.Account, COlState.GetOlAccountFromEmailAddress(client.Account?.PortalUser));
            }

            logger.Debug($"Store in Outlook: {message.IsStoreInOlAllowed}");
            // Both headers must match these exact strings to count.
            bool messageSecureButDontStoreInOutlook = message.GetXHeader(mailItem, "X-Secure-Message-Allow-Content-Save") == "True";
            bool secureMessageSyncSent = message.GetXHeader(mailItem, "X-Secure-Message-SyncSent") == "Processed";
            // When a notification is already recorded and content may not stay in Outlook, the
            // item's body is put back to the notification text. This is skipped for sync-sent
            // items, while another view of the message is open, when the body already matches, or
            // when the allow-content-save header is set.
            if (notificationSaved && !message.IsStoreInOlAllowed && saveNotification && !secureMessageSyncSent) {
                string currentBody = mailItem.BodyFormat == OlBodyFormat.olFormatPlain ? mailItem.Body : mailItem.HTMLBody;
                if (!othersOpen && currentBody != notification.NotificationText && !messageSecureButDontStoreInOutlook) {
                    // If the item's body format differs from the notification's format, the format
                    // is switched before the text is written. Otherwise only the matching body
                    // property is written.
                    if (notification.NotificationFormat != NotificationFormat.Html ||
                        mailItem.BodyFormat != OlBodyFormat.olFormatHTML) {
                        if (notification.NotificationFormat != NotificationFormat.Text ||
                            mailItem.BodyFormat != OlBodyFormat.olFormatPlain) {
                            mailItem.BodyFormat = notification.NotificationFormat == NotificationFormat.Html ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain;
                            if (notification.NotificationFormat == NotificationFormat.Html) {
                                mailItem.HTMLBody = notification.NotificationText;
                            } else {
                                mailItem.Body = notification.NotificationText;
                            }
                        } else {
                            if (notification.NotificationFormat == NotificationFormat.Html) {
                                mailItem.HTMLBody = notification.NotificationText;
                            } else {
                                mailItem.Body = notification.NotificationText;
                            }
                        }
                    } else {
                        if (notification.NotificationFormat == NotificationFormat.Html) {
                            mailItem.HTMLBody = notification.NotificationText;
                        } else {
                            mailItem.Body = notification.NotificationText;
                        }
                    }

                    // A failed save is swallowed, and retrieval continues with the body changed
                    // only in memory.
                    try {
                        mailItem.Save();
                    } catch {
                    }
                }
            }

            if (notification != null) {
                message.IsNotificationHtml = notification.NotificationFormat == NotificationFormat.Html;
                message.NotificationBody = notification.NotificationText;
            }

            // On a first retrieval with no notification on record, the item's current body is kept
            // as the notification text. This has to run before UpdateBody replaces the body
            // further down.
            if (!wasRetrieved && !notificationSaved && saveNotification && !secureMessageSyncSent) {
                session.SetNotificationText(msgGuid,
                    mailItem.BodyFormat == OlBodyFormat.olFormatPlain ? mailItem.Body : mailItem.HTMLBody,
                    mailItem.BodyFormat == OlBodyFormat.olFormatPlain ? NotificationFormat.Text : NotificationFormat.Html);

                // The view model only takes the item's body as its notification when no stored
                // notification filled it above.
                if (message.NotificationBody == null) {
                    message.IsNotificationHtml = mailItem.BodyFormat == OlBodyFormat.olFormatHTML;
                    message.NotificationBody = mailItem.BodyFormat == OlBodyFormat.olFormatPlain ? mailItem.Body : mailItem.HTMLBody;
                }
            }

            var gmr = default(GetMessageResponse);
            var trkr = default(SecureMessagingClientResult<SearchTrackingPagedResponse>);
            // When participants came from the cache this completes at once. Otherwise it
            // completes once the fetched participants are in, and refreshTracking waits on it
            // before touching the UI.
            var participantsLoaded = new TaskCompletionSource<bool>();
            if (message.ParticipantsLoadedFromCache) {
                participantsLoaded.SetResult(true);
            }
            System.Action detailsAction = null;
            var transaction = OutlookTransaction.GetCurrentTransaction();
            // Tracking runs off the UI thread, and the current Outlook transaction is handed over
            // so the worker can continue it. It runs while the body is fetched and is awaited last.
            var tracking = Task.Run(() => refreshTracking(transaction, msgGuid, session, message, trkr, participantsLoaded, token));
            try {
                // The body fetch runs while tracking loads. The finally block releases the
                // tracking task even if this fetch throws, which then propagates to the caller.
                gmr = (await GetMessageFromBindingAsync(message.Binding as SecureAccountBinding, msgGuid, message, password, true, token)).Response;
                PopulateParticipants(message, gmr, detailsAction);
            } finally {
                // Tracking waits on this, so it completes when the fetch fails too.
                participantsLoaded.TrySetResult(true);
            }
            // Extensions are loaded before the reply-to-notification test and before the body
            // update.
            PrepareExtensions(gmr, message);
            // The sender's address is resolved with the resolver for the host's Outlook major
            // version before it is tested against the fetched message.
            ReplyToNotificationDetection.TestMessage(AddressResolver.CreateInstance(AddinModule.CurrentInstance.HostMajorVersion).Resolve(mailItem.SenderEmailAddress),
                gmr, message, message.Binding as SecureAccountBinding);
            message.ConversationGuid = gmr.ConversationGuid;
            gmr.BodyFormat.EnumTryParse(out MessageBodyFormatEnum bodyFormat);
            message.Details.BodyFormat = bodyFormat;
            message.TrackingInfo.DateCreated = gmr.Date.ToLocalTime();
            message.TrackingInfo.ExpiryDate = gmr.ExpiryDate?.ToLocalTime();
            message.TrackingInfo.ArchiveDate = gmr.LastArchiveDate?.ToLocalTime();
            message.TrackingInfo.RetentionDate = gmr.RetentionDate?.ToLocalTime();
            message.TrackingInfo.MessageId = gmr.Guid.ToString();
            // A recalled status marks the message as recalled, which also turns off the
            // auto-retrieve step below.
            gmr.Status.EnumTryParse(out MessageStatusEnum status);
            message.TrackingInfo.StatusEnum = status;
            if (status == MessageStatusEnum.Recalled) {
                message.IsRecalled = true;
            }

            // Attachments are built on the UI thread first, because auto-retrieve looks them up in
            // message.Attachments by GUID and skips any it cannot find.
            await AddinModule.CurrentInstance.Runner.RunInUIThread(() => PopulateAttachments(message, gmr, settings?.Response?.WebAppLink));
            // With auto-retrieve on, the files within the size limit that the item lacks are saved
            // into it (a null limit lets every size pass).
            if (autoRetrieveAttachments && !message.IsRecalled) {
                // A file is picked only if it is not deleted, fits the byte limit and is not
                // already in the item by name. With a 5 MB limit, a 6000000-byte file is skipped.
                foreach (AttachmentSummary aSum in gmr.Attachments.Where(a => a.Status != "Deleted" && !(a.FileSize > autoRetrieveAttachmentsSize) && !olAttachmentNames.Contains(a.FileName))) {
                    MailAttachment mAtt = message.Attachments.FirstOrDefault(a => a.AttachmentGuid == aSum.Guid);
                    // Attachments already downloading or downloaded are not saved a second time. A
                    // failing save is logged and the loop moves on to the next file.
                    if (mAtt != null && !mAtt.IsDownloading && !mAtt.IsDownloaded) {
                        try {
                            new SaveInOutlookCommand(message, mAtt).Execute(null);
                        } catch (System.Exception e) {
                            logger.Error(e, "Auto-Retrieve attachments failed.");
                        }
                    }
                }
            }
            // E-signature and folder attachments are split out of the same attachment list and
            // handled one after the other, both under the current Outlook transaction.
            await PopulateEsigsAsync(transaction, gmr.Attachments.Where(a => a.Type.EnumEquals(AttachmentTypeEnum.ESignature)).ToList(), message, settings, gmr, token);
            await PopulateFoldersAsync(transaction, gmr.Attachments.Where(a => a.Type.EnumEquals(AttachmentTypeEnum.Folder)).ToList(), message, settings, gmr);
            UpdateMailOptions(message, gmr);
            // The body update runs through the runner with the mail item, after attachments and
            // mail options are set.
            await AddinModule.CurrentInstance.Runner.Run<_MailItem>(mi => UpdateBody(mi, message, COlState.GetE2MItem(mi, false), gmr), mailItem);
            message.IsRetrievable = false;
            // Tracking is awaited here, which means any cached-result refresh it queued is already
            // in PendingTasks when they are awaited below.
            await tracking;

            // The notification is read again because it may have been created earlier in this
            // call. The final participant list is saved with it, and null names or addresses
            // become empty strings.
            if ((notification = session.GetNotificationByMessageGuid(msgGuid)) != null) {
                message.ParticipantsChanged();
                session.SetNotificationText(msgGuid, notification.NotificationText, notification.NotificationFormat,
                    message.Participants.Select(p => new MessageParticipant {
                        Name = p.Name ?? string.Empty, 
                        EmailAddress = p.EmailAddress ?? string.Empty, 
                        ParticipantType = p.RecipientType
                    }));
            }

            if(message.PendingTasks.Any())
                await Task.WhenAll(message.PendingTasks);

            // The message is registered against its mail item and flagged ready only after every
            // earlier step and pending task has finished.
            AddinModule.CurrentInstance.RetrievedMessages.Add(mailItem, message);
            message.IsReady = true;
            return true;
        }

        private async Task refreshTracking(SecureMessagingTransaction<OutlookTransaction> transaction,
            Guid msgGuid, Session session, SecureMessageViewModel message,
            SecureMessagingClientResult<SearchTrackingPagedResponse> trkr,
            TaskCompletionSource<bool> participantsLoaded, CancellationToken token) {
            // The Outlook transaction taken on the calling thread is continued on this worker
            // thread before any service call.
            OutlookTransaction.Continue(transaction);
            bool trackingDisabled = false;
            try {
                await Task.Delay(TimeSpan.FromSeconds(1));
                // Error code "910" is treated as tracking being disabled, and an empty result is
                // used instead, so the UI still gets populated.
                trkr = await RetrieveTracking(msgGuid, session, message, false, token);
            } catch (SecureMessagingServicesException ex) when (ex.Response.ErrorCode == "910") {
                trackingDisabled = true;
                trkr = new SecureMessagingClientResult<SearchTrackingPagedResponse>(new SearchTrackingPagedResponse {
                    TotalItems = 0,
                    Results = new List<TrackingDetail>()
                });
            }

            // Blocks until participants are loaded or the token is cancelled, then throws if
            // cancellation was the reason.
            Task.WaitAny(new Task[] { participantsLoaded.Task, token.AsTask() });
            token.ThrowIfCancellationRequested();
            await AddinModule.CurrentInstance.Runner.RunInUIThread(() => {
                // Tracking info is only applied when the result and its list of results exist.
                if (trkr != null && trkr.Response.Results != null) {
                    PopulateTrackingInfo(message, trkr.Response.Results);
                }

                // A result served from cache queues one more refresh, unless tracking is disabled.
                // When that refresh finishes, it applies the fresh results and sets the tracking
                // state.
                if (trkr?.FromCache == true && !trackingDisabled) {
                    message.PendingTasks.Add(RefreshTracking(participantsLoaded, msgGuid, session, message,
                        (newTrkr) => {
                            PopulateTrackingInfo(message, newTrkr.Response.Results);
                            message.TrackingState = SecureMessageModuleState.NoAttachments;
                        }, token));
                }

                // Runs even without tracking data, so participant bindings and module visibility
                // update in every case.
                message.ParticipantsChanged();
                SetModuleVisibility(message);
            });
        }

        /// <summary>
        /// Lazily yields every other view model instance with the same message GUID, compared by
        /// reference, so the given instance itself is excluded.
        /// </summary>
        public static IEnumerable<SecureMessageViewModel> GetOtherInstances(SecureMessageViewModel message) {
            foreach(SecureMessageViewModel m in SecureMessageViewModel.All) {
                if (m != message && m.MessageGuid == message.MessageGuid) {
                    yield return m;
                }
            }
        }

        /// <summary>
        /// The sequence is materialised once. Nothing is scheduled when it is empty, and only
        /// instances connected to a view receive the copy.
        /// </summary>
        public static async Task UpdateOtherInstances(SecureMessageViewModel message, IEnumerable<SecureMessageViewModel> others) {
            var othersList = others.ToList();
            if (othersList.Any()) {
                await AddinModule.CurrentInstance.Runner.Run(() => {
                    foreach (SecureMessageViewModel m in othersList) {
                        if (m.IsConnectedToView) {
                            message.CopyTo(m);
                        }
                    }                    
                });
            }
        }

        /// <summary>
        /// Converts participants in the retrieved message to PelleMexParticipant
        /// and add them to the SecureMessageViewModel's Participants collection.
        /// Used for results retrieved from the server.
        /// </summary>
        public bool PopulateParticipants(SecureMessageViewModel message, GetMessageResponse gmr, System.Action detailsAction) {
            // Builds participants from the server response in the order sender, To, Cc, Bcc, and
            // merges them into the existing collection before arranging them.
            var newParticipants = ConvertToParticipants("FR:", new[] { gmr.Sender })
                .Concat(ConvertToParticipants("TO:", gmr.To))
                .Concat(ConvertToParticipants("CC:", gmr.Cc))
                .Concat(ConvertToParticipants("BCC:", gmr.Bcc))
                .ToList();
            UpdateParticipants(message.Participants, newParticipants);
            var allEscrowed = true;
            if (detailsAction != null) {
                detailsAction();
            }
            ArrangeParticipants(message);

            return allEscrowed;
        }

        /// <summary>
        /// A null extension list keeps the message's current extensions. Otherwise they are
        /// replaced, and a repeated name keeps the last value.
        /// </summary>
        private void PrepareExtensions(GetMessageResponse gmr, SecureMessageViewModel message) {
            if (gmr.Extensions != null) {
                message.Extensions.Clear();
                foreach (Extension ext in gmr.Extensions) {
                    message.Extensions[ext.Name] = ext.Value;
                }
            }
        }

        /// <summary>
        /// Marks the message ready and schedules hiding on the UI thread without waiting for it.
        /// </summary>
        internal void SetupBasicRead(SecureMessageViewModel message) {
            message.IsReady = true;
            AddinModule.CurrentInstance.Runner.RunInUIThread(() => message.SetHidden());
        }

        /// <summary>
        /// Waits one second and then retrieves tracking again with the flag passed as true. A
        /// missing response puts the module back into the loading state and fails with a
        /// TimeoutException.
        /// </summary>
        private async Task RefreshTracking(TaskCompletionSource<bool> participantsLoaded, Guid msgGuid, Session session, SecureMessageViewModel message, Action<SecureMessagingClientResult<SearchTrackingPagedResponse>> uiUpdateAction, CancellationToken token) {
            // Refresh tracking results again if results were cached
            logger.Info("Tracking results from cache. Refreshing...");
            try {
                await Task.Delay(TimeSpan.FromSeconds(1));
                SecureMessagingClientResult<SearchTrackingPagedResponse> newTrkr = await RetrieveTracking(msgGuid, session, message, true, token);

                if (newTrkr.Response == null) {
                    await AddinModule.CurrentInstance.Runner.RunInUIThread(() => {
                        return message.TrackingState = SecureMessageModuleState.Loading;
                    });
                    throw new TimeoutException("No response from RetrieveTracking.");
                }

                await AddinModule.CurrentInstance.Runner.RunInUIThread(() => {
                    uiUpdateAction(newTrkr);
                });
            } catch (OperationCanceledException) {

            } catch (System.Exception ex) {
                logger.Error(ex, "Refresh tracking failed.");
                throw;
            }
        }

        private void UpdateParticipants(ObservableCollection<PelleMexParticipant> participants, List<PelleMexParticipant> newParticipants) {
            // Each new participant is matched to an existing one by case-insensitive email address
            // and the same recipient type. A match is passed to CopyToIfMissing with the new
            // entry.
            foreach (PelleMexParticipant p in newParticipants) {
                // update existing
                PelleMexParticipant existing = participants.FirstOrDefault(op => op.EmailAddress.ToLower() == p.EmailAddress.ToLower() && op.RecipientType == p.RecipientType);
                existing?.CopyToIfMissing(p);
            }

            // remove old
            List<PelleMexParticipant> notPresent = newParticipants.ToList();
            // An empty new list leaves the collection untouched. Otherwise it is cleared and
            // refilled from the new list.
            if (notPresent.Any()) {
                participants.Clear();
                foreach (PelleMexParticipant p in notPresent.OrderBy(p => {
                    // The first letter of the recipient type sets the group: F first, then T, then
                    // C, and anything else such as B last. OrderBy is stable, so each group keeps
                    // its incoming order.
                    switch (p.RecipientType[0]) {
                        case 'F':
                            return 0;
                        case 'T':
                            return 1;
                        case 'C':
                            return 2;
                        default:
                            return 3;
                    }
                }))
                {
                    participants.Add(p);
                }
            }
        }
    }
}
