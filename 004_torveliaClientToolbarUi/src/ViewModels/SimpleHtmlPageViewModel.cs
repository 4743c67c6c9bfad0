/*
 * Exposes one bindable Html string for a page that shows HTML content.
 */
namespace torvelia.Client.ToolbarUi.ViewModels
{
	public class SimpleHtmlPageViewModel : ViewModelBase
	{
		public SimpleHtmlPageViewModel()
		{
#region Design Mode
            // Only the designer gets sample activation markup. At run time Html stays unset until
            // a caller assigns it.
            if (IsInDesignModeStatic)
            {
				Html = string.Format(
					"<html><body><h2>Activation completed</h2>\r\n" +
					"\t\t\t\t\t<br />\r\n" +
					"<p>\r\n" +
					"\t\t\t\tYou successfully activated with <b>{0}</b> using the email address <b>{1}</b>.</p></body></html>", 
					"Demo Secure Portal", 
					"test@test.com");
            }
#endregion
            
        }

        public string Html
        {
            get   { return Get<string>(); }
            set { Set(value); }
        }
    }
}
