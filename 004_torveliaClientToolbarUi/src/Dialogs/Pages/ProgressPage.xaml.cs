using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Dialogs.Pages
{
    /// <summary>
    /// Page showing the progress of a send or a retrieval; its DataContext is a
    /// <see cref="ProgressViewModel"/> that the caller sets and updates through the page's
    /// Dispatcher.
    /// </summary>
    public partial class ProgressPage : UserControl
    {
        public ProgressPage()
        {
            this.InitializeComponent();
        }
    }
}
