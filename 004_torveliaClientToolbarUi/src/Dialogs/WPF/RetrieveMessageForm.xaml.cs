/*
 * Code-behind for a modal window shown while a message is being retrieved. The owner supplies a
 * cancellation token source and an unlock callback. Cancel signals the token and closes the
 * window, and Unlock runs the callback.
 */
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using System;
using System.Threading;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for RetrieveMessageForm.xaml
    /// </summary>
    public partial class RetrieveMessageForm : Window
    {
        public CancellationTokenSource TokenSource { get; set; }

        public Action UnlockAction { get; set; }

        public RetrieveMessageForm() : base()
        {
            InitializeComponent();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {

            // The null-conditional lets Cancel still close the window when no token source was
            // supplied.
            TokenSource?.Cancel();
            this.Close();
        }

        private void UnlockButton_Click(object sender, RoutedEventArgs e)
        {
            // UnlockAction must be assigned before the user clicks Unlock; the window calls it
            // directly with no null check.
            UnlockAction();
        }
    }

}
