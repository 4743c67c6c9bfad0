using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.Dialogs.Pages
{
    /// <summary>
    /// Page telling the sender that the invitations left do not cover the new recipients; its
    /// button runs the command given to the constructor, which releases the waiting send.
    /// </summary>
    public partial class OutOfInvitationsPage : UserControl
    {
        private readonly ICommand onClose;

        public OutOfInvitationsPage(ICommand onClose)
        {
            this.onClose = onClose;
            this.InitializeComponent();
        }

        /// <summary>Invitations the sender has left.</summary>
        public int InvitesRemaining { get; set; }

        /// <summary>New recipients the message would invite.</summary>
        public int InvitesRequested { get; set; }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.onClose != null && this.onClose.CanExecute(null))
            {
                this.onClose.Execute(null);
            }
        }
    }
}
