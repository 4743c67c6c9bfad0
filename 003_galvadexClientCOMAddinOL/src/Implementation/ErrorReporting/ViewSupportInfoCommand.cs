namespace galvadex.Client.COMAddin.OL.Implementation.ErrorReporting
{
    using torvelia.Client.ToolbarUi.Resources;
    using galvadex.client.OL.OutlookToolbar.Wpf;
    using galvadex.Client.COMAddin.OL.Dialogs;
    using galvadex.Client.COMAddin.OL.Legacy;

    /// <summary>
    /// Describes a command that, when invoked, displays support data in the user's
    /// default browser.
    /// </summary>
    public class ViewSupportInfoCommand : BasicCommand
    {
        /// <summary>
        /// Handles this command. Displays support data in the user's
        /// default browser.
        /// </summary>
        /// <param name="parameter">Unused.</param>
        public override void OnExecute(object parameter)
        {
            // Opens the log path in the default browser; what appears depends on what that path
            // points to.
            CUtils.OpenDefaultBrowser(AddinModule.LogPath);
        }
    }
}
