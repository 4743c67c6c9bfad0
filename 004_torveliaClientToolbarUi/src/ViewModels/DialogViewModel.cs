/*
 * Holds the bindable state of a dialog with up to three buttons: accept, secondary and tertiary.
 * Each button has a caption, a command, a visibility and a default-button flag. The dialog also
 * has a title, a message and two header visibility switches. At design time the constructor fills
 * in sample content. At run time it collapses all three buttons, so a caller must set each
 * button's visibility to show it.
 */
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.ViewModels
{
	public class DialogViewModel : ViewModelBase
	{
        public DialogViewModel()
		{
#region Design Mode
            // Sample captions and an HTML message are set only in this branch, which does not run
            // in the live application.
            if (IsInDesignModeStatic)
            {
                AcceptCaption		= "Retry";

                AcceptVisibility	= Visibility.Visible;
                SecondaryCaption	= "Wait";

                SecondaryVisibility	= Visibility.Visible;
                TertiaryCaption		= "Stop";

                TertiaryVisibility	= Visibility.Visible;
                Title				= "Connection Problems";

                Message				= "<html>"+
										"<body>" +
											"<p>The connection to the zendavo portal is unstable. Do you want to retry?</p>" +
										"</body>" +
											"</html>";

                UserHeaderVisibility = Visibility.Visible;
			}
#endregion
			else
			{
				// These assignments replace the Visible value the getters pass to Get, so a new
				// dialog shows no buttons until the caller sets them.
				AcceptVisibility			= Visibility.Collapsed;
                SecondaryVisibility			= Visibility.Collapsed;
                TertiaryVisibility			= Visibility.Collapsed;
			}   
        }

		public string Message
		{
			get { return Get<string>(); }
			set { Set(value); }
		}

		public string Title
		{
			get { return Get<string>(); }
			set { Set(value); }
		}

        /// <summary>
        /// Both header visibilities pass Hidden, not Collapsed, to Get. Hidden keeps the header's
        /// layout space but does not draw it.
        /// </summary>
        public Visibility ErrorHeaderVisibility
        {
            get   { return Get(Visibility.Hidden); }
            set { Set(value); }
        }

        public Visibility UserHeaderVisibility
        {
            get   { return Get(Visibility.Hidden); }
            set { Set(value); }
        }

        public Visibility AcceptVisibility
        {
            get   { return Get(Visibility.Visible); }
            set { Set(value); }
        }

        public Visibility SecondaryVisibility
        {
            get { return Get(Visibility.Visible); }
            set { Set(value); }
        }

        public Visibility TertiaryVisibility
        {
            get { return Get(Visibility.Visible); }
            set { Set(value); }
        }

        public ICommand AcceptCommand
        {
            get { return Get<ICommand>(); }
            set { Set(value); }
        }

        public ICommand SecondaryCommand
        {
            get { return Get<ICommand>(); }
            set { Set(value); }
        }

        public ICommand TertiaryCommand
        {
            get { return Get<ICommand>(); }
            set { Set(value); }
        }

        public string AcceptCaption
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string SecondaryCaption
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string TertiaryCaption
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Only the accept button passes true. The secondary and tertiary flags pass false, so
        /// accept is the default button unless the caller changes these flags.
        /// </summary>
        public bool IsAcceptDefault
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public bool IsSecondaryDefault
        {
            get   { return Get<bool>(false); }
            set { Set(value); }
        }

        public bool IsTertiaryDefault
        {
            get   { return Get<bool>(false); }
            set { Set(value); }
        }
    }
}
