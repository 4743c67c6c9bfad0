using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Implementation
{
	public partial class CInspectorMailItemEventHandler
	{
		/// <summary>
		/// Attaches the mail item handlers to the inspector's item and follows the inspector's
		/// activation and close.
		/// </summary>
		public CInspectorMailItemEventHandler(Inspector inspector)
		{
			_inspector = inspector;
			var events = (InspectorEvents_10_Event)inspector;
			events.Activate += Inspector_Activate;
			events.Close += Inspector_Close;
			AttachHandlers(inspector.CurrentItem as MailItem);
		}

		/// <summary>
		/// Unsubscribes the inspector's events; called before the handler is disposed.
		/// </summary>
		internal void DetachInspectorEvents()
		{
			if (_inspector == null)
			{
				return;
			}

			var events = (InspectorEvents_10_Event)_inspector;
			events.Activate -= Inspector_Activate;
			events.Close -= Inspector_Close;
		}

		private void Inspector_Close()
		{
			OnWindowClosed();
		}
	}
}
