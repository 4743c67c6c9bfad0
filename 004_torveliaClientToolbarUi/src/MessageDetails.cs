/*
 * Carries the details of one message as bindable properties: the body and its format, an optional
 * IM body with its own format string, the sender, the owner and several flags. Each property is
 * independent, and nothing here keeps ContainsImBody in step with ImBody.
 */
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;

namespace torvelia.Client.ToolbarUi
{
    public class MessageDetails : ViewModelBase
    {
        public string Body
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string ImBody
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public bool ContainsImBody
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public bool NeedUpdateMsgGuid
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public bool IsSharedSentItemsEnabled
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public string ImBodyFormat
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public bool InvalidExtraInfo
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// The format starts as Text from the messaging enumeration until set.
        /// </summary>
        public MessageBodyFormatEnum BodyFormat
        {
            get { return Get(MessageBodyFormatEnum.Text); }
            set { Set(value); }
        }

        public string Sender
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string OwnerEmail
        {
            // OwnerEmail is given an explicit null default.
            get { return Get<string>(null); }
            set { Set(value); }
        }
    }
}
