/*
 * Code-behind for a confirmation window; its content and behavior come from its XAML, loaded by
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for EsignatureConfirmForm.xaml
    /// </summary>
    public partial class EsignatureConfirmForm : Window
    {
        public EsignatureConfirmForm()
        {
            this.InitializeComponent();
        }
    }
}
