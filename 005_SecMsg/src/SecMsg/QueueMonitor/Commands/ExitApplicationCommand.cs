/*
 * Tray command that shuts down the whole application when executed, ignoring its parameter.
 */
namespace SecMsg.QueueMonitor.Commands
{
    public class ExitApplicationCommand : galvadex.client.OL.OutlookToolbar.Wpf.BasicCommand
    {
        public override void OnExecute(object parameter)
        {
            App.CurrentApp.Shutdown();
        }
    }
}
