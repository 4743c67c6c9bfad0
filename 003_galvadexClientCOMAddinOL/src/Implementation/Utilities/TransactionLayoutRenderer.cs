/*
 * Registers an NLog layout renderer named toolbar-transaction. It writes the current Outlook
 * transaction as #PrefixId#, or nothing when no transaction is current.
 */
using System.Text;
using NLog;
using NLog.LayoutRenderers;
using SecMsg.ClientLib.Utilities;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
	[LayoutRenderer("toolbar-transaction")]
	public class TransactionLayoutRenderer : LayoutRenderer
	{
		protected override void Append(StringBuilder builder, LogEventInfo logEvent)
		{
			var t = SecureMessagingTransaction<OutlookTransaction>.GetTransaction();

			if (t != null)
				builder.Append(string.Format("#{0}{1}#", t.Prefix, t.Id));
		}
	}
}
