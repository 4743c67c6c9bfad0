/*
 * Shows the registration dialog, filled from the secure message view model, as a modal window
 * owned by the main window.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using galvadex.client.OL.OutlookToolbar.Wpf;
using System.Windows.Forms.Integration;

namespace galvadex.Client.COMAddin.OL.Implementation.PelleMex
{
    public class ShowPenInfoCommand : BasicCommand
    {
        private readonly SecureMessageViewModel vm;

        public ShowPenInfoCommand(SecureMessageViewModel vm)
        {
            this.vm = vm;
        }

        public override void OnExecute(object parameter)
        {
            RegistrationForm form = new RegistrationForm();
            form.SetOwnerToMainWindow();
            form.DataContext = RegistrationViewModel.FromPelleMex(vm);
            // Lets the WPF window receive keyboard input from a Windows Forms message loop.
            ElementHost.EnableModelessKeyboardInterop(form);
            form.ShowDialog();
        }
    }
}
