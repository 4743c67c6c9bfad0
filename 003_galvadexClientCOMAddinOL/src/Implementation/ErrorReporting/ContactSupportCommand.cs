namespace galvadex.Client.COMAddin.OL.Implementation.ErrorReporting
{
    using torvelia.Client.ToolbarUi;
    using torvelia.Client.ToolbarUi.Resources;
    using galvadex.client.OL.OutlookToolbar.Wpf;
    using galvadex.Client.COMAddin.OL.Dialogs;
    using galvadex.Client.COMAddin.OL.Legacy;

    /// <summary>
    /// Describes a command that, when invoked, initiates a support request.
    /// The command queries for the portal user.
    /// </summary>
    public class ContactSupportCommand : BasicCommand
    {
        /// <summary>
        /// The view model.
        /// </summary>
        private readonly ReportErrorVm Vm;

        /// <summary>
        /// Initializes a new instance of the ContactSupportCommand class.
        /// </summary>
        /// <param name="vm">The view model.</param>
        public ContactSupportCommand(ReportErrorVm vm)
        {
            this.Vm = vm;
        }

        /// <summary>
        /// Handles the given command. Verifies that an email address is present
        /// for the portal user. Notifies if none is given, otherwise closes the
        /// owning modal dialog.
        /// </summary>
        /// <param name="parameter">The command data.</param>
        public override void OnExecute(object parameter)
        {
            // An empty or null address stops the command here and the dialog stays open so the
            // user can enter one.
            if (string.IsNullOrEmpty(this.Vm.EmailAddress))
            {
                ToolbarMessage.ShowMessage(
                    SecMsgResources.Instance[SecMsgAddinResourceKey.ContactSupport.EmailAddressMissing],
                    SecMsgResources.Instance[SecMsgAddinResourceKey.ContactSupport.PortalUserMissing],
                    EMail2MsgBoxType.e2mOK);
                return;
            }

            // Closes the owning dialog with a positive result only when an address is present.
            this.RaiseCloseRequested( true );
        }
    }
}
