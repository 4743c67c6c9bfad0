using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Recall dialog over a <see cref="RecallMessageVm"/>; its buttons run the model's
    /// RecallJustThisMessageCommand and TotalRecallCommand, which close the dialog themselves.
    /// </summary>
    public partial class RecallMessageForm : Window
    {
        public RecallMessageForm()
        {
            this.InitializeComponent();
        }
    }
}
