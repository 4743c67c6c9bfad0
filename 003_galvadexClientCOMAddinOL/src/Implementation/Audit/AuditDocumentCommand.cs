/*
 * Opens a modal 800 by 800 audit dialog centred on the main window. It wires a new view model with
 * two commands that both act on that view model, and passes in the first name from the default
 * account binding when there is one.
 */
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using NLog;
using System.Windows;
using torvelia.Client.ToolbarUi.Views.Controls;

namespace galvadex.Client.COMAddin.OL.Implementation.Audit
{
    public class AuditDocumentCommand : BasicCommand
    {
        public override void OnExecute(object parameter)
        {
            AuditDocumentControl ctrl = new AuditDocumentControl();
            var dlg = new PageDialog(null) { Width = 800, Height = 800, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dlg.SetOwnerToMainWindow();
            AuditDocumentViewModel vm = new AuditDocumentViewModel();
            vm.AuditFileCommand = new OpenAndAuditDocCommand(vm);
            vm.AuditHashCodeCommand = new OpenAndAuditDocCommand(vm, null, true);


            // Only a missing default binding is tolerated here. The name is copied to the view
            // model only when it is not null; otherwise the view model keeps its own user name.
            var userName = SecureAccountBinding.Default?.UserSettings.FirstName;
            if (userName != null)
                vm.UserName = userName;
            ctrl.DataContext = vm;
            dlg.Push(ctrl, preserve: false);
            dlg.ShowDialog();

        }
    }
}
