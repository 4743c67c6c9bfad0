/*
 * Code-behind for a window whose content and behavior are declared in its XAML and loaded by
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for TrackingNumberWindow.xaml
    /// </summary>
    public partial class TrackingNumberWindow : System.Windows.Window
    {
        public TrackingNumberWindow()
        {
            this.InitializeComponent();
        }
    }
}
