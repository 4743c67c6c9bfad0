using System;
using System.Collections.Generic;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Registration and account details window over a <see cref="RegistrationViewModel"/>. Every
    /// shown window is kept in a list until it closes, so CloseAll can close them when the user
    /// leaves the message.
    /// </summary>
    public partial class RegistrationForm : Window
    {
        /// <summary>
        /// Windows shown and not yet closed. Every access locks the list itself.
        /// </summary>
        private static readonly List<RegistrationForm> open = new List<RegistrationForm>();

        public RegistrationForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Closes every open registration window, each on its own thread.
        /// </summary>
        public static void CloseAll()
        {
            RegistrationForm[] forms;
            lock (open)
            {
                forms = open.ToArray();
            }
            foreach (var form in forms)
            {
                form.Dispatcher.Invoke(() => form.Close());
            }
        }

        private void RegistrationForm_OnLoaded(object sender, RoutedEventArgs e)
        {
            lock (open)
            {
                if (!open.Contains(this))
                {
                    open.Add(this);
                }
            }
        }

        private void RegistrationForm_OnClosed(object sender, EventArgs e)
        {
            lock (open)
            {
                open.Remove(this);
            }
        }
    }
}
