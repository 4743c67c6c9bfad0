using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// About box over an <see cref="ViewModels.AboutViewModel"/>; its button runs the model's
    /// CloseCommand, whose close request the caller connects to this window.
    /// </summary>
    public partial class AboutForm : Window
    {
        public AboutForm()
        {
            this.InitializeComponent();
        }
    }
}
