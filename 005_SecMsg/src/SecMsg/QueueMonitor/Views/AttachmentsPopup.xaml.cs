using System.Windows.Controls;

namespace SecMsg.QueueMonitor.Views
{
    /// <summary>
    /// The tray popup: the uploads with a button to cancel each.
    /// </summary>
    public partial class AttachmentsPopup : UserControl
    {
        public AttachmentsPopup()
        {
            InitializeComponent();
        }
    }
}
