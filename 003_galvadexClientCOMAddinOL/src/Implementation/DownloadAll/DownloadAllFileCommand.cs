/*
 * Runs a "download all" action for a secure message. It asks the user where to save a zip on the
 * UI thread, then reports the download to the server as a tracking call. After that it lets a
 * WebClient copy the file from the attachment's download link to the chosen path. On success the
 * attachment status goes from Pending to Downloading, then ThankYou, then back to Pending; any
 * failure returns it from Downloading to Pending and shows a general error toolbar message. The
 * enum given at construction fixes which attachment record every step reads through
 * GetDownloadAllAttachment.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.client.OL.OutlookToolbar.Wpf;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;
using Microsoft.Win32;
using NLog;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace galvadex.Client.COMAddin.OL.Implementation.DownloadAll
{
    /// <summary>
    /// One instance is bound to one message and one attachment kind, so every execution reuses the
    /// same message, name and attachment selection.
    /// </summary>
    public class DownloadAllFileCommand : AsyncCommand
    {
        private DownloadAllAttachmentTypeEnum _downloadAllAttachmentType;
        private string _name { get; set; }
        /// <summary>
        /// Bounds only the tracking request; the file transfer later has no timeout of its own.
        /// </summary>
        private readonly TimeSpan _cancellationTokenTimeSpan = TimeSpan.FromMinutes(5);
        private SecureMessageViewModel _message;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        
        public DownloadAllFileCommand(SecureMessageViewModel message, string name, DownloadAllAttachmentTypeEnum  downloadAllAttachmentTypeEnum)

        {
            _message = message;
            _name = name;
            _downloadAllAttachmentType = downloadAllAttachmentTypeEnum;
        }

            /// <summary>
            /// The save dialog comes first, so a cancel leaves the status and server untouched. The
            /// client is fetched and auto-authentication set up before the status moves to
            /// Downloading, so failures there never leave it stuck in Downloading.
            /// </summary>
            public override async Task ExecuteAsync(object parameter)
        {
            _logger.Info($"{_name}: clicked.");
            var path = await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
            {
                var dialog = new SaveFileDialog();
                // The default name carries the current date as month-day and two-digit year.
                dialog.FileName = $"Secure_Files_{DateTime.Now:MM-dd-yy}.zip";
                dialog.Filter = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.ZipFiles];
                dialog.Title = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.AttachmentDownload.DonwnloadAllQuestion] + " " + dialog.FileName;
                // ShowDialog returns a nullable bool; only an explicit true yields a path, and
                // both false and null return null.
                if (dialog.ShowDialog() == true)
                {
                    return dialog.FileName;
                }

                return null;
            });

            // A null or empty path means the dialog was dismissed, so nothing is tracked or
            // downloaded.
            if (string.IsNullOrEmpty(path))
            {
                _logger.Info($"{_name}: user cancel save file dialog window. Exiting...");
                return;
            }

            _logger.Info($"{_name}: user choose location for saving download all correctly.");

            var client = await AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(_message.Binding).GetClient();
            AccountAuthentication.SetupAutoAuthenticationUi(_message, client, _message.Token);
            // From here on, every exit without a finished download must move Downloading back to
            // Pending; each error path below does so.
            DownloadAllUtils.UpdateStatus(_message,_name,GetDownloadAllAttachment(),DownloadAllStatusEnum.Pending,DownloadAllStatusEnum.Downloading);
            try
            {
                var downloadAllGuid = GetDownloadAllAttachment().DownloadAllZipFileGuid;
                // A new token source per execution starts its five-minute countdown as soon as it
                // is created.
                var cancellationTokenClientSource = new CancellationTokenSource(_cancellationTokenTimeSpan);
                var response = await client.ExecuteTaskAsync(
                    new UpdateDownloadAllTracking() { DownloadAllGuid = downloadAllGuid.Value },
                    cancellationTokenClientSource.Token);
                // A response can arrive yet still carry errors in its status; any listed error is
                // treated as a failure, and the download never starts.
                if (response.Response?.ResponseStatus?.Errors?.Any() == true)
                {
                    _logger.Error($"{_name} - Error occured during updating tracking, Correlation Id: {response.GetHeader("X-Correlation-Id")},Error code: {response.Response?.ResponseStatus?.ErrorCode}, Error: {response.Response?.ResponseStatus?.Message}");

                    _logger.Info($"{_name}: Showing error toolbar message...");
                    DownloadAllUtils.UpdateStatus(_message,_name,GetDownloadAllAttachment(),DownloadAllStatusEnum.Downloading,DownloadAllStatusEnum.Pending);
                    // The correlation id from the response header is shown to the user and logged,
                    // so the failed request can be matched to server logs.
                    ToolbarMessage.ShowMessage($"{SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorMessage]} <br/><br/> Correlation Id: {response.GetHeader("X-Correlation-Id")}",
                        SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorTitle],
                        EMail2MsgBoxType.e2mDismissReportError);
                    return;
                }
                _logger.Info($"{_name}: UpdateTracking for download all executed successfully.");
            }
            catch (Exception e)
            {
                // Exceptions from the client call or from reading the attachment end here; the
                // status is reverted the same way as for a reported error.
                _logger.Error($"{_name}: Error during updating tracking of downloading file. Error: + {e}");

                _logger.Info($"{_name}: Showing error toolbar message...");
                DownloadAllUtils.UpdateStatus(_message,_name,GetDownloadAllAttachment(),DownloadAllStatusEnum.Downloading,DownloadAllStatusEnum.Pending);
                ToolbarMessage.ShowMessage(SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorMessage] ?? "",
                    SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorTitle],
                    EMail2MsgBoxType.e2mDismissReportError);
                return;
            }

            _logger.Info($"{_name}: Downloading... .");
            // DownloadZip runs on the UI thread. WebClient raises its progress and completed
            // events through the context captured when DownloadFileAsync is called, so the
            // handlers that update the view model run there too.
            await AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
            {
                DownloadZip(path);
            });
        }

        private DownloadAllAttachment GetDownloadAllAttachment()
        {
            // DownloadAllDocForApproval is used only for Documents; every other attachment
            // type, including any added later, falls back to DownloadAllSecureFile.
            return _downloadAllAttachmentType != DownloadAllAttachmentTypeEnum.Documents
                ? _message.DownloadAllSecureFile
                : _message.DownloadAllDocForApproval;
        }

        /// <summary>
        /// Starts the transfer and returns before it finishes. A new WebClient is created per call,
        /// and its two handlers carry the rest of the status flow.
        /// </summary>
        private void DownloadZip(string fileName)
        {
            try
            {
                WebClient webClient = new WebClient();
                var downloadLink =
                    GetDownloadAllAttachment().DownloadLink;
                var Uri = new Uri(downloadLink);
                // Subscribed before the download starts so no early event is missed.
                webClient.DownloadProgressChanged += DownloadProgressCallback;
                webClient.DownloadFileCompleted += DownloadCompletedCallback;
                // DownloadFileAsync returns at once, so this catch only covers setup failures such
                // as a malformed link; transfer errors reach DownloadCompletedCallback.
                webClient.DownloadFileAsync(Uri, fileName);
            }
            catch (Exception e)
            {
                _logger.Error($"{_name}: Error during downloading file. Error: + {e}");

                _logger.Info($"{_name}: Showing error toolbar message...");
                DownloadAllUtils.UpdateStatus(_message,_name,GetDownloadAllAttachment(),DownloadAllStatusEnum.Downloading,DownloadAllStatusEnum.Pending);
                ToolbarMessage.ShowMessage(SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorMessage] ?? "",
                    SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorTitle],
                    EMail2MsgBoxType.e2mDismissReportError);
            }
        }
        /// <summary>
        /// Signals the end of the transfer. The method is async void because it is an event
        /// handler; exceptions after the first await are not observed by any caller.
        /// </summary>
        private async void DownloadCompletedCallback(Object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Cancellation and transfer errors both take the failure path, reverting Downloading
            // to Pending.
            if (e.Cancelled || e.Error != null)
            {
                _logger.Error($"{_name}: Error during downloading file. Cancelled: {e.Cancelled}, Error: + {e.Error}");

                _logger.Info($"{_name}: Showing error toolbar message...");
                DownloadAllUtils.UpdateStatus(_message,_name,GetDownloadAllAttachment(),DownloadAllStatusEnum.Downloading,DownloadAllStatusEnum.Pending);
                ToolbarMessage.ShowMessage(SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorMessage] ?? "",
                    SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.GeneralErrorTitle],
                    EMail2MsgBoxType.e2mDismissReportError);
                return;
            }
            // Progress 100 means DownloadProgressCallback already ran the ThankYou sequence, so it
            // is skipped here to avoid a second transition. If the last progress event reported
            // less than 100, this handler sets 100 and runs the sequence itself.
            if (GetDownloadAllAttachment().DownloadAllDownloadingProgressValue != 100)
            {
                GetDownloadAllAttachment().DownloadAllDownloadingProgressValue = 100;
                _logger.Info(_name + ": download finish succesfully.");
                DownloadAllUtils.UpdateStatus(_message,_name,GetDownloadAllAttachment(),DownloadAllStatusEnum.Downloading,DownloadAllStatusEnum.ThankYou);
                // Leaves ThankYou visible for five seconds before returning to Pending.
                await Task.Delay(TimeSpan.FromSeconds(5));
                DownloadAllUtils.UpdateStatus(_message,_name,GetDownloadAllAttachment(),DownloadAllStatusEnum.ThankYou,DownloadAllStatusEnum.Pending);
            }
        }
        /// <summary>
        /// Stores each progress report on the attachment; the bound view model reads it. When the
        /// percentage reaches 100, the success sequence is run here instead of in the completed
        /// handler.
        /// </summary>
        private async void DownloadProgressCallback(Object sender, DownloadProgressChangedEventArgs e)
        {
            // WebClient derives the percentage from bytes received over the total size, e.g. 512
            // of 1024 bytes gives 50.
            GetDownloadAllAttachment().DownloadAllDownloadingProgressValue = e.ProgressPercentage;
            if (GetDownloadAllAttachment().DownloadAllDownloadingProgressValue == 100)
            {
                _logger.Info(_name + ": download finish succesfully.");
                DownloadAllUtils.UpdateStatus(_message,_name,GetDownloadAllAttachment(),DownloadAllStatusEnum.Downloading,DownloadAllStatusEnum.ThankYou);
                // Same five-second ThankYou display as in the completed handler; the 100 stored
                // above makes that handler skip its own sequence.
                await Task.Delay(TimeSpan.FromSeconds(5));
                DownloadAllUtils.UpdateStatus(_message,_name,GetDownloadAllAttachment(),DownloadAllStatusEnum.ThankYou,DownloadAllStatusEnum.Pending);
            }
        }
    }
}
