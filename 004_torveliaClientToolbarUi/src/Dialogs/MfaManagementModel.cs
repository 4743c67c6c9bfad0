/*
 * Holds what the MFA dialog needs and builds its page address: with WebAppUrl W and SessionToken
 * T, getWebAppMfaUrl returns W?t=T&detachedMode=1#s/_/v/mfa/.
 */
using System.Windows.Media;

namespace torvelia.Client.ToolbarUi.Dialogs
{
    public class MfaManagementModel
    {
        public ImageSource IconImage { get; set; }

        public string DisplayName { get; set; }
        public string SessionToken { get; set; }
        public string WebAppUrl { get; set; }
        public string AccountKeyName { get; set; }
        public string MfaUrl { get; } = "mfa"; 

        public string getWebAppMfaUrl()
        {
            return WebAppUrl + "?t=" + SessionToken + "&detachedMode=1#s/_/v/" + MfaUrl + "/";
        }
    }
}
