using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Contact-support dialog over a <see cref="ReportErrorVm"/>; its buttons run the model's
    /// ContactSupportCommand and ViewSupportInfoCommand.
    /// </summary>
    public partial class ReportErrorForm : Window
    {
        public ReportErrorForm()
        {
            this.InitializeComponent();
        }
    }
}
