/*
 * Backs a registration and activation form. State selects which info and footer text is shown.
 * Read-only properties such as InfoMessage, ShowErrorMessage and ShowBannerIcon are computed on
 * read and have no storage, so the setters they depend on raise their change notices by hand. The
 * parameterless constructor adds demo data only in the designer, while the public five-argument
 * one always does. FromPelleMex seeds a form from a secure message's account information.
 */
using galvadex.client.OL.OutlookToolbar.Wpf;
using SecMsg.ClientLib;
using torvelia.Client.ToolbarUi.Resources;
using System;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace torvelia.Client.ToolbarUi
{
    public class RegistrationViewModel : ViewModelBase
    {
        public ICommand RegisterCommand { get; set; }
        public ICommand PendingConfirmCommand { get; set; }
        public ICommand ResendCommand { get; set; }
        public ICommand SwitchToFullRegistrationCommand { get; set; }
        public Action<string> OpenLinkAction { get; set; }

        /// <summary>
        /// Computed from BannerIcon, whose setter raises the change for this property.
        /// </summary>
        public bool ShowBannerIcon
        {
            get { return BannerIcon != null; }
        }

        public ImageSource BannerIcon
        {
            get { return Get<ImageSource>(); }
            set
            {
                Set(value);
                RaisePropertyChangedEvent(() => ShowBannerIcon);
            }
        }

        public ImageSource Icon
        {
            get { return Get<ImageSource>(); }
            set { Set(value); }
        }

        public bool ShowPoweredBy { get { return Get<bool>(); } set { Set(value); } }

        /// <summary>
        /// True for any non-null, non-empty ErrorMessage. ErrorMessage's setter raises the change
        /// for this property.
        /// </summary>
        public bool ShowErrorMessage
        {
            get { return !String.IsNullOrEmpty(ErrorMessage); }
        }

        /// <summary>
        /// Only PendingRegistration has a footer, and ShowFooterMessage tests the same state. Every
        /// other state gives null.
        /// </summary>
        public string FooterMessage
        {
            get
            {
                if (this.State == RegistrationState.PendingRegistration)
                    return string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.PendingFooterMessage]);

                return null;
            }
        }

        public bool ShowSwitchToFull { get { return Get<bool>(); } set { Set(value); } }

        public bool ShowFooterMessage
        {
            get { return this.State == RegistrationState.PendingRegistration; }
        }

        public ImageSource PoweredByIcon { get { return Get<ImageSource>(); } set { Set(value); } }

        public PenInformation PenInfo
        {
            get { return Get(() => PenInfo); }
            set
            {
                Set(value, () => PenInfo);
                // A null PenInfo clears PortalName. PortalName's setter then raises InfoMessage.
                PortalName = value?.Name;
            }
        }

        public string EmailAddress
        {
            get { return Get(() => EmailAddress); }
            set
            {
                // EmailAddress, FirstName, LastName and PortalName are all inputs to the pending
                // InfoMessage, so each of their setters raises it.
                Set(value, () => EmailAddress);
                RaisePropertyChangedEvent(() => InfoMessage);
            }
        }

        public string PortalName
        {
            get { return Get<string>(); }
            set
            {
                Set(value);
                RaisePropertyChangedEvent(() => InfoMessage);
            }
        }

        public string FirstName
        {
            get { return Get(() => FirstName); }
            set
            {
                Set(value, () => FirstName);
                RaisePropertyChangedEvent(() => InfoMessage);
            }
        }

        public string LastName
        {
            get { return Get(() => LastName); }
            set
            {
                Set(value, () => LastName);
                RaisePropertyChangedEvent(() => InfoMessage);
            }
        }



        public string Password
        {
            get { return Get(() => Password); }
            set { Set(value, () => Password); }
        }



        public string ConfirmPassword
        {
            get { return Get(() => ConfirmPassword); }
            set { Set(value, () => ConfirmPassword); }
        }

        public RegistrationState State
        {
            // Reads ShowRegistration until set, and InfoMessage returns null for that state.
            get { return Get(() => State, RegistrationState.ShowRegistration); }
            // InfoMessage, ShowFooterMessage and FooterMessage all depend on State, so each is
            // raised here.
            set
            {
                Set(value, () => State);
                RaisePropertyChangedEvent(() => InfoMessage);
                RaisePropertyChangedEvent(() => ShowFooterMessage);
                RaisePropertyChangedEvent(() => FooterMessage);
            }
        }

        public string RegisteredAliases
        {
            get { return Get(() => RegisteredAliases); }
            set { Set(value, () => RegisteredAliases); }
        }

        public string ErrorMessage
        {
            get { return Get(() => ErrorMessage); }
            set
            {
                Set(value, () => ErrorMessage);
                RaisePropertyChangedEvent(() => ShowErrorMessage);
            }
        }

        /// <summary>
        /// Starts at 0. Nothing in this class increments it, so callers do the counting.
        /// </summary>
        public int LoginTries
        {
            get
            { return Get(() => LoginTries, 0); }
            set
            {
                Set(value, () => LoginTries);
            }
        }

        public string InfoMessage
        {
            get
            {
                // Each handled state wraps its own resource message in InfoMessageHtmlTemplate.
                // Only PendingRegistration passes values, with FirstName, LastName, PortalName and
                // EmailAddress as format arguments 0 to 3. ShowRegistration and any other state
                // give null.
                switch (State)
                {
                    case RegistrationState.FullRegistration:
                        return string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.InfoMessageHtmlTemplate], string.Format(
                            SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.RegistrationInfoMessage]));
                    case RegistrationState.ActivateWithEmailPassword:
                        return string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.InfoMessageHtmlTemplate], string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.ActivateWithEmailPasswordInfoMessage]));
                    case RegistrationState.ActivateWithPassword:
                        return string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.InfoMessageHtmlTemplate], string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.ActivateWithPasswordInfoMessage]));
                    case RegistrationState.PendingRegistration:
                        return string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.InfoMessageHtmlTemplate], string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.PendingInfoMessage],
                            FirstName,
                            LastName,
                            PortalName,
                            EmailAddress));
                    default: return null;
                }
            }
        }

        public object Activation { get; set; }
        public object AuthPenInfo { get; set; }

        /// <summary>
        /// Passes useDemoData as false, so outside the designer this constructor leaves every value
        /// at its default.
        /// </summary>
        public RegistrationViewModel() : this(false, null, null, null, null, null) { }
     
        /// <summary>
        /// Always loads demo data, using the supplied icons and trust-level brush.
        /// </summary>
        public RegistrationViewModel(ImageSource icon, ImageSource smallIcon, string trustLevel, Brush trustLevelBrush, string accessControl) : this(true, icon, smallIcon, trustLevel, trustLevelBrush, accessControl) { }

        private RegistrationViewModel(bool useDemoData, ImageSource icon, ImageSource smallIcon, string trustLevel, Brush trustLevelBrush, string accessControl)
        {
            // Created before the demo-data branch, so every constructor path gets a working
            // switch. Setting State also raises InfoMessage and both footer properties.
            this.SwitchToFullRegistrationCommand = new ActionCommand(() => State = RegistrationState.FullRegistration);
            if (useDemoData || IsInDesignModeStatic)
            {
                FirstName = "Jane";
                LastName = "Doe";
                EmailAddress = "jane.doe@mail.example";
                State = RegistrationState.ShowRegistration;
                RegisteredAliases = "jdoe@mail.example, jane.q.doe@webmail.example";
                // Assigning PenInfo also sets PortalName to "Super Secure Email" through its
                // setter.
                PenInfo = new PenInformation
                {
                    AccountEmailAddress = "jane.doe@mail.example",
                    ActivationGuid = Guid.NewGuid().ToString("N"),
                    Icon = icon,
                    SmallIcon = smallIcon,
                    IsConnected = true,
                    CertificationLevel = 5,
                    Name = "Super Secure Email",
                    UserLevel = "Professional User",
                    TrustLevel = "Very Trustworthy",
                    TrustLevelColor = trustLevelBrush,
                    Connection = "128 bit SSL Connection",
                    AccessControl = "Super Access Control using super tech",
                };
            }
        }

        /// <summary>
        /// Requires slip.PenInfo to be non-null, since its fields are read directly. The
        /// initializer runs in order, so PenInfo also sets PortalName, and State set last raises
        /// InfoMessage with every field in place. In the designer the parameterless constructor's
        /// demo values are overwritten here, except RegisteredAliases.
        /// </summary>
        public static RegistrationViewModel FromPelleMex(SecureMessageViewModel slip)
        {
            return new RegistrationViewModel
            {
                EmailAddress = slip.PenInfo.AccountEmailAddress,
                FirstName = slip.PenInfo.AccountFirstName,
                LastName = slip.PenInfo.AccountLastName,
                PenInfo = slip.PenInfo,
                State = RegistrationState.ShowRegistration
            };
        }
    }
}
