/*
 * Holds the bindable results of a mail check. Sender, spam and malware each have a bool status and
 * a matching text. ReportSpamCommand is assigned by the owner as a plain auto-property, so
 * assigning it raises no change notification.
 */
using System.Windows.Input;

namespace torvelia.Client.ToolbarUi.ViewModels
{
	public class MsForefrontViewModel : ViewModelBase
	{
        public bool		IsSenderCleared		{ get { return Get<bool>(); } set { Set(value); } }
		public string	SenderText			{ get { return Get<string>(); } set { Set(value); } }

        public bool		IsSpamFree			{ get { return Get<bool>(); } set { Set(value); } }
        public string	SpamText			{ get { return Get<string>(); } set { Set(value); } }

        public bool		IsMalwareFree		{ get { return Get<bool>(); } set { Set(value); } }
        public string	MalwareText			{ get { return Get<string>(); } set { Set(value); } }

        public ICommand	ReportSpamCommand	{ get; set; }
	}
}
