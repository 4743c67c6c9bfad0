/*
 * Holds what is read from one message: the notification text and its format, plus the participants
 * list, which the constructor starts empty. The notification text works as a write-once slot for
 * signed text: the setter keeps a value only when it carries both signature markers and no marked
 * text is stored yet.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;


namespace galvadex.Client.COMAddin.OL.Implementation.Reading
{
    public class ReadingMessageInfo
    {
        public ReadingMessageInfo()
        {
            Participants = new List<MessageParticipant>();
        }
        public const string MESSAGE_KEY_START = "--------------- BEGIN E-MAIL2 SIGNATURE ---------------";
        public const string MESSAGE_KEY_END = "--------------- END E-MAIL2 SIGNATURE ---------------";

        private string _notificationText;

        public string NotificationText
        {
            get
            {
                return _notificationText;
            }
            set
            {
                var newContainsKey = value != null && value.Contains(MESSAGE_KEY_END) && value.Contains(MESSAGE_KEY_START);
                var oldContainsKey = _notificationText != null && _notificationText.Contains(MESSAGE_KEY_END) && _notificationText.Contains(MESSAGE_KEY_START);
                // Accepted: null while no marked text is stored, or marked text while none is
                // stored. E.g. starting at null, "hello" is refused, marked text is kept, and
                // every later set, null included, is refused and logged.
                if (value == null && !oldContainsKey || (newContainsKey && !oldContainsKey))
                {
                    _notificationText = value;
                }
                else
                {
                    logger.Warn("Attempt to set NotificationText with something that doesn't contain key start/end.");
                }
            }
        }
        public NotificationFormat NotificationFormat { get; set; }
        public List<MessageParticipant> Participants { get; set; }

        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
