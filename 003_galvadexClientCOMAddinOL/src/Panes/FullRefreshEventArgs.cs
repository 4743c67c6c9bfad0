/*
 * Event data that carries one Outlook mail item, settable by whoever raises the event.
 */
using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Panes {
	public class FullRefreshEventArgs : System.EventArgs {
		public global::Microsoft.Office.Interop.Outlook._MailItem MailItem {
			get;
			set;
		}
	}
}
