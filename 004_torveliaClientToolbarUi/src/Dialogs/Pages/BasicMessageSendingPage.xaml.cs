using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Dialogs.Pages
{
    /// <summary>
    /// Page showing the TLS check of a basic message's recipients, over a
    /// <see cref="ViewModels.BasicMessageSendViewModel"/>; its buttons run the model's
    /// ConfirmSendSecureCommand, SendAnywaysCommand and CloseCommand.
    /// </summary>
    public partial class BasicMessageSendingPage : UserControl
    {
        public BasicMessageSendingPage()
        {
            this.InitializeComponent();
        }
    }
}
