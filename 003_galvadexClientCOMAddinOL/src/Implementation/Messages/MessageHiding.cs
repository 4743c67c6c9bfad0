using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Legacy;
using Microsoft.Office.Interop.Outlook;
using NLog;
using torvelia.Client.ToolbarUi;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    /// <summary>
    /// Takes the secure content of a read message out of its Outlook item: the body goes back to
    /// the notification the message arrived as (which carries its E2K signature), and the
    /// message's retrieval status becomes rsHidden. The pane still shows the message from its
    /// view model.
    /// </summary>
    public static class MessageHiding
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Hides the message when its content may not stay in Outlook: eyes-only, confidential,
        /// or storing in Outlook not allowed; hidden forces it for any message. Sent copies are
        /// kept unless hideSent. An item whose sender forbids content changes is left as it is.
        /// mailItem defaults to the message's own item. True when the item changed, so the caller
        /// saves it.
        /// </summary>
        public static bool HideMessageIfNeeded(this CMailItemEvents owner, SecureMessageViewModel message, _MailItem mailItem = null,
            bool hidden = false, bool hideSent = false)
        {
            if (message == null)
                return false;
            if (!message.IsInbox && !hideSent)
                return false;
            var mustHide = hidden
                || !message.IsStoreInOlAllowed
                || message.Options?.IsFYEO == true
                || message.Options?.IsConfidential == true;
            if (!mustHide)
                return false;
            if (string.IsNullOrEmpty(message.NotificationBody))
            {
                logger.Info("Message {0} has no notification to restore; its item is left as it is.", message.MessageGuid);
                return false;
            }

            using (var cc = new CComContainer())
            {
                var item = mailItem ?? message.GetMailItem(cc);
                if (item == null)
                    return false;
                if (message.GetXHeader(item, "X-Secure-Message-Allow-Content-Changes") == "False")
                    return false;

                var isHtml = message.IsNotificationHtml ?? item.BodyFormat == OlBodyFormat.olFormatHTML;
                var current = isHtml ? item.HTMLBody : item.Body;
                if (current == message.NotificationBody)
                    return false;

                if (isHtml)
                {
                    if (item.BodyFormat != OlBodyFormat.olFormatHTML)
                        item.BodyFormat = OlBodyFormat.olFormatHTML;
                    item.HTMLBody = message.NotificationBody;
                }
                else
                {
                    if (item.BodyFormat != OlBodyFormat.olFormatPlain)
                        item.BodyFormat = OlBodyFormat.olFormatPlain;
                    item.Body = message.NotificationBody;
                }
                message.RetrievalStatus = Ee2mRetrievalStatus.rsHidden.ToString();
                logger.Info("Message {0} hidden (asked by {1}).", message.MessageGuid, owner?.AttachedTo.ToString() ?? "no window");
                return true;
            }
        }

        /// <summary>
        /// Hides an eyes-only message whose password the service asks for (errorCode), sent copy
        /// or not, so its content is not left in Outlook until the password is given. True when
        /// the item changed.
        /// </summary>
        public static bool HideMessageIfFyeoPasswordNeeded(_MailItem mailItem, SecureMessageViewModel message, int errorCode)
        {
            if (mailItem == null || message == null)
                return false;
            logger.Info("Message {0} needs its eyes-only password (error {1}).", message.MessageGuid, errorCode);
            return HideMessageIfNeeded(null, message, mailItem, hidden: true, hideSent: true);
        }
    }
}
