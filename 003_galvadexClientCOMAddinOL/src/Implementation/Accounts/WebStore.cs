using System.Collections.Generic;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Dialogs.WPF;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    /// <summary>
    /// The MFA pages of the web app, one window per account, each opened with a session token of
    /// its account (SecureAccountBinding.LoadMfaTokenIntoWebStore). An account whose window is
    /// still open gets that window back. Use it on the UI thread.
    /// </summary>
    public class WebStore
    {
        /// <summary>
        /// Open windows by account key. Kept as object so this class loads where WPF is absent.
        /// </summary>
        private readonly Dictionary<string, object> windows = new Dictionary<string, object>();

        /// <summary>
        /// Shows the account's MFA page in the web app at webAppUrl, signed in with sessionToken.
        /// </summary>
        public void Load(string accountKey, string displayName, string webAppUrl, string sessionToken)
        {
            if (windows.TryGetValue(accountKey, out var open))
            {
                ((MfaForm)open).Activate();
                return;
            }

            var form = new MfaForm(new MfaManagementModel
            {
                AccountKeyName = accountKey,
                DisplayName = displayName,
                WebAppUrl = webAppUrl,
                SessionToken = sessionToken
            });
            form.Closed += (sender, args) =>
            {
                windows.Remove(accountKey);
                form.Dispose();
            };
            windows[accountKey] = form;
            form.Show();
        }
    }
}
