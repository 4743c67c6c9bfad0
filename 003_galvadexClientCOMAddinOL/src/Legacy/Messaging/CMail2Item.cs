using System;
using System.Linq;

namespace galvadex.Client.COMAddin.OL.Legacy.Messaging
{
    /// <summary>Rules about the mails a secure messaging service sends.</summary>
    public static class CMail2Item
    {
        // The mailbox names services send their notifications from.
        private static readonly string[] NotificationMailboxes =
        {
            "notification", "notifications", "noreply", "no-reply", "no_reply",
            "donotreply", "do-not-reply", "do_not_reply"
        };

        /// <summary>
        /// Whether the address is one a service sends notifications from: its mailbox (before the
        /// "@") is a notification or do-not-reply name. The service's own list is checked first
        /// (SecureAccountBinding.IsInNotificationEmailsList).
        /// </summary>
        public static bool IsNotificationEmailAddress(string sEmail)
        {
            if (string.IsNullOrEmpty(sEmail))
                return false;
            var at = sEmail.IndexOf('@');
            if (at <= 0)
                return false;
            var mailbox = sEmail.Substring(0, at).Trim();
            return NotificationMailboxes.Contains(mailbox, StringComparer.OrdinalIgnoreCase);
        }
    }
}
