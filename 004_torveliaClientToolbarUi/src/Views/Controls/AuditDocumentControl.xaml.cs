using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Views.Controls
{
    /// <summary>
    /// Document audit page over an <see cref="ViewModels.AuditDocumentViewModel"/>; its buttons run
    /// the model's AuditFileCommand, ShowAdvancedModeCommand, AuditHashCodeCommand and
    /// BackToFileAuditCommand, and each audited item's ViewDocumentCommand and
    /// AuditAnotherDocumentCommand.
    /// </summary>
    public partial class AuditDocumentControl : UserControl
    {
        public AuditDocumentControl()
        {
            this.InitializeComponent();
        }
    }
}
