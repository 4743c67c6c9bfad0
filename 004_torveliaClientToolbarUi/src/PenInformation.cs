/*
 * Holds one account's identity, display and service settings for the toolbar UI, with most values
 * kept through ViewModelBase Get/Set so bindings get change notices. DisplayText, LongDisplayText
 * and DisplayDescription are built on read from Name, the account email and the account first and
 * last names. A shared BasicNonSecure instance stands for the account with no binding and is
 * marked through SetReadOnly in the static constructor. Setting Binding also sets IsBasic. The
 * icons are left out of JSON, and Binding goes through JsonPropertyConverter.
 */
using torvelia.Client.ToolbarUi.Utilities;
using Newtonsoft.Json;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using galvadex.client.OL.OutlookToolbar.Wpf;
using SecMsg.ClientLib.Utilities;
using torvelia.Client.ToolbarUi.Resources;
using System;

namespace torvelia.Client.ToolbarUi
{
    public class PenInformation : ViewModelBase
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Backs Binding directly rather than through Get/Set, so assigning Binding raises no
        /// change notice for Binding itself.
        /// </summary>
        IAccountBinding binding;

        public PenInformation()
        {
        }

        public string ActivationGuid
        {
            get { return Get(() => ActivationGuid); }
            set { Set(value, () => ActivationGuid); }
        }

        public string Name
        {
            get { return Get(() => Name); }
            set { Set(value, () => Name); }
        }

        public bool IsConnected
        {
            get { return Get(() => IsConnected, false); }
            set { Set(value, () => IsConnected); }
        }

        public string Status
        {
            get { return Get(() => Status); }
            set { Set(value, () => Status); }
        }

        public bool IsDefault
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public string ServicesUrl
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public bool IsBasic
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public bool IsGuest
        {
            // This is a case-insensitive substring test that needs no Set call: "Guest User" and
            // "guest" give true, and a null UserLevel gives false.
            get { return UserLevel != null && UserLevel.ToLower().Contains("guest"); }
        }

        /// <summary>
        /// Static field initializers run in textual order, and this one runs before blankIcon's, so
        /// nothing in this initializer may read Icon or SmallIcon.
        /// </summary>
        private static readonly PenInformation _basicNonSecure = new PenInformation { ActivationGuid = "0", Name = "Basic (Unsecure Mail)", IsBasic = true };

        public bool IsReadOnly
        {
            get { return Get(() => IsReadOnly, false); }
            set { Set(value, () => IsReadOnly); }
        }

        [JsonIgnore]
        public System.Windows.Media.ImageSource Icon {
            // Falls back to the shared blank image, so a binding never receives a null source
            // before an icon is set.
            get { return Get<System.Windows.Media.ImageSource>() ?? blankIcon.Value; }
            set { Set(value, () => Icon); }
        }

        [JsonIgnore]
        public System.Windows.Media.ImageSource SmallIcon
        {
            get { return Get<System.Windows.Media.ImageSource>() ?? blankIcon.Value; }
            set { Set(value, () => SmallIcon); }
        }

        /// <summary>
        /// Built on first read: a 1x1, 96-dpi Bgra32 bitmap with a stride of 4 bytes (one pixel of
        /// 4 bytes), zero-filled, so its alpha is 0 and it draws as transparent.
        /// </summary>
        private static Lazy<System.Windows.Media.ImageSource> blankIcon = new Lazy<System.Windows.Media.ImageSource>(
            () => System.Windows.Media.Imaging.BitmapSource.Create(1, 1, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, new byte[4], 4)
            );

        public string DisplayText
        {
            get
            {
                if (AccountEmailAddress == null)
                    return Name;

                return string.Format("{0} - {1}", AccountEmailAddress, Name);
            }
        }

        public string LongDisplayText
        {
            get
            {
                // Binding's tokens are not among the property expressions listed after the
                // builder, so RecalcLongDisplayText raises this property's change by hand.
                return Get(() =>
                {
                    // The account counts as logged out only when both tokens are null, and also
                    // when Binding itself is null, because both null-conditional reads then yield
                    // null.
                    bool isLoggedOut = Binding?.AuthToken == null && Binding?.SessionToken == null;
                    string loggedOutVerbiage = string.Empty;
                    if (isLoggedOut)
                    {
                        loggedOutVerbiage = " - " + SecMsgResources.Instance[SecMsgAddinResourceKey.LogIn.Loggedout];
                    }
                    // With first name "Ann" and an empty last name this gives "email - Ann  -
                    // Name", with a double space where the last name would be.
                    if (!string.IsNullOrEmpty(AccountFirstName) || !string.IsNullOrEmpty(AccountLastName))
                        return AccountEmailAddress + " - " + AccountFirstName + " " + AccountLastName + " - " + Name + loggedOutVerbiage;

                    return AccountEmailAddress + " - " + Name + loggedOutVerbiage;
                }, () => AccountFirstName, () => AccountLastName, () => AccountEmailAddress, () => Name);
            }
        }

        public void RecalcLongDisplayText()
        {
            RaisePropertyChangedEvent(() => LongDisplayText);
        }

        public string DisplayDescription
        {
            get
            {
                // Gives three lines, "first last", then the email, then "[Name]". Null parts
                // format as empty text.
                return string.Format("{0} {1}\n{2}\n[{3}]", AccountFirstName, AccountLastName, AccountEmailAddress, Name);
            }
        }

        public string AccountEmailAddress
        {
            get { return Get(() => AccountEmailAddress); }
            set { Set(value, () => AccountEmailAddress); }
        }

        public int CertificationLevel
        {
            get { return Get(() => CertificationLevel, 0); }
            set { Set(value, () => CertificationLevel); }
        }

        public string UserLevel
        {
            get { return Get(() => UserLevel); }
            set { Set(value, () => UserLevel); }
        }

        public string TrustLevel
        {
            get { return Get(() => TrustLevel); }
            set { Set(value, () => TrustLevel); }
        }

        public System.Windows.Media.Brush TrustLevelColor
        {
            get { return Get(() => TrustLevelColor); }
            set { Set(value, () => TrustLevelColor); }
        }

        public string Connection
        {
            get { return Get(() => Connection); }
            set { Set(value, () => Connection); }
        }

        public string AccessControl
        {
            get { return Get(() => AccessControl); }
            set { Set(value, () => AccessControl); }
        }
        public static PenInformation BasicNonSecure
        {
            get { return _basicNonSecure; }
        }

        /// <summary>
        /// Runs before any static member is first used, so BasicNonSecure is never handed out
        /// before SetReadOnly has been called on it.
        /// </summary>
        static PenInformation()
        {
            _basicNonSecure.SetReadOnly();
        }

        public string AccountFirstName
        {
            get { return Get(() => AccountFirstName); }
            set { Set(value, () => AccountFirstName); }
        }

        public string AccountLastName
        {
            get { return Get(() => AccountLastName); }
            set { Set(value, () => AccountLastName); }
        }

        public string PenGuid
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string PoweredByImageUrl
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Returns Name, which is null until set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public bool IsSso
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public bool IsConfidentialEnabled
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public bool IsFyeoEnabled
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public bool IsRemindersEnabled
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public bool AutoRetrieveSentItemsEnabled
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public string RemindersEnabledTooltip
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public Guid PortalUserServiceGuid
        {
            get { return Get<Guid>(); }
            set { Set(value); }
        }

        [JsonConverter(typeof(JsonPropertyConverter<IAccountBinding>))]
        public IAccountBinding Binding
        {
            get { return binding; }
            set
            {
                // IsBasic is updated before the field, so anything that reads Binding while
                // IsBasic's change is raised still sees the previous binding.
                IsBasic = value == null;
                binding = value;
            }
        }

        public GetUserSettingsResponse UserSettings
        {
            get { return Get<GetUserSettingsResponse>(); }
            set { Set(value); }
        }

        public GetServiceSettingsResponse Settings
        {
            get { return Get<GetServiceSettingsResponse>(); }
            set { Set(value); }
        }
    }
}
