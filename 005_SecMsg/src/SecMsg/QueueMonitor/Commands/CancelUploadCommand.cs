/*
 * Cancels one upload from the tray: executing it passes the file view model's attachment GUID to
 * the app's queue runner.
 */
using SecMsg.QueueMonitor.ViewModels;

namespace SecMsg.QueueMonitor.Commands
{
    public class CancelUploadCommand : galvadex.client.OL.OutlookToolbar.Wpf.BasicCommand
    {
        UploadingFileViewModel file;

        public CancelUploadCommand(UploadingFileViewModel fileVm)
        {
            file = fileVm;
        }

        public override void OnExecute(object parameter)
        {
            var app = App.CurrentApp;
            // CancelFile does nothing unless a running upload, or a folder of uploads, has this
            // GUID.
            app.Runner.CancelFile(file.AttachmentGuid);
        }
    }
}
