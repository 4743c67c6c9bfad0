/*
 * Starts and tracks a server-side "download all" zip for either the documents or the secure files
 * of a secure message. ExecuteAsync marks that attachment set as downloading and gets a client for
 * the message's session. It then either reuses a zip guid already stored on the set or asks the
 * server to create one with InitDownloadAll. PreparingUpdateProgressAsync then polls the zip's
 * progress, writes the progress and the final download link onto the set on the UI thread, and
 * marks the set available once both are present. Server errors, a missing guid or link, and
 * exceptions each log, reset the status, show a toolbar error and stop.
 */
using NLog;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using Resources = torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Legacy;
using RestSharp;

namespace galvadex.Client.COMAddin.OL.Implementation.DownloadAll
{
    /// <summary>
    /// The command works on one attachment set of one message, fixed by the constructor arguments;
    /// ExecuteAsync is its entry point.
    /// </summary>
    public class DownloadAllCombineFilesCommand : AsyncCommand
    {
        /// <summary>
        /// Each server call gets its own token source with this five-minute limit, so a stalled
        /// request is cancelled and ends up in a catch block as an exception.
        /// </summary>
        private readonly TimeSpan _cancellationTokenTimeSpan = TimeSpan.FromMinutes(5);
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        private DownloadAllAttachment _downloadAllAttachment;
        private DownloadAllAttachmentTypeEnum _downloadAllAttachmentType;
        private SecureMessageViewModel _message;
        /// <summary>
        /// Used as the prefix of most log lines and passed to every DownloadAllUtils.UpdateStatus
        /// call.
        /// </summary>
        public string _name { get; set; }
        public DownloadAllCombineFilesCommand(SecureMessageViewModel message, string name, DownloadAllAttachmentTypeEnum downloadAllAttachmentTypeEnum)
        {
            _name = name;
            _downloadAllAttachmentType = downloadAllAttachmentTypeEnum;
            _downloadAllAttachment = downloadAllAttachmentTypeEnum == DownloadAllAttachmentTypeEnum.Documents ? message.DownloadAllDocForApproval : message.DownloadAllSecureFile;
            _message = message;
        }

        /// <summary>
        /// Returns after a failure without throwing; the outcome is visible only through the
        /// attachment status, the logs and the toolbar message.
        /// </summary>
        public override async Task ExecuteAsync(object parameter)
        {
            _logger.Info(_name + ": clicked.");
            //set attachment status to downloading only if user decide to download attachment - in other case it will be set to Canceled status.
            DownloadAllUtils.UpdateStatus(_message, _name, GetDownloadAllAttachment(), DownloadAllStatusEnum.NotAvailable, DownloadAllStatusEnum.Downloading);

            // The session is looked up from the message's binding, so the requests below go to the
            // account the message belongs to.
            SecureMessagingClient secureMessageClient = await AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(_message.Binding).GetClient();
            AccountAuthentication.SetupAutoAuthenticationUi(_message, secureMessageClient, _message.Token);


            // ZIP is already prepared, just start download our zip file
            if (GetDownloadAllAttachment().DownloadAllZipFileGuid != null && String.IsNullOrEmpty(GetDownloadAllAttachment().DownloadLink))
            {
                // Taken only when an earlier run stored a zip guid and no link is set yet. A guid
                // with a link already set falls to the else branch and requests a new zip.
                await PreparingUpdateProgressAsync(secureMessageClient, GetDownloadAllAttachment(), GetDownloadAllAttachment().DownloadAllZipFileGuid.Value);
            }
            else
            {
                // Starts as Guid.Empty but is overwritten by the response value before use.
                Guid? downloadAllGuid = Guid.Empty;

                try
                {
                    var source = new CancellationTokenSource(_cancellationTokenTimeSpan);
                    // The attachment type is sent as the enum member's name, and the message guid
                    // as its string form.
                    SecureMessagingClientResult<InitDownloadAllResponse> result = await secureMessageClient.ExecuteTaskAsync(new InitDownloadAll { MessageGuid = _message.MessageGuid.ToString(), Type = _downloadAllAttachmentType.ToString() }, source.Token);
                    // True only when the response and its status exist and the error list is
                    // non-empty; a missing response passes on to the null-guid check below.
                    if (result.Response?.ResponseStatus?.Errors.Any() == true)
                    {
                        _logger.Error($"{_name}: Error occured during preparing download all of attachments, Correlation Id: {result?.GetHeader("X-Correlation-Id")},Error code: {result.Response?.ResponseStatus?.ErrorCode}, Error: {result.Response?.ResponseStatus?.Message}");
                        _logger.Info($"{_name}: Showing error toolbar message...");
                        // Passing Downloading and then NotAvailable reverses the call made at the
                        // start, so the attachment set does not stay in the downloading state.
                        DownloadAllUtils.UpdateStatus(_message, _name, GetDownloadAllAttachment(), DownloadAllStatusEnum.Downloading, DownloadAllStatusEnum.NotAvailable);
                        ToolbarMessage.ShowMessage(Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorMessage] + " <br/><br/> Correlation Id: " + result?.GetHeader("X-Correlation-Id"), Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorTitle], EMail2MsgBoxType.e2mDismissReportError);
                        return;
                    }

                    downloadAllGuid = result.Response?.DownloadAllGuid;

                    // A response without errors but also without a guid has nothing to poll, so it
                    // is handled as a failure.
                    if (downloadAllGuid == null)
                    {
                        _logger.Error($"{_name}: Preparing attachments for zipping failed. Empty download all zip file guid is returned!. Correlation Id: {result?.GetHeader("X-Correlation-Id")}");
                        _logger.Info($"{_name}: Showing error toolbar message...");
                        DownloadAllUtils.UpdateStatus(_message, _name, GetDownloadAllAttachment(), DownloadAllStatusEnum.Downloading, DownloadAllStatusEnum.NotAvailable);
                        ToolbarMessage.ShowMessage(Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorMessage] + " <br/><br/> Correlation Id: " + result?.GetHeader("X-Correlation-Id"), Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorTitle], EMail2MsgBoxType.e2mDismissReportError);
                        return;
                    }

                    // The guid is written onto the message's own property, which
                    // GetDownloadAllAttachment reads, so a later click can take the reuse branch
                    // above.
                    if (_downloadAllAttachmentType == DownloadAllAttachmentTypeEnum.Documents)
                    {
                        _message.DownloadAllDocForApproval.DownloadAllZipFileGuid = downloadAllGuid;
                    }
                    else
                    {
                        _message.DownloadAllSecureFile.DownloadAllZipFileGuid = downloadAllGuid;
                    }
                }
                catch (Exception e)
                {
                    // Also catches the cancellation after five minutes. No result exists here, so
                    // the toolbar text carries no correlation id.
                    _logger.Error(string.Format("{0}: Preparing attachments for zipping failed. Error {1}", _name, e));
                    _logger.Info($"{_name}: Showing error toolbar message...");
                    DownloadAllUtils.UpdateStatus(_message, _name, GetDownloadAllAttachment(), DownloadAllStatusEnum.Downloading, DownloadAllStatusEnum.NotAvailable);
                    ToolbarMessage.ShowMessage(Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorMessage], Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorTitle], EMail2MsgBoxType.e2mDismissReportError);
                    return;
                }

                // downloadAllGuid is not null here because the null case returned above.
                await   PreparingUpdateProgressAsync(secureMessageClient, GetDownloadAllAttachment(), downloadAllGuid.Value);
            }

        }

        /// <summary>
        /// Reads the property from _message on every call, so it returns whatever object the
        /// message holds at that moment.
        /// </summary>
        private DownloadAllAttachment GetDownloadAllAttachment()
        {
            return _downloadAllAttachmentType == DownloadAllAttachmentTypeEnum.Documents ? _message.DownloadAllDocForApproval : _message.DownloadAllSecureFile;
        }


        private async Task PreparingUpdateProgressAsync(SecureMessagingClient secureMessagingClient, DownloadAllAttachment downloadAllAttachment, Guid downloadAllZipFileGuid)
        {
            // Ends once the stored progress reaches 100 or more; if it is already 100 on entry, no
            // request is sent.
            while (downloadAllAttachment.DownloadAllPreparingProgressValue < 100)
            {
                #region UpdateFeelds
                try
                {
                    var source = new CancellationTokenSource(_cancellationTokenTimeSpan);
                    SecureMessagingClientResult<DownloadAllZipProgressResponse> r = new SecureMessagingClientResult<DownloadAllZipProgressResponse>(null, false, null);
                    // Uses a GET request that carries only the zip guid.
                    r = await secureMessagingClient.ExecuteTaskAsync(new DownloadAllZipProgress { DownloadAllGuid = downloadAllZipFileGuid }, Method.GET, source.Token);

                    // Any server-reported error stops polling at once; no retry is attempted.
                    if (r.Response?.ResponseStatus?.Errors.Any() == true)
                    {
                        _logger.Error($"DOWNLOAD_ALL - Error occured during evaluating and obtaining progress of preparing download all zip file, Correlation Id: {r?.GetHeader("X-Correlation-Id")},Error code: {r.Response?.ResponseStatus?.ErrorCode}, Error: {r.Response?.ResponseStatus?.Message}");
                        _logger.Info($"DOWNLOAD_ALL - Showing error toolbar message...");
                        DownloadAllUtils.UpdateStatus(_message, _name, GetDownloadAllAttachment(), DownloadAllStatusEnum.Downloading, DownloadAllStatusEnum.NotAvailable);
                        ToolbarMessage.ShowMessage(Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorMessage] + " <br/><br/> Correlation Id: " + r?.GetHeader("X-Correlation-Id"), Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorTitle], EMail2MsgBoxType.e2mDismissReportError);
                        return;
                    }

                    // The wait comes after the request and before the result is applied, so each
                    // round takes at least two seconds plus the request time.
                    await Task.Delay(TimeSpan.FromSeconds(2));

                    // Progress and link are bound to the UI, so they are set on the UI thread;
                    // awaiting this means the loop condition sees the new value.
                    await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                    {
                        // A missing response gives 0, so polling just continues instead of
                        // failing.
                        downloadAllAttachment.DownloadAllPreparingProgressValue = r.Response?.Progress ?? 0;

                        if (downloadAllAttachment.DownloadAllPreparingProgressValue == 100)
                        {
                            if (String.IsNullOrEmpty(r.Response?.DownloadLink))
                            {
                                _logger.Error($"{_name}: Preparing finished, but download link is empty! Correlation Id: {r?.GetHeader("X-Correlation-Id")}");
                                _logger.Info($"DOWNLOAD_ALL - Showing error toolbar message...");
                                DownloadAllUtils.UpdateStatus(_message, _name, GetDownloadAllAttachment(), DownloadAllStatusEnum.Downloading, DownloadAllStatusEnum.NotAvailable);
                                ToolbarMessage.ShowMessage(Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorMessage] + " <br/><br/> Correlation Id: " + r?.GetHeader("X-Correlation-Id"), Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorTitle], EMail2MsgBoxType.e2mDismissReportError);
                                // This return leaves only the lambda. The loop still ends because
                                // progress is 100, and the check after the loop fails on the empty
                                // link, so Available is not set.
                                return;
                            }
                            else
                            {
                                downloadAllAttachment.DownloadLink = r.Response?.DownloadLink;
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    _logger.Error(string.Format("{0}: Checking progress of preparing attachments for zipping failed Error {1}", _name, e));
                    _logger.Info($"{_name}: Showing error toolbar message...");
                    DownloadAllUtils.UpdateStatus(_message, _name, GetDownloadAllAttachment(), DownloadAllStatusEnum.Downloading, DownloadAllStatusEnum.NotAvailable);
                    ToolbarMessage.ShowMessage(Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorMessage], Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorTitle], EMail2MsgBoxType.e2mDismissReportError);
                    return;
                }
                #endregion
            }
            // Example: the server reports 40, then 100 with a link. The first round stores 40 and
            // loops again; the second stores 100 and the link, so the loop exits and the status
            // moves from Downloading to Available.
            if (downloadAllAttachment.DownloadAllPreparingProgressValue == 100 && !String.IsNullOrEmpty(downloadAllAttachment.DownloadLink))
            {
                DownloadAllUtils.UpdateStatus(_message, _name, GetDownloadAllAttachment(), DownloadAllStatusEnum.Downloading, DownloadAllStatusEnum.Available);
            }
        }
    }
}
