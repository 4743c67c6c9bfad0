/*
 * The constructor sets the calling thread's formatting culture to the resource culture, and that
 * culture stays in effect after the window closes.
 */
using torvelia.Client.ToolbarUi.Resources;
using System.Threading;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for ExpiryDateForm.xaml
    /// </summary>
    public partial class ExpiryDateForm : Window
    {
        public ExpiryDateForm()
        {
            this.InitializeComponent();
            Thread.CurrentThread.CurrentCulture = SecMsgResources.Culture;
        }
    }
}
