using SecMsg.QueueMonitor.Views;
using System.Windows;

namespace SecMsg.QueueMonitor.Commands
{
    /// <summary>
    /// Toggles the attachments popup on the tray icon.
    /// </summary>
    public class ShowPopupCommand : galvadex.client.OL.OutlookToolbar.Wpf.BasicCommand
    {
        /// <summary>
        /// The flag tracks only this command's own toggles. If the balloon is closed some other
        /// way, the next click hides it instead of showing it.
        /// </summary>
        bool showing = false;
        public override void OnExecute(object parameter) {
            AttachmentsPopup customPopup = App.CurrentApp.Popup;
            // The balloon fades in with a 500 ms timeout argument.
            if(!showing) App.CurrentApp.NotifyIcon.ShowCustomBalloon(customPopup, System.Windows.Controls.Primitives.PopupAnimation.Fade, 500);
            else App.CurrentApp.NotifyIcon.HideBalloonTip();

            showing = !showing;
        }
    }
}
