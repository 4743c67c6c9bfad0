/*
 * Clears the session token on every secure account binding, and also the auth token when the
 * command is built with resetAuthKeysToo. It then saves the bindings and shows a confirmation
 * message.
 */
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
	public class ResetSessionsCommand : AsyncCommand
	{
		private readonly bool resetAuthKeysToo;

		#region Constructor

		public ResetSessionsCommand(bool resetAuthKeysToo = false)
		{
			this.resetAuthKeysToo = resetAuthKeysToo;
		}

		#endregion

		#region Public interface

		public override async Task OnExecuteAsync(object arg)
		{
			foreach (var b in SecureAccountBinding.All)
			{
				b.SessionToken = null;
				if (resetAuthKeysToo)
				{
					b.AuthToken = null;
				}
			}

			// Saving and the message box are marshalled to the UI thread. The token clearing above
			// runs on whichever thread executes the command.
			await AddinModule.CurrentInstance.Runner.RunInUIThread(delegate
			{
				SecureAccountBinding.Save();
				System.Windows.MessageBox.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.SessionsReset]);
			});
		}

		#endregion
	}
}
