using System.Collections.ObjectModel;
using torvelia.Client.ToolbarUi;

namespace SecMsg.QueueMonitor.ViewModels
{
    /// <summary>
    /// What the tray shows: the uploads waiting or running, newest first.
    /// </summary>
    public class QueueMonitorViewModel : ViewModelBase
    {
        public ObservableCollection<UploadingFileViewModel> Files { get; } = new ObservableCollection<UploadingFileViewModel>();
    }
}
