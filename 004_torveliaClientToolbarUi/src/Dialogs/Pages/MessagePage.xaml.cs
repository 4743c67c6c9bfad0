using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.Dialogs.Pages
{
    /// <summary>
    /// The in-pane form of MessageForm over a <see cref="Message"/>: each button marks the choice
    /// on the model, runs the model's command for that choice when one is set, and then raises
    /// SelectionMade so the caller can pop the page.
    /// </summary>
    public partial class MessagePage : UserControl
    {
        public event EventHandler SelectionMade;

        public MessagePage()
        {
            this.InitializeComponent();
        }

        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            Message message = this.DataContext as Message;
            if (message != null)
            {
                message.IsConfirmed = true;
                Run(message.ConfirmCommand);
            }
            this.SelectionMade?.Invoke(this, EventArgs.Empty);
        }

        private void AlternateButton_OnClick(object sender, RoutedEventArgs e)
        {
            Message message = this.DataContext as Message;
            if (message != null)
            {
                message.IsAlternate = true;
                Run(message.AlternateCommand);
            }
            this.SelectionMade?.Invoke(this, EventArgs.Empty);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Message message = this.DataContext as Message;
            if (message != null)
            {
                message.IsCancelled = true;
                Run(message.CancelCommand);
            }
            this.SelectionMade?.Invoke(this, EventArgs.Empty);
        }

        private static void Run(ICommand command)
        {
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
