namespace galvadex.Client.COMAddin.OL.Implementation.Sending
{
    using galvadex.Client.COMAddin.OL.Implementation.Extensions;
    using Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Encapsulates a mechanism for stopping a send after a Send button has been clicked.
    /// </summary>
    public static class SendStopper
    {
        /// <summary>
        /// Stops a send for the given email.
        /// </summary>
        /// <param name="mailItem">The email.</param>
        public static void Stop(_MailItem mailItem)
        {
            // You can check if this is set via IsSendStopped(mailItem)
            ((MailItem)mailItem).SetXHeader("Secure-Ignore", "true");
        }

        /// <summary>
        /// Gets whether send is stopped.
        /// </summary>
        /// <param name="mailItem">The email.</param>
        public static bool IsSendStopped(_MailItem mailItem)
        {
            if (mailItem == null)
            {
                return false;
            }

            // Only the exact string "true" counts as stopped; a missing header or any other value
            // means the send goes ahead.
            return ("true" == mailItem.GetXHeader("Secure-Ignore"));
        }
    }
}
