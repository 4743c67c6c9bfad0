using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Views.ContentViews.Pages {
    /// <summary>
    /// Interaction logic for DialogPage.xaml
    /// </summary>
    public partial class DialogPage : UserControl {
        /// <summary>
        /// Shows a DialogViewModel: its title, HTML message and up to three buttons.
        /// </summary>
        public DialogPage() {
            InitializeComponent();
        }
    }
} 
