/*
 * Shows a modal dialog with a message's portal name, creation date, tracking number and status,
 * plus a QR code that loads in the background.
 */
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.client.OL.OutlookToolbar.Wpf;
using System;
using torvelia.Client.ToolbarUi;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.SecureMessagingRestClient;
using NLog;
using System.Windows.Threading;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using RestSharp;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public class ShowMessageTrackingNumberDetailsCommand : BasicCommand
    {

        private SecureMessageViewModel message;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ShowMessageTrackingNumberDetailsCommand(SecureMessageViewModel message)
        {
            this.message = message;
        }

        public override void OnExecute(object parameter)
        {
            var window = new TrackingNumberWindow();
            var vm = new MessageTrackingNumberViewModel();
            // Failures while filling the view model are logged, and the dialog still opens with
            // whatever was already set.
            try
            {
                vm.PortalName = message.Binding?.ServiceSettings?.ServiceName;
                // With no tracking info, the date falls back to today.
                vm.Date = message?.TrackingInfo?.DateCreated ?? DateTime.Today;
                vm.TrackingNumber = message.MessageGuid;
                vm.Status = message.TrackingInfo?.Status;
                vm.CopyToClipboardCommand = new ActionCommand(() =>
                    {
                        // The "N" format copies the GUID as 32 hex digits without hyphens.
                        System.Windows.Clipboard.SetText(message.MessageGuid.ToString("N"));
                    });
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            // kickoff qr code on separate thread so it doesn't get in the way
            Task.Run(async () =>
            {
                try
                {
                    // The QR request runs on the thread pool while ShowDialog blocks this thread.
                    // The image is built and set through the window's dispatcher, since WPF
                    // objects belong to the UI thread, so the code appears once it has downloaded.
                    var restClient = await message.GetClient();
                    var qrResponse = await restClient.ExecuteTaskAsyncRaw(new DownloadMessageQrCode() { MessageGuid = message.MessageGuid }, Method.GET, message.Token);
                    byte[] imgBytes = qrResponse;
                    await window.Dispatcher.InvokeAsync(() =>
                    {
                        var imgSource = imgBytes.ToImage().ToImageSource();
                        vm.QrCodeImageSource = imgSource;
                    });
                }
                catch (Exception e)
                {
                    // A failed QR download is only logged, and the dialog stays open without an
                    // image.
                    logger.Error(e);
                }
            });
            window.DataContext = vm;
            // Cancel closes the window with a false result.
            vm.CancelCommand = window.CreateCloseCommand(false);
            window.SetOwnerToActiveOutlookWindow();
            window.ShowDialog();
        }
    }
}
