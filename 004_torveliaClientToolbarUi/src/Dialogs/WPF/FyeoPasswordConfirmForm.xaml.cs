/*
 * Code-behind for a modal window that confirms a password before sending. Send checks the view
 * model and either raises an error flag for the view to display or closes with true. Cancel always
 * closes with false.
 */
using torvelia.Client.ToolbarUi.Utilities;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for FyeoPasswordConfirmForm.xaml
    /// </summary>
    public partial class FyeoPasswordConfirmForm : Window
    {
        public FyeoPasswordConfirmForm()
        {
            InitializeComponent();
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            FyeoConfirmPasswordVm Vm = this.DataContext as FyeoConfirmPasswordVm;
            // The empty check runs first, so an empty password shows only the empty-field error,
            // never the mismatch error.
            if (Vm.Password.Length == 0)
            {
                Vm.ShowEmptyError = true;
                return;
            }

            if (!Vm.IsMatch)
            {
                Vm.ShowError = true;
                return;
            }

            // Setting the result to true is what tells the caller that the passwords matched.
            DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
