using System;
using System.ComponentModel;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Views.Windows
{
    /// <summary>
    /// The "New" drop-down: one button per item of its <see cref="ViewModels.NewMenuViewModel"/>,
    /// each running the item's command. Like a drop-down it closes when it loses activation.
    /// </summary>
    public partial class NewMenuWindow : Window
    {
        private bool closing;

        public NewMenuWindow()
        {
            this.InitializeComponent();
        }

        private void NewMenuWindow_OnDeactivated(object sender, EventArgs e)
        {
            // Losing activation while already closing must not close a second time.
            if (!this.closing)
            {
                this.Close();
            }
        }

        private void NewMenuWindow_OnClosing(object sender, CancelEventArgs e)
        {
            this.closing = true;
        }
    }
}
