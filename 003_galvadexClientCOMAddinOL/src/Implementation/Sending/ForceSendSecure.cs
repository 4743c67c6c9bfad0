/*
 * Before sending, a message that is not IsGalvadex but has ForceSecureConversion set goes through
 * message pre-creation. If that fails, the item is kept open and the send is refused; on success
 * the flag is cleared.
 */
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Implementation.Workflow;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Sending
{
    public static class ForceSendSecure
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static bool CheckForceSendSecure(this SecureMessageViewModel message, ref bool keepOpen)
        {
            //  Force send secure check.
            if (!message.IsGalvadex && message.ForceSecureConversion)
            {
                if (!MessageCreationWorkflow.PreCreateMessage(message))
                {
                    logger.Error("PreCreateMessage unexpectantly failed. Not going to send or close inspector/draft.");
                    // keepOpen is written only on this failure path; otherwise the caller's value
                    // stays as it was.
                    keepOpen = true;
                    return false;
                }
                // Clearing the flag means a later call skips pre-creation.
                message.ForceSecureConversion = false;
            }
            return true;
        }
    }
}
