/*
 * A user control whose shown code does one thing: its constructor calls InitializeComponent to
 * build the content defined in its markup.
 */
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules {
    /// <summary>
    /// Interaction logic for EditingOverview.xaml
    /// </summary>
    public partial class EditingOverview : UserControl {
        public EditingOverview() {
            InitializeComponent();
        }
    }
}
