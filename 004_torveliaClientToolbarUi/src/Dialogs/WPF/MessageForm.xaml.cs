/*
 * Code-behind for a general message dialog driven by a Message view model. Confirm, cancel and
 * alternate buttons record their choice both as a flag on the Message and in the window's
 * DialogResult. When a Message becomes the data context, it gets a report-an-error command if it
 * has none. That command closes this dialog and opens a modal ReportErrorForm. The form is filled
 * with the message body, with its HTML wrapper removed, and the running assembly's version.
 */
using torvelia.Client.ToolbarUi.Resources;
using galvadex.client.OL.OutlookToolbar.Wpf;
using System.Reflection;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for MessageForm.xaml
    /// </summary>
    public partial class MessageForm : Window
    {
        /// <summary>
        /// True only after the alternate button was used. This lets callers tell it apart from
        /// Confirm, since both return DialogResult true.
        /// </summary>
        public bool AlternatePressed { get; private set; } = false;

        public MessageForm() : base()
        {
            this.InitializeComponent();
            this.DataContextChanged += (s, e) =>
            {
                Message msg = e.NewValue as Message;
                if (msg != null)
                {
                    // The `??` keeps a command the caller already set and only supplies the
                    // default report action when none exists. The default action passes null event
                    // args, which the handler never reads.
                    msg.ReportAnErrorCommand = msg.ReportAnErrorCommand ?? new ActionCommand(() => this.ReportErrorButton_OnClick(this, null));
                }
            };
        }

        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            (this.DataContext as Message).IsConfirmed = true;
            this.Close();
        }

        /// <summary>
        /// Cancel handler: it returns false and marks the Message as cancelled.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            (this.DataContext as Message).IsCancelled = true;
            this.Close();
        }

        /// <summary>
        /// Alternate handler: it returns true like Confirm but sets IsAlternate instead of
        /// IsConfirmed.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.AlternatePressed = true;
            (this.DataContext as Message).IsAlternate = true;
            this.DialogResult = true;
            this.Close();
        }

        private void ReportErrorButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The message is marked cancelled and this dialog closed before the report window
            // opens, so the caller sees a cancel rather than a confirm.
            Message message = this.DataContext as Message;
            message.IsCancelled = true;
            this.Close();

            var popup = new ReportErrorForm();
            string reportTitle = SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.Title];
            string actionButtonContent = SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.WindowTitle];

            System.Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string Version = $"v {version.Major}.{version.Minor} ({version.Build}.{version.Revision})";
            var vm = new ReportErrorVm()
            {
                ReportTitle = reportTitle,
                SystemMessage = message.Body.Replace("<html><body style='text-align:justify;'>", "").Replace("<br /></body></html>",""),
                ActionButtonContent = actionButtonContent,
                Version = Version,
            };
            popup.DataContext = vm;
            popup.ShowDialog();
        }
    }
}
