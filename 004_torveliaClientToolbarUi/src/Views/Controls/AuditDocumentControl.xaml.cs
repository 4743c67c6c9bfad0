using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Views.Controls
{
    /// <summary>
    /// Document audit page over an <see cref="ViewModels.AuditDocumentViewModel"/>; its buttons run
    /// the model's AuditFileCommand and AuditHashCodeCommand.
    /// </summary>
    public partial class AuditDocumentControl : UserControl
    {
        public AuditDocumentControl()
        {
            this.InitializeComponent();
        }
    }
}
