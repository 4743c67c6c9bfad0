/*
 * Puts a secure message view model into its blocked-activation error state: the unblock option is
 * shown, and the subject and error text come from the blocked-message resources.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using Microsoft.Office.Interop.Outlook;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public static class BlockedActivationMessageSetup
    {
        public static void SetupMessageForBlockedActivation(_MailItem mailItem, SecureMessageViewModel message)
        {
            message.ShowUnblockActivation = true;
            message.SetError();
            message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Blocked.Title];
            message.ErrorMessage = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Blocked.Body];
        }
    }
}
