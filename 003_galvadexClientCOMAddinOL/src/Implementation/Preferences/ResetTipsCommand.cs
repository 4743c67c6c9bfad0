namespace galvadex.Client.COMAddin.OL.Implementation.Preferences
{
    using torvelia.Client.ToolbarUi.Resources;
    using galvadex.client.OL.OutlookToolbar.Wpf;
    using galvadex.Client.COMAddin.OL.Dialogs;
    using galvadex.Client.COMAddin.OL.Legacy;

    /// <summary>
    /// Implements a command that, when invoked, will reset the "first time actions" flag.
    /// This will cause the tips for the management console and inbox to display again.
    /// </summary>
    public class ResetTipsCommand : BasicCommand
    {
        /// <summary>
        /// Handles execution of the command.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public override void OnExecute(object parameter)
        {
            // Zero clears the first-time-actions flag, so the tips show again. It is saved before
            // the dialog so the reset holds even if the dialog fails.
            AddinModule.Preferences.FirstTimeActions = 0;
            AddinModule.Preferences.Save();

            ToolbarMessage.ShowMessage(
                SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.ResetTipsConfirmationDialogBody],
                SecMsgResources.Instance[SecMsgAddinResourceKey.Preferences.ResetTipsConfirmationDialogTitle],
                EMail2MsgBoxType.e2mOK);
        }
    }
}
