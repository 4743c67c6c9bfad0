/*
 * Turns a message response from the secure messaging service into the attachment parts of a
 * message view model. It builds separate lists of e-signature documents, secure file attachments
 * and folder attachments, each filtered by attachment type. Each list gets its module state, its
 * expand flag and, for files and e-signatures, its download-all link and status. The helpers also
 * re-request a message to check for recall, fetch upload progress for attachment GUIDs, turn
 * service users into participants and build tracking tooltip text from resource templates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.AddressResolution;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.ViewModels;
using RestSharp;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using Convert = System.Convert;

//
// Overview:
// ---------------------------------------
// This class handles the retrieval of messages from the service. This class also handles updating the UI with the message information/contents.
//

namespace galvadex.Client.COMAddin.OL.Implementation.Messages {
    public partial class MessageRetriever {
        /// <summary>
        /// Checks to see if the specified message has been recalled.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="password"></param>
        private async Task CheckForRecall(SecureMessageViewModel message, string password, CancellationToken token, bool manualRetrieve) {
            // The session is looked up from the message's binding, so the request runs under the
            // account the message belongs to.
            var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(message.PenInfo.Binding);
            var client = await session.GetClient();

            // With no password, the message is requested by GUID alone; the response is not read
            // here, and manualRetrieve is not used.
            if (string.IsNullOrEmpty(password)) {
                await client.ExecuteTaskAsync(new GetMessage {
                    MessageGuid = message.MessageGuid
                }, Method.GET, token, true);
            } else {
                // A password travels as an extra name/value pair holding the Base64 of its UTF-8
                // bytes; for example "ab" becomes bytes 0x61 0x62 and then "YWI=".
                await client.ExecuteTaskAsync(new GetMessage {
                    MessageGuid = message.MessageGuid
                }, Method.GET, token, true,
                    new [] {
                        new Tuple<string,string>("x-sm-password", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password)))
                    });
            }
        }

        /// <summary>
        /// Rebuilds message.ESignatureDocuments from the e-signature attachments in msgResponse and
        /// pairs each one with its signature response by attachment GUID. It then sets the
        /// e-signature module state and the download-all fields.
        /// </summary>
        private void PopulateEsigDocuments(SecureMessageViewModel message, GetMessageResponse msgResponse, Tuple<Guid, GetSignaturesResponse>[] signatureResponses, string serviceUrl) {
            // Create attachments

            var activationGuid = message.PenInfo.ActivationGuid;
            // The activation found from the message's activation GUID is handed to the command
            // factory for every document created below.
            var activation = CConfig.GetActivationByGUID(activationGuid);
            // Clearing first makes a repeated call replace the list instead of appending
            // duplicates.
            message.ESignatureDocuments.Clear();
            // The names take the original extension while Format keeps the stored one:
            // "contract.pdf" with original extension ".docx" gives DisplayName "contract.docx" and
            // Format ".PDF".
            message.ESignatureDocuments.AddRange(
                msgResponse.Attachments.Where(a => a.Type.EnumEquals(AttachmentTypeEnum.ESignature))
                    .Select(a =>
                        (ESignatureAttachmentViewModel)PelleMexVMFactory.AssignAttachmentCommands(message, new ESignatureAttachmentViewModel(serviceUrl) {
                            BindingKey = ((SecureAccountBinding)message.Binding).GetKey(),
                            AttachmentInfo = new PelleMexAttachmentInformation {
                                IsDownloaded = false,
                                Id = 0
                            },

                            AttachmentGuid = a.Guid,
                            FullName = Path.ChangeExtension(a.FileName, a.OriginalFileExtension),
                            DisplayName = Path.ChangeExtension(a.FileName, a.OriginalFileExtension),
                            UploadedBy = a.UploadedBy,
                            UploadedOn = a.UploadDate.ToLocalTime(),
                            Deadline = a.ESignatureDeadline?.ToLocalTime(),
                            Status = a.Status.ToString(),
                            Format = Path.GetExtension(a.FileName).ToUpper(),
                            Size = a.FileSize,
                            MessageGuid = message.MessageGuid,
                            IsRecalled = message.IsRecalled,
                            IsSentItem = !message.IsInbox
                        }, activation)));


            var accountEmail = message.PenInfo.AccountEmailAddress.ToLower();

            // Each document takes the first signature response whose GUID matches its
            // AttachmentGuid, or null when none matches, and passes it to the signature updater.
            foreach (var esigdoc in message.ESignatureDocuments) {
                sigUpdater.PopulateDocumentSignatures(message, esigdoc, signatureResponses.Where(esr => esr.Item1 == esigdoc.AttachmentGuid).Select(esr => esr.Item2).FirstOrDefault());
            }

            // The section expands only when at least one e-signature document was found.
            message.EsigDocumentsState = SecureMessageModuleState.Active;
            message.IsEsignatureDocsExpanded = message.ESignatureDocuments.Any();
            // Download-all appears only from three documents up, and CanUseDownloadAll picks the
            // old or the new control. Two documents show neither; three with CanUseDownloadAll
            // true show only the new one.
            message.ShowOldDownloadAllEsigs = message.ESignatureDocuments.Count >= 3 && !message.CanUseDownloadAll;
            message.ShowDownloadAllEsigs = message.ESignatureDocuments.Count >= 3 && message.CanUseDownloadAll;
            // The download-all attachment and its status are set only when the new control is
            // shown.
            if (message.ShowDownloadAllEsigs) {
                // A missing or empty DownloadAll list ends in an empty DownloadAllAttachment with
                // status Unknown.
                if (msgResponse.DownloadAll != null && msgResponse.DownloadAll.Any()) {
                    // Entries are matched by comparing their Type string with the enum member's
                    // name.
                    var downloadAllEntry = msgResponse.DownloadAll.FirstOrDefault(downloadAll => downloadAll.Type == DownloadAllAttachmentTypeEnum.ESignature.ToString());
                    if (downloadAllEntry != null) {
                        message.DownloadAllDocForApproval = new DownloadAllAttachment() {
                            DownloadAllZipFileGuid = downloadAllEntry.DownloadAllGuid,
                            DownloadLink = downloadAllEntry.DownloadLink
                        };
                        // An entry without a download link stays Unknown; one with a link moves
                        // from Unknown to Completed.
                        if (string.IsNullOrEmpty(message.DownloadAllDocForApproval.DownloadLink)) {
                            DownloadAllUtils.UpdateStatus(message, string.Empty, message.DownloadAllDocForApproval, DownloadAllStatusEnum.Unknown, DownloadAllStatusEnum.Unknown);
                        } else {
                            DownloadAllUtils.UpdateStatus(message, string.Empty, message.DownloadAllDocForApproval, DownloadAllStatusEnum.Unknown, DownloadAllStatusEnum.Completed);
                        }
                    } else {
                        // The response has download-all entries, but none is of the e-signature
                        // type, so an empty attachment with status Unknown is used.
                        message.DownloadAllDocForApproval = new DownloadAllAttachment();
                        DownloadAllUtils.UpdateStatus(message, string.Empty, message.DownloadAllDocForApproval, DownloadAllStatusEnum.Unknown, DownloadAllStatusEnum.Unknown);
                    }
                } else {
                    message.DownloadAllDocForApproval = new DownloadAllAttachment();
                    DownloadAllUtils.UpdateStatus(message, string.Empty, message.DownloadAllDocForApproval, DownloadAllStatusEnum.Unknown, DownloadAllStatusEnum.Unknown);
                }
            }
        }

        /// <summary>
        /// Gets upload progress for the given attachment GUIDs from the message's session.
        /// </summary>
        private async Task<SecureMessagingClientResult<GetAttachmentsUploadProgressResponse>> RetrieveAttachmentStatuses(SecureMessageViewModel message, List<Guid> attachmentGuids, Session session, CancellationToken token, bool bypassCache) {
            var client = await session.GetClient();
            // An empty GUID list makes no request and returns a result with an empty
            // AttachmentProgresses list. A client is still obtained from the session before the
            // check.
            return attachmentGuids.Any()
                ? await client.ExecuteTaskAsync(new GetAttachmentsUploadProgress {
                    AttachmentGuids = attachmentGuids
                }, Method.GET, token, bypassCache)
                : new SecureMessagingClientResult<GetAttachmentsUploadProgressResponse>(new GetAttachmentsUploadProgressResponse {
                    AttachmentProgresses = new List<AttachmentProgress>()
                }, false, null);
        }

        /// <summary>
        /// Rebuilds message.Attachments from the secure-message attachments in msgResponse and sets
        /// the file module state and the download-all fields the same way as for e-signature
        /// documents.
        /// </summary>
        private void PopulateAttachments(SecureMessageViewModel message, GetMessageResponse msgResponse, string serviceUrl) {
            var activationGuid = message.PenInfo.ActivationGuid;
            var activation = CConfig.GetActivationByGUID(activationGuid);

            // Create attachments
            message.Attachments.Clear();
            // A null response leaves the list empty and sets the module state to Error below.
            if (msgResponse != null) {
                message.Attachments.AddRange(
                    msgResponse.Attachments.Where(a => a.Type.EnumEquals(AttachmentTypeEnum.SecureMessage))
                        .Select(a => PelleMexVMFactory.AssignAttachmentCommands(message, new MailAttachment {
                            BindingKey = ((SecureAccountBinding)message.Binding).GetKey(),
                            AttachmentInfo = new PelleMexAttachmentInformation {
                                IsDownloaded = false,
                                Id = 0
                            },
                            AttachmentGuid = a.Guid,
                            DisplayName = a.FileName,
                            Format = Path.GetExtension(a.FileName).ToUpper(),
                            UploadedBy = a.UploadedBy,
                            UploadedOn = a.UploadDate.ToLocalTime(),
                            Status = a.Status.ToString(),
                            Size = a.FileSize,
                            ServiceUrl = serviceUrl,
                            IsRecalled = message.IsRecalled,
                            IsSentItem = !message.IsInbox
                        }, activation)));
                // The state becomes Active even when no attachment of this type exists; only the
                // expand flag depends on the count.
                message.SecureFilesState = SecureMessageModuleState.Active;
                message.IsAttachmentsExpanded = message.Attachments.Any();
                // Same three-item threshold as for e-signatures, here applied to secure files and
                // to the SecureMessage download-all entry.
                message.ShowOldDownloadAll = message.Attachments.Count >= 3 && !message.CanUseDownloadAll;
                message.ShowDownloadAll = message.Attachments.Count >= 3 && message.CanUseDownloadAll;
                if (message.ShowDownloadAll) {
                    if (msgResponse.DownloadAll != null && msgResponse.DownloadAll.Any()) {
                        var downloadAllEntry = msgResponse.DownloadAll.FirstOrDefault(downloadAll => downloadAll.Type == DownloadAllAttachmentTypeEnum.SecureMessage.ToString());
                        if (downloadAllEntry != null) {
                            message.DownloadAllSecureFile = new DownloadAllAttachment() {
                                DownloadAllZipFileGuid = downloadAllEntry.DownloadAllGuid,
                                DownloadLink = downloadAllEntry.DownloadLink
                            };
                            // With no link the status stays Unknown; with a link it moves from
                            // Unknown to Completed.
                            if (string.IsNullOrEmpty(message.DownloadAllSecureFile.DownloadLink)) {
                                DownloadAllUtils.UpdateStatus(message, string.Empty, message.DownloadAllSecureFile, DownloadAllStatusEnum.Unknown, DownloadAllStatusEnum.Unknown);
                            } else {
                                DownloadAllUtils.UpdateStatus(message, string.Empty, message.DownloadAllSecureFile, DownloadAllStatusEnum.Unknown, DownloadAllStatusEnum.Completed);
                            }
                        } else {
                            message.DownloadAllSecureFile = new DownloadAllAttachment();
                            DownloadAllUtils.UpdateStatus(message, string.Empty, message.DownloadAllSecureFile, DownloadAllStatusEnum.Unknown, DownloadAllStatusEnum.Unknown);
                        }
                    } else {
                        message.DownloadAllSecureFile = new DownloadAllAttachment();
                        DownloadAllUtils.UpdateStatus(message, string.Empty, message.DownloadAllSecureFile, DownloadAllStatusEnum.Unknown, DownloadAllStatusEnum.Unknown);
                    }
                }
            } else {
                // Marks the module as failed so the view can tell it apart from an empty
                // attachment list.
                message.SecureFilesState = SecureMessageModuleState.Error;
            }
        }

        #region Private methods

        /// <summary>
        /// Rebuilds message.Folders from the folder-type attachments, or sets the folder state to
        /// Error when msgResponse is null. Folders get no download-all handling.
        /// </summary>
        private void PopulateFolders(SecureMessageViewModel message, GetMessageResponse msgResponse, string serviceUrl) {
            var activationGuid = message.PenInfo.ActivationGuid;
            var activation = CConfig.GetActivationByGUID(activationGuid);

            // Create folder attachments
            message.Folders.Clear();
            if (msgResponse != null) {
                message.Folders.AddRange(
                    msgResponse.Attachments.Where(a => a.Type.EnumEquals(AttachmentTypeEnum.Folder))
                        .Select(a => (FolderAttachmentViewModel)PelleMexVMFactory.AssignAttachmentCommands(message, new FolderAttachmentViewModel {
                            BindingKey = ((SecureAccountBinding)message.Binding).GetKey(),
                            AttachmentInfo = new PelleMexAttachmentInformation {
                                IsDownloaded = false,
                                Id = 0
                            },
                            AttachmentGuid = a.Guid,
                            DisplayName = a.FileName,
                            Format = ".ZIP",
                            UploadedBy = a.UploadedBy,
                            UploadedOn = a.UploadDate.ToLocalTime(),
                            Status = a.Status.ToString(),
                            Size = a.FileSize,
                            ServiceUrl = serviceUrl,
                            IsRecalled = message.IsRecalled,
                            IsSentItem = !message.IsInbox
                        }, activation)));
                // Format is fixed to ".ZIP" above instead of being taken from the file name.
                message.FoldersState = SecureMessageModuleState.Active;
                message.IsFoldersExpanded = message.Folders.Any();
            } else {
                message.FoldersState = SecureMessageModuleState.Error;
            }
        }

        /// <summary>
        /// Lazily yields one participant for each non-null user and skips null entries, so callers
        /// get fewer items than users when the list holds nulls.
        /// </summary>
        private static IEnumerable<PelleMexParticipant> ConvertToParticipants(string recType, IEnumerable<User> users) {
            foreach (var user in users) {
                if (user != null) {
                    // When user.Email is null the resolver's primary SMTP address is used. If that
                    // is also null, the participant gets an empty string below.
                    var emailAddress = user.Email ?? AddressResolver.CreateInstance(AddinModule.CurrentInstance.HostMajorVersion).Resolve(user.Email)?.PrimarySmtpAddress;
                    // A missing last name gives the first name alone, with no trailing space.
                    // Every recipient type except "FR:" is marked as tracked.
                    yield return new PelleMexParticipant {
                        UserGuid = user.Guid,
                        EmailAddress = emailAddress ?? string.Empty,
                        Name = string.IsNullOrEmpty(user.LastName) ? user.FirstName : $"{user.FirstName} {user.LastName}",
                        RecipientType = recType,
                        IsTracked = recType != "FR:"
                    };
                }
            }
        }

        /// <summary>
        /// Chooses the title or content resource key for the action, then fills the &lt;name&gt;,
        /// &lt;date&gt; and &lt;time&gt; placeholders. Date and time use the current culture's
        /// short formats.
        /// </summary>
        private string FormatTooltip(TooltipAction action, bool isTitle, string userName, DateTime date) {
            return (isTitle
                    ? SecMsgResources.Instance.GetString("pellemex.tooltips.tracking.{0}.title", action)
                    : SecMsgResources.Instance.GetString("pellemex.tooltips.tracking.{0}.content", action))
                .Replace("<name>", userName)
                .Replace("<date>", date.ToShortDateString())
                .Replace("<time>", date.ToShortTimeString());
        }

        #endregion
    }
}
