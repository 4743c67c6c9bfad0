/*
 * A MailAttachment with an added settable FolderName string.
 */
namespace torvelia.Client.ToolbarUi.ViewModels {
    public class FolderFileAttachmentViewModel : MailAttachment {
        public string FolderName { get; set; }
    }
} 
