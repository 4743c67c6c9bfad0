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
        /// The popup is showing when it is the icon's balloon now; a completion balloon that
        /// replaced it leaves the next click to show it again.
        /// </summary>
        public override void OnExecute(object parameter) {
            AttachmentsPopup customPopup = App.CurrentApp.Popup;
            // The balloon fades in and stays until the next click closes it.
            if(App.CurrentApp.NotifyIcon.CustomBalloon != customPopup) App.CurrentApp.NotifyIcon.ShowCustomBalloon(customPopup, System.Windows.Controls.Primitives.PopupAnimation.Fade, null);
            else App.CurrentApp.NotifyIcon.CloseBalloon();
        }
    }
}
