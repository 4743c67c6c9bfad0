using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.Dialogs.Pages
{
    /// <summary>
    /// Page telling the sender that no messages remain; its button runs the command given to the
    /// constructor, which releases the waiting send.
    /// </summary>
    public partial class NoMessagesRemainingPage : UserControl
    {
        private readonly ICommand onClose;

        public NoMessagesRemainingPage(ICommand onClose)
        {
            this.onClose = onClose;
            this.InitializeComponent();
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.onClose != null && this.onClose.CanExecute(null))
            {
                this.onClose.Execute(null);
            }
        }
    }
}
