using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Views.ContentViews.Pages {
    /// <summary>
    /// Interaction logic for DialogPage.xaml
    /// </summary>
    public partial class DialogPage : UserControl {
        /// <summary>
        /// Hosts no content of its own; the XAML declares an empty control.
        /// </summary>
        public DialogPage() {
            InitializeComponent();
        }
    }
} 
