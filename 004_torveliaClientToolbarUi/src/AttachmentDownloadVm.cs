namespace torvelia.Client.ToolbarUi
{
    /// <summary>
    /// The choice made for one download: where to save it, or nothing when cancelled.
    /// </summary>
    public class AttachmentDownloadVm : ViewModelBase
    {
        public enum AttachmentDownloadAction
        {
            Cancel,
            SaveAsFile
        }

        public string FileName { get => Get<string>(null); set => Set(value); }
        public string SaveAsFullPath { get => Get<string>(null); set => Set(value); }
        public AttachmentDownloadAction Action { get => Get(AttachmentDownloadAction.Cancel); set => Set(value); }
    }
}
