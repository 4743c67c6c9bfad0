using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Dialogs.Pages
{
    /// <summary>
    /// Page of the TLS check of a basic message's recipients, over a
    /// <see cref="ViewModels.BasicMessageSendViewModel"/>; it shows only buttons, which run the
    /// model's ConfirmSendSecureCommand, SendAnywaysCommand and CloseCommand.
    /// </summary>
    public partial class BasicMessageSendingPage : UserControl
    {
        public BasicMessageSendingPage()
        {
            this.InitializeComponent();
        }
    }
}
