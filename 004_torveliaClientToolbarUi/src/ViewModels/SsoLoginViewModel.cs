/*
 * Holds the bindable values used during a single sign-on login: proxy URL, session token, auth key
 * and email address, each set from outside.
 */
namespace torvelia.Client.ToolbarUi.ViewModels
{
	public class SsoLoginViewModel : ViewModelBase
	{
		public SsoLoginViewModel()
		{
		}

        public string IdProxyUrl
        {
            get   { return Get<string>(); }
            set { Set(value); }
        }

        public string SessionToken
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string AuthKey
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string EmailAddress
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// IsVisible passes false to Get, so the view model starts out hidden until a caller sets
        /// it.
        /// </summary>
        public bool IsVisible
        {
            get { return Get(false); }
            set { Set(value); }
        }
    }
}
