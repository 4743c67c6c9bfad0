/*
 * Carries one audited document's local path, hash code, validity flag and two commands, plus an
 * Attachment and an IAccountBinding. The Get/Set properties are keyed by their name strings, so
 * renaming a property means changing that string too.
 */
using System.Windows.Input;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecMsg.ClientLib.Utilities;

namespace torvelia.Client.ToolbarUi.ViewModels {
    public class AuditDocumentItemViewModel : ViewModelBase {
        public string LocalPath {
            get => Get("", "LocalPath");
            set => Set(value, "LocalPath");
        }

        public string HashCode {
            get => Get("", "HashCode");
            set => Set(value, "HashCode");
        }

        /// <summary>
        /// Attachment and Binding are plain auto-properties that bypass Get and Set, unlike every
        /// other member here.
        /// </summary>
        public Attachment Attachment { get; set; }

        public IAccountBinding Binding { get; set; }

        public bool IsValid {
            get => Get(false, "IsValid");
            set => Set(value, "IsValid");
        }

        public ICommand AuditAnotherDocumentCommand {
            get => Get((ICommand) null, "AuditAnotherDocumentCommand");
            set => Set(value, "AuditAnotherDocumentCommand");
        }

        public ICommand ViewDocumentCommand {
            get => Get((ICommand) null, "ViewDocumentCommand");
            set => Set(value, "ViewDocumentCommand");
        }
    }
} 
