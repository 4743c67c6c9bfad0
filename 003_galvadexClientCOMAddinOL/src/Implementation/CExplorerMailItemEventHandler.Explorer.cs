using System;
using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Implementation
{
	public partial class CExplorerMailItemEventHandler
	{
		/// <summary>
		/// Follows the explorer's activation, selection and folder; the mail item handlers attach
		/// to the selection when the explorer is first activated or its selection changes.
		/// </summary>
		public CExplorerMailItemEventHandler(Explorer explorer)
		{
			_explorer = explorer ?? throw new ArgumentNullException(nameof(explorer));
			var events = (ExplorerEvents_10_Event)explorer;
			events.Activate += Explorer_Activate;
			events.SelectionChange += Explorer_SelectionChange;
			events.FolderSwitch += Explorer_FolderSwitch;
			UpdateIsOutbox();
			IsAttached = true;
		}

		/// <summary>
		/// Unsubscribes the explorer's events; called before the handler is disposed.
		/// </summary>
		internal void DetachExplorerEvents()
		{
			if (!IsAttached || _explorer == null)
			{
				return;
			}

			var events = (ExplorerEvents_10_Event)_explorer;
			events.Activate -= Explorer_Activate;
			events.SelectionChange -= Explorer_SelectionChange;
			events.FolderSwitch -= Explorer_FolderSwitch;
			IsAttached = false;
		}

		private void Explorer_FolderSwitch()
		{
			UpdateIsOutbox();
		}

		/// <summary>
		/// The current folder is the Outbox when its path is that of the default Outbox of the
		/// explorer's session. A failure to read either leaves IsOutbox false.
		/// </summary>
		private void UpdateIsOutbox()
		{
			using (var cc = new CComContainer())
			{
				try
				{
					var folder = cc.Add(_explorer.CurrentFolder);
					var session = cc.Add(_explorer.Session);
					var outbox = cc.Add(session?.GetDefaultFolder(OlDefaultFolders.olFolderOutbox));
					IsOutbox = folder != null && outbox != null
						&& string.Equals(folder.FolderPath, outbox.FolderPath, StringComparison.OrdinalIgnoreCase);
				}
				catch (System.Exception ex)
				{
					logger.Info(ex, "Cannot tell whether the explorer shows the Outbox.");
					IsOutbox = false;
				}
			}
		}
	}
}
