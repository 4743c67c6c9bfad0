using System;
using System.Windows.Input;
using SecMsg.ClientLib.Models;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using torvelia.Client.ToolbarUi;

namespace SecMsg.QueueMonitor.ViewModels
{
    /// <summary>
    /// One row of the uploads list: a file, or a folder whose files all report to the one row.
    /// </summary>
    public class UploadingFileViewModel : ViewModelBase
    {
        public UploadingFileViewModel(SecMsgAttachment attachment)
        {
            // A folder row takes the folder's Guid as its own, so every file of the folder finds
            // the same row by AttachmentGuid.
            AttachmentGuid = attachment.FolderGuid ?? attachment.AttachmentGuid;
            FolderGuid = attachment.FolderGuid;
            // A folder row falls back to the file name when the folder has no name.
            DisplayName = attachment.FolderGuid != null ? attachment.FolderName ?? attachment.FileName : attachment.FileName;
            // The size starts as this one file's length, even for a folder row.
            Size = attachment.FileLength;
        }

        public Guid AttachmentGuid { get => Get(Guid.Empty); set => Set(value); }
        public Guid? FolderGuid { get => Get<Guid?>(null); set => Set(value); }
        public string DisplayName { get => Get<string>(null); set => Set(value); }
        public long Size { get => Get(0L); set => Set(value); }
        public long BytesUploaded { get => Get(0L); set => Set(value); }
        public AttachmentStatusEnum AttachmentStatus { get => Get(AttachmentStatusEnum.UploadPending); set => Set(value); }
        public ICommand RemoveCommand { get => Get<ICommand>(); set => Set(value); }
    }
}
