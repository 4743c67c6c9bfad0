using System;
using torvelia.Client.ToolbarUi.ViewModels;

namespace torvelia.Client.ToolbarUi.Views.ContentViews.Pages
{
    /// <summary>
    /// The single sign-on page finished: its view model holds the session it got.
    /// </summary>
    public class SsoLogInCompleteEventArgs : EventArgs
    {
        public SsoLogInCompleteEventArgs(SsoLoginViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public SsoLoginViewModel ViewModel { get; private set; }
    }
}
