using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Dialogs.Pages
{
    /// <summary>
    /// Page asking whether to invite the new users, over an
    /// <see cref="ViewModels.InviteNewUsersViewModel"/>; its buttons run the model's
    /// ConfirmCommand and CancelCommand.
    /// </summary>
    public partial class ConfirmInviteNewUsersPage : UserControl
    {
        public ConfirmInviteNewUsersPage()
        {
            this.InitializeComponent();
        }
    }
}
