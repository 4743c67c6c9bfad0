using torvelia.Client.ToolbarUi.ProxyClasses.Response;
using torvelia.Client.ToolbarUi.ViewModels;
using HtmlRenderer.Core;
using HtmlRenderer.WPF;
using NLog;
using System.Windows;
using System.Windows.Controls;
using torvelia.Client.ToolbarUi.Converter;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.client.Toolbar.Ui.Wpf.ViewModels;
using galvadex.client.Toolbar.Ui.Wpf.Bootstrap;
using galvadex.client.Toolbar.Ui.Wpf;
using galvadex.client.OL.OutlookToolbar.Config;
using MilaVia.PowerTools.Extensions;
using EO.WebBrowser.DOM;

namespace torvelia.Client.ToolbarUi.Views.PelleMexViews.Modules
{
    public partial class ReadingMessageDetails : UserControl
    {
        private static readonly Logger logger = NLog.LogManager.GetCurrentClassLogger();

       /// <summary>
       /// Builds the visual tree declared in the XAML; the logger is available for handlers
       /// attached there.
       /// </summary>
       public ReadingMessageDetails() {
            InitializeComponent();
        }

    }
}
