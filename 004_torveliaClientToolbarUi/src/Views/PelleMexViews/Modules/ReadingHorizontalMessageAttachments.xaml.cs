/*
 * A user control with no logic of its own in the shown code; the constructor only calls
 * InitializeComponent to build its markup-defined content.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules
{
    /// <summary>
    /// Interaction logic for ReadingHorizontalMessageAttachments.xaml
    /// </summary>
    public partial class ReadingHorizontalMessageAttachments : UserControl
    {
        public ReadingHorizontalMessageAttachments()
        {
            InitializeComponent();
        }
    }
}
