using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Views.ContentViews.Pages
{
    /// <summary>
    /// Page showing an HTML text, over a <see cref="ViewModels.SimpleHtmlPageViewModel"/>.
    /// </summary>
    public partial class SimpleHtmlMessagePage : UserControl
    {
        public SimpleHtmlMessagePage()
        {
            this.InitializeComponent();
        }
    }
}
