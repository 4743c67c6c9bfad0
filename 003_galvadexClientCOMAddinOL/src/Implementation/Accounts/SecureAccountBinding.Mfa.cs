using System;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;

namespace galvadex.Client.COMAddin.OL.Implementation.Accounts
{
    public partial class SecureAccountBinding
    {
        /// <summary>
        /// Opens this account's MFA page of the web app in the web store, signed in with a new
        /// session token of the account. mfaUrl is the web app's address; when it is not an
        /// absolute URL the account's web app link is used. Failures are logged, since the ribbon
        /// does not wait for this.
        /// </summary>
        public async Task LoadMfaTokenIntoWebStore(string mfaUrl, WebStore webStore)
        {
            try
            {
                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(this);
                if (session == null)
                {
                    logger.Warn($"No session for {GetKey()}. Cannot open the MFA page.");
                    return;
                }

                var webAppUrl = Uri.IsWellFormedUriString(mfaUrl, UriKind.Absolute)
                    ? mfaUrl.TrimEnd('/')
                    : ServiceSettings?.WebAppLink;
                if (string.IsNullOrEmpty(webAppUrl))
                {
                    logger.Warn($"No web app link for {GetKey()}. Cannot open the MFA page.");
                    return;
                }

                var sessionToken = await session.GetNewSessionGuid();
                var displayName = await session.GetPortalDisplayName(true);
                var accountKey = GetKey();
                await AddinModule.CurrentInstance.Runner.Run(() =>
                    webStore.Load(accountKey, displayName, webAppUrl, sessionToken.ToString("D")));
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Cannot open the MFA page for {GetKey()}.");
            }
        }
    }
}
