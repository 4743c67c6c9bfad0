/*
 * Holds the sign-in page's state as bindable properties kept through ViewModelBase's Get and Set,
 * each getter passing Get a default together with the property name. The visibility properties
 * choose which half of the page shows, while UserName, PortalGuid, SessionToken and AuthKey carry
 * the sign-in result that LogInCompleteEventArgs hands to its handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using torvelia.Client.ToolbarUi;

namespace galvadex.Client.COMAddin.OL.Views
{
    /// <summary>
    /// State of the sign-in page (AuthenticationPage): which half shows (browser or dialog), its
    /// close button, and what the sign-in service returned.
    /// </summary>
    public class AuthUiViewModel : ViewModelBase
    {
        /// <summary>
        /// Visible here while DialogVisibility and CloseVisibility default to Collapsed, so before
        /// any Set the page shows the browser half without a close button.
        /// </summary>
        public Visibility BrowserVisibility
        {
            get { return Get<Visibility>(Visibility.Visible, nameof(BrowserVisibility)); }
            set { Set(value, nameof(BrowserVisibility)); }
        }

        public Visibility DialogVisibility
        {
            get { return Get<Visibility>(Visibility.Collapsed, nameof(DialogVisibility)); }
            set { Set(value, nameof(DialogVisibility)); }
        }

        public Visibility CloseVisibility
        {
            get { return Get<Visibility>(Visibility.Collapsed, nameof(CloseVisibility)); }
            set { Set(value, nameof(CloseVisibility)); }
        }

        public ICommand CloseCommand
        {
            // Null by default, so the close button has no command until one is set.
            get { return Get<ICommand>(null, nameof(CloseCommand)); }
            set { Set(value, nameof(CloseCommand)); }
        }

        /// <summary>
        /// Where the page goes back to after an error; the identity proxy unless set.
        /// </summary>
        public string IdProxyUrl
        {
            // Configuration.IdProxyUrl is evaluated on every get, as the default argument passed
            // to Get.
            get { return Get<string>(Configuration.IdProxyUrl, nameof(IdProxyUrl)); }
            set { Set(value, nameof(IdProxyUrl)); }
        }

        public string UserName
        {
            get { return Get<string>(null, nameof(UserName)); }
            set { Set(value, nameof(UserName)); }
        }

        public Guid PortalGuid
        {
            get { return Get<Guid>(Guid.Empty, nameof(PortalGuid)); }
            set { Set(value, nameof(PortalGuid)); }
        }

        public string SessionToken
        {
            // SessionToken and AuthKey default to null until a sign-in fills them.
            get { return Get<string>(null, nameof(SessionToken)); }
            set { Set(value, nameof(SessionToken)); }
        }

        public string AuthKey
        {
            get { return Get<string>(null, nameof(AuthKey)); }
            set { Set(value, nameof(AuthKey)); }
        }
    }
}
