/*
 * A user control whose shown code only builds its markup content via InitializeComponent and keeps
 * a static per-class NLog logger.
 */
using torvelia.Client.ToolbarUi.ViewModels;
using NLog;
using System.Windows;
using System.Windows.Controls;
using galvadex.client.OL.OutlookToolbar.Wpf;

namespace torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules
{
    public partial class ReadingMessageDetails : UserControl
    {
        private static readonly Logger logger = NLog.LogManager.GetCurrentClassLogger();

       public ReadingMessageDetails() {
            InitializeComponent();
        }

    }
}
