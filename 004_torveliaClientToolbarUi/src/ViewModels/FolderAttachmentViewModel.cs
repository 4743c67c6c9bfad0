/*
 * Marks a MailAttachment as a folder and appends .ZIP to DisplayName. The lower variant lowercases
 * only the extension, so Docs gives Docs.ZIP and Docs.zip.
 */
using System.Runtime.CompilerServices;

namespace torvelia.Client.ToolbarUi.ViewModels {
    public class FolderAttachmentViewModel : MailAttachment {
        private readonly string FolderExtension = ".ZIP";

        public string DisplayNameWithExtension => DisplayName + FolderExtension;
        public string DisplayNameWithExtensionLower => DisplayName + FolderExtension.ToLower();

        public FolderAttachmentViewModel() {
            IsFolder = true;
        }
    }
} 
