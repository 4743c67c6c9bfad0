using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Logika interakcji dla klasy DebugForm.xaml
    /// </summary>
    public partial class DebugForm : Window
    {
        public string JsonText { get; set; }
        public DebugForm()
        {
            InitializeComponent();
            // Bindings read JsonText from this window, but it raises no change notification, so
            // set it before the window is shown.
            DataContext = this;
        }
    }
}
