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

        public static readonly DependencyProperty InvitesRemainingProperty = DependencyProperty.Register("InvitesRemaining", typeof(int), typeof(OutOfInvitationsPage));
        public static readonly DependencyProperty InvitesRequestedProperty = DependencyProperty.Register("InvitesRequested", typeof(int), typeof(OutOfInvitationsPage));

        /// <summary>Invitations the sender has left.</summary>
        public int InvitesRemaining { get => (int)GetValue(InvitesRemainingProperty); set => SetValue(InvitesRemainingProperty, value); }

        /// <summary>New recipients the message would invite.</summary>
        public int InvitesRequested { get => (int)GetValue(InvitesRequestedProperty); set => SetValue(InvitesRequestedProperty, value); }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.onClose != null && this.onClose.CanExecute(null))
            {
                this.onClose.Execute(null);
            }
        }
    }
}
