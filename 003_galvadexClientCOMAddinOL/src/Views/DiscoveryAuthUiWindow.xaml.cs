using System;
using System.Windows;

namespace galvadex.Client.COMAddin.OL.Views
{
    /// <summary>
    /// Window around the sign-in page (AuthPage) for adding an account through the directory's
    /// sign-in service. The page is disposed when the window closes.
    /// </summary>
    public partial class DiscoveryAuthUiWindow : Window
    {
        public DiscoveryAuthUiWindow()
        {
            this.InitializeComponent();
            Closed += OnClosed;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            AuthPage.Dispose();
        }
    }
}
