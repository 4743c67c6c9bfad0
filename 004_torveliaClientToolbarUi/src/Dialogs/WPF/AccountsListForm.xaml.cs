/*
 * Code-behind for a window whose Ok button only closes it. Its data context is expected to hold an
 * AccountsList.
 */
using torvelia.Client.ToolbarUi.Utilities;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    public partial class AccountsListForm : Window
    {
        public AccountsListForm() : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Typed view of the data context. The cast throws InvalidCastException if the context is
        /// anything other than an AccountsList.
        /// </summary>
        private AccountsList Vm => (AccountsList)this.DataContext;
        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           
            this.Close();
        }
    }
}
