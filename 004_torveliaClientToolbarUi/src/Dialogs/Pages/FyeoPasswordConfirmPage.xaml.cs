using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Dialogs.Pages
{
    /// <summary>
    /// Page asking for the eyes-only password twice, over a <see cref="FyeoConfirmPasswordVm"/>.
    /// Its buttons run the model's ConfirmCommand and CancelCommand; the empty and mismatch checks
    /// live in the commands the caller sets.
    /// </summary>
    public partial class FyeoPasswordConfirmPage : UserControl
    {
        public FyeoPasswordConfirmPage()
        {
            this.InitializeComponent();
        }
    }
}
