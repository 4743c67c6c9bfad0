using System;

namespace galvadex.Client.COMAddin.OL.Views
{
    /// <summary>
    /// A sign-in finished on the page. A handler that rejects it sets IsCancelled, and the page then
    /// clears the credentials from the view model.
    /// </summary>
    public class LogInCompleteEventArgs : EventArgs
    {
        public LogInCompleteEventArgs(AuthUiViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public AuthUiViewModel ViewModel { get; private set; }

        public bool IsCancelled { get; set; }
    }
}
