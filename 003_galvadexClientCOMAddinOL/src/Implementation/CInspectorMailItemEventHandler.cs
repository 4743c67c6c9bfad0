/*
 * Ties the add-in's mail-item events to one Outlook inspector window. It always reports Inspector
 * as its attachment, marks the UI ready on activation and releases the inspector COM object on
 * dispose.
 */
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;
using Microsoft.Office.Interop.Outlook;

namespace galvadex.Client.COMAddin.OL.Implementation
{
	public partial class CInspectorMailItemEventHandler : CMailItemEvents
	{
		private Inspector _inspector;
		public Inspector Inspector
		{
			get
			{
				return _inspector;
			}
		}

		public override EAttachedTo AttachedTo
		{
			get { return EAttachedTo.Inspector; }
		}

		#region Events handling

		private void Inspector_Activate()
		{
			logger.Trace($"Inspector_Activate called.");
			if (!AddinModule.IsUiReady)
			{
				AddinModule.IsUiReady = true;
			}
			OnActivate();
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (_inspector != null)
			{
				// The inspector is released and cleared before base disposal.
				System.Runtime.InteropServices.Marshal.ReleaseComObject(_inspector);
				_inspector = null;
			}
			base.Dispose(disposing);
		}

		private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Returns the name of the current item's parent folder. Returns null when the parent is
		/// not a MAPIFolder or any step throws, for instance when handlers is null.
		/// </summary>
		public string FolderName
		{
			get
			{
				try
				{
					using (var cc = new CComContainer())
					{
						var item = handlers.GetCurrentItem(cc);
						var folder = item.Parent as Microsoft.Office.Interop.Outlook.MAPIFolder;
						if (folder != null)
						{
							return folder.Name;
						}
					}
				}
				catch (System.Exception) { return null; }
				return null;
			}
		}
	}
}
