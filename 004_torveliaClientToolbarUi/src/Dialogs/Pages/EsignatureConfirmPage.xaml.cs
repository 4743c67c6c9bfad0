using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Dialogs.Pages
{
    /// <summary>
    /// Page confirming the documents sent for signature, over a
    /// <see cref="ViewModels.ConfirmEsignatureViewModel"/>; its buttons run the model's
    /// ConfirmCommand and CancelCommand.
    /// </summary>
    public partial class EsignatureConfirmPage : UserControl
    {
        public EsignatureConfirmPage()
        {
            this.InitializeComponent();
        }
    }
}
