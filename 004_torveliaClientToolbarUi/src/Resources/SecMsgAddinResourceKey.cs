#pragma warning disable 0419

namespace torvelia.Client.ToolbarUi.Resources
{
	// ReSharper disable InconsistentNaming
	public class SecMsgAddinResourceKey
	{
		/// <summary>
		/// Holds the lookup keys for the account list. Each value is the class path joined with
		/// dots plus the field name, and must match an entry name in the localized resources
		/// exactly. Changing the string without renaming the resource entry breaks the lookup,
		/// while renaming the field alone does not.
		/// </summary>
		public class AccountsList
		{
			/// <summary> Resource key 'AccountsList.BlockLabel'. </summary>
			public static readonly string BlockLabel = "AccountsList.BlockLabel";
			/// <summary> Resource key 'AccountsList.ClearSmtpCacheButton'. </summary>
			public static readonly string ClearSmtpCacheButton = "AccountsList.ClearSmtpCacheButton";
			/// <summary> Resource key 'AccountsList.ClearSmtpCacheDialogBody'. </summary>
			public static readonly string ClearSmtpCacheDialogBody = "AccountsList.ClearSmtpCacheDialogBody";
			/// <summary> Resource key 'AccountsList.ClearSmtpCacheDialogTitle'. </summary>
			public static readonly string ClearSmtpCacheDialogTitle = "AccountsList.ClearSmtpCacheDialogTitle";
			/// <summary> Resource key 'AccountsList.DeleteButtonLabel'. </summary>
			public static readonly string DeleteButtonLabel = "AccountsList.DeleteButtonLabel";
			/// <summary> Resource key 'AccountsList.SetDefaultButton'. </summary>
			public static readonly string SetDefaultButton = "AccountsList.SetDefaultButton";
			/// <summary> Resource key 'AccountsList.Title'. </summary>
			public static readonly string Title = "AccountsList.Title";
		}
		/// <summary>
		/// Keys for the assisted-registration message. Members are listed out of alphabetical
		/// order; order has no effect on lookup because every key is a plain string.
		/// </summary>
		public class AssistedRegistrationMessage
		{
			/// <summary> Resource key 'AssistedRegistrationMessage.Title'. </summary>
			public static readonly string Title = "AssistedRegistrationMessage.Title";
			/// <summary> Resource key 'AssistedRegistrationMessage.Body'. </summary>
			public static readonly string Body = "AssistedRegistrationMessage.Body";
			/// <summary> Resource key 'AssistedRegistrationMessage.PleaseClick'. </summary>
			public static readonly string PleaseClick = "AssistedRegistrationMessage.PleaseClick";
			/// <summary> Resource key 'AssistedRegistrationMessage.PreActivate'. </summary>
			public static readonly string PreActivate = "AssistedRegistrationMessage.PreActivate";
			/// <summary> Resource key 'AssistedRegistrationMessage.InitializationofActivationProcess'. </summary>
			public static readonly string InitializationofActivationProcess = "AssistedRegistrationMessage.InitializationofActivationProcess";
		}
		/// <summary>
		/// Keys for the dialog that reports the TLS check on basic recipients. HtmlHeader and
		/// HtmlFooter are separate keys, so the two parts are stored as separate resource entries.
		/// </summary>
		public class BasicRecipientsTLSValidation
		{
			/// <summary> Resource key 'BasicRecipientsTLSValidation.Cancel'. </summary>
			public static readonly string Cancel = "BasicRecipientsTLSValidation.Cancel";
			/// <summary> Resource key 'BasicRecipientsTLSValidation.Caption'. </summary>
			public static readonly string Caption = "BasicRecipientsTLSValidation.Caption";
			/// <summary> Resource key 'BasicRecipientsTLSValidation.Confirm'. </summary>
			public static readonly string Confirm = "BasicRecipientsTLSValidation.Confirm";
			/// <summary> Resource key 'BasicRecipientsTLSValidation.HtmlFooter'. </summary>
			public static readonly string HtmlFooter = "BasicRecipientsTLSValidation.HtmlFooter";
			/// <summary> Resource key 'BasicRecipientsTLSValidation.HtmlHeader'. </summary>
			public static readonly string HtmlHeader = "BasicRecipientsTLSValidation.HtmlHeader";
			/// <summary> Resource key 'BasicRecipientsTLSValidation.SendAnyways'. </summary>
			public static readonly string SendAnyways = "BasicRecipientsTLSValidation.SendAnyways";
			/// <summary> Resource key 'BasicRecipientsTLSValidation.TestsFailed'. </summary>
			public static readonly string TestsFailed = "BasicRecipientsTLSValidation.TestsFailed";
			/// <summary> Resource key 'BasicRecipientsTLSValidation.TestsPassed'. </summary>
			public static readonly string TestsPassed = "BasicRecipientsTLSValidation.TestsPassed";
			/// <summary> Resource key 'BasicRecipientsTLSValidation.Title'. </summary>
			public static readonly string Title = "BasicRecipientsTLSValidation.Title";
		}
		/// <summary>
		/// Keys for button captions and tooltips. Similar names such as CustFeedback and
		/// CustomerFeedback are distinct keys and each needs its own resource entry.
		/// </summary>
		public class ButtonText
		{
			/// <summary> Resource key 'ButtonText.About'. </summary>
			public static readonly string About = "ButtonText.About";
			/// <summary> Resource key 'ButtonText.CustFeedback'. </summary>
			public static readonly string CustFeedback = "ButtonText.CustFeedback";
			/// <summary> Resource key 'ButtonText.CustFeedbackTitle'. </summary>
			public static readonly string CustFeedbackTitle = "ButtonText.CustFeedbackTitle";
			/// <summary> Resource key 'ButtonText.CustomerFeedback'. </summary>
			public static readonly string CustomerFeedback = "ButtonText.CustomerFeedback";
			/// <summary> Resource key 'ButtonText.HelpTooltip'. </summary>
			public static readonly string HelpTooltip = "ButtonText.HelpTooltip";
			/// <summary> Resource key 'ButtonText.NewE2mCustom'. </summary>
			public static readonly string NewE2mCustom = "ButtonText.NewE2mCustom";
			/// <summary> Resource key 'ButtonText.NewE2mTooltip'. </summary>
			public static readonly string NewE2mTooltip = "ButtonText.NewE2mTooltip";
			/// <summary> Resource key 'ButtonText.Policies'. </summary>
			public static readonly string Policies = "ButtonText.Policies";
			/// <summary> Resource key 'ButtonText.Preferences'. </summary>
			public static readonly string Preferences = "ButtonText.Preferences";
			/// <summary> Resource key 'ButtonText.ReportError'. </summary>
			public static readonly string ReportError = "ButtonText.ReportError";
			/// <summary> Resource key 'ButtonText.ToolbarVisible'. </summary>
			public static readonly string ToolbarVisible = "ButtonText.ToolbarVisible";
			/// <summary> Resource key 'ButtonText.ToolsTooltip'. </summary>
			public static readonly string ToolsTooltip = "ButtonText.ToolsTooltip";
			/// <summary> Resource key 'ButtonText.WCIComment'. </summary>
			public static readonly string WCIComment = "ButtonText.WCIComment";
			/// <summary> Resource key 'ButtonText.WCICustom'. </summary>
			public static readonly string WCICustom = "ButtonText.WCICustom";
			/// <summary> Resource key 'ButtonText.WCITooltip'. </summary>
			public static readonly string WCITooltip = "ButtonText.WCITooltip";
			/// <summary> Resource key 'ButtonText.WhatsNew'. </summary>
			public static readonly string WhatsNew = "ButtonText.WhatsNew";
		}
		/// <summary>
		/// Body and title keys for the clear-all-data confirmation.
		/// </summary>
		public class ClearAllData
		{
			/// <summary> Resource key 'ClearAllData.Body'. </summary>
			public static readonly string Body = "ClearAllData.Body";
			/// <summary> Resource key 'ClearAllData.Title'. </summary>
			public static readonly string Title = "ClearAllData.Title";
		}
		/// <summary>
		/// Keys used while composing. Every nested class adds its name to the key path, so each
		/// Title and Body below resolves to a different entry.
		/// </summary>
		public class Composing
		{
			/// <summary> Resource key 'Composing.SendSecureSuperTip'. </summary>
			public static readonly string SendSecureSuperTip = "Composing.SendSecureSuperTip";
			/// <summary>
			/// Keys under "Composing.AlreadySent."; the nesting level must stay in step with the
			/// string prefix.
			/// </summary>
			public class AlreadySent
			{
				/// <summary> Resource key 'Composing.AlreadySent.Body'. </summary>
				public static readonly string Body = "Composing.AlreadySent.Body";
				/// <summary> Resource key 'Composing.AlreadySent.Title'. </summary>
				public static readonly string Title = "Composing.AlreadySent.Title";
			}
			/// <summary>
			/// Keys under "Composing.ForwardNotAllowed.". Ok here is a different key from
			/// Dialogs.Ok and PelleMex.Errors.Ok.
			/// </summary>
			public class ForwardNotAllowed
			{
				/// <summary> Resource key 'Composing.ForwardNotAllowed.Body'. </summary>
				public static readonly string Body = "Composing.ForwardNotAllowed.Body";
				/// <summary> Resource key 'Composing.ForwardNotAllowed.Ok'. </summary>
				public static readonly string Ok = "Composing.ForwardNotAllowed.Ok";
				/// <summary> Resource key 'Composing.ForwardNotAllowed.Title'. </summary>
				public static readonly string Title = "Composing.ForwardNotAllowed.Title";
			}
			/// <summary>
			/// Keys under "Composing.NotRetrieved.".
			/// </summary>
			public class NotRetrieved
			{
				/// <summary> Resource key 'Composing.NotRetrieved.Body'. </summary>
				public static readonly string Body = "Composing.NotRetrieved.Body";
				/// <summary> Resource key 'Composing.NotRetrieved.Title'. </summary>
				public static readonly string Title = "Composing.NotRetrieved.Title";
			}
			/// <summary>
			/// Keys under "Composing.ProhibitedAction.".
			/// </summary>
			public class ProhibitedAction
			{
				/// <summary> Resource key 'Composing.ProhibitedAction.Body'. </summary>
				public static readonly string Body = "Composing.ProhibitedAction.Body";
				/// <summary> Resource key 'Composing.ProhibitedAction.Title'. </summary>
				public static readonly string Title = "Composing.ProhibitedAction.Title";
			}
		}
		/// <summary>
		/// Keys for the contact-support messages.
		/// </summary>
		public class ContactSupport
		{
			/// <summary> Resource key 'ContactSupport.ContactAdministrator'. </summary>
			public static readonly string ContactAdministrator = "ContactSupport.ContactAdministrator";
			/// <summary> Resource key 'ContactSupport.EmailAddressMissing'. </summary>
			public static readonly string EmailAddressMissing = "ContactSupport.EmailAddressMissing";
			/// <summary> Resource key 'ContactSupport.PortalUserMissing'. </summary>
			public static readonly string PortalUserMissing = "ContactSupport.PortalUserMissing";
		}
		/// <summary>
		/// Keys for the default-secure checks. The underscore in each field name also appears in
		/// its key string, so both must be kept identical to the resource entry name.
		/// </summary>
		public class DefaultSecure
		{
			/// <summary> Resource key 'DefaultSecure.CheckDefaultSecureAttachments_UnsecureAttachmentsDetectedTitle'. </summary>
			public static readonly string CheckDefaultSecureAttachments_UnsecureAttachmentsDetectedTitle = "DefaultSecure.CheckDefaultSecureAttachments_UnsecureAttachmentsDetectedTitle";
			/// <summary> Resource key 'DefaultSecure.CheckDefaultSecureContent_ContentKeywordsDetectedTitle'. </summary>
			public static readonly string CheckDefaultSecureContent_ContentKeywordsDetectedTitle = "DefaultSecure.CheckDefaultSecureContent_ContentKeywordsDetectedTitle";
			/// <summary> Resource key 'DefaultSecure.CheckDefaultSecureContent_ContentText'. </summary>
			public static readonly string CheckDefaultSecureContent_ContentText = "DefaultSecure.CheckDefaultSecureContent_ContentText";
			/// <summary> Resource key 'DefaultSecure.CheckDefaultSecureContent_KeywordConvertToSecureMessage'. </summary>
			public static readonly string CheckDefaultSecureContent_KeywordConvertToSecureMessage = "DefaultSecure.CheckDefaultSecureContent_KeywordConvertToSecureMessage";
			/// <summary> Resource key 'DefaultSecure.CheckDefaultSecureAttachments_SecureAttachmentsRequiredMessage'. </summary>
			public static readonly string CheckDefaultSecureAttachments_SecureAttachmentsRequiredMessage = "DefaultSecure.CheckDefaultSecureAttachments_SecureAttachmentsRequiredMessage";
		}
		/// <summary>
		/// Keys for the confirmation shown before an account is deleted.
		/// </summary>
		public class DeleteAccount
		{
			/// <summary> Resource key 'DeleteAccount.Question'. </summary>
			public static readonly string Question = "DeleteAccount.Question";
			/// <summary> Resource key 'DeleteAccount.Description'. </summary>
			public static readonly string Description = "DeleteAccount.Description";
			/// <summary> Resource key 'DeleteAccount.Confirm'. </summary>
			public static readonly string Confirm = "DeleteAccount.Confirm";
		}
		/// <summary>
		/// Keys for the pellemex. This class holds both its own keys and several nested
		/// groups, each of which extends the "PelleMex." prefix.
		/// </summary>
		public class PelleMex
		{
			/// <summary> Resource key 'PelleMex.Blocked'. </summary>
			public static readonly string Blocked = "PelleMex.Blocked";
			/// <summary> Resource key 'PelleMex.BtnIMAP'. </summary>
			public static readonly string BtnIMAP = "PelleMex.BtnIMAP";
			/// <summary> Resource key 'PelleMex.BtnSendAnyway'. </summary>
			public static readonly string BtnSendAnyway = "PelleMex.BtnSendAnyway";
			/// <summary> Resource key 'PelleMex.DefaultActivation'. </summary>
			public static readonly string DefaultActivation = "PelleMex.DefaultActivation";
			/// <summary> Resource key 'PelleMex.DefaultText'. </summary>
			public static readonly string DefaultText = "PelleMex.DefaultText";
			/// <summary> Resource key 'PelleMex.EmailSecurity'. </summary>
			public static readonly string EmailSecurity = "PelleMex.EmailSecurity";
			/// <summary> Resource key 'PelleMex.InviteButtonMessage'. </summary>
			public static readonly string InviteButtonMessage = "PelleMex.InviteButtonMessage";
			/// <summary> Resource key 'PelleMex.InviteNewUsers'. </summary>
			public static readonly string InviteNewUsers = "PelleMex.InviteNewUsers";
			/// <summary> Resource key 'PelleMex.MakeSecureSwitch'. </summary>
			public static readonly string MakeSecureSwitch = "PelleMex.MakeSecureSwitch";
			/// <summary> Resource key 'PelleMex.Medium'. </summary>
			public static readonly string Medium = "PelleMex.Medium";
			/// <summary> Resource key 'PelleMex.NewEmail2CommentLabel'. </summary>
			public static readonly string NewEmail2CommentLabel = "PelleMex.NewEmail2CommentLabel";
			/// <summary> Resource key 'PelleMex.NotifySender'. </summary>
			public static readonly string NotifySender = "PelleMex.NotifySender";
			/// <summary> Resource key 'PelleMex.NotifySenderButton'. </summary>
			public static readonly string NotifySenderButton = "PelleMex.NotifySenderButton";
			/// <summary> Resource key 'PelleMex.NotifySenderMessageBody'. </summary>
			public static readonly string NotifySenderMessageBody = "PelleMex.NotifySenderMessageBody";
			/// <summary> Resource key 'PelleMex.NotifySenderMessageSubject'. </summary>
			public static readonly string NotifySenderMessageSubject = "PelleMex.NotifySenderMessageSubject";
			/// <summary> Resource key 'PelleMex.NotSecure'. </summary>
			public static readonly string NotSecure = "PelleMex.NotSecure";
			/// <summary> Resource key 'PelleMex.Open'. </summary>
			public static readonly string Open = "PelleMex.Open";
			/// <summary> Resource key 'PelleMex.OpenLocation'. </summary>
			public static readonly string OpenLocation = "PelleMex.OpenLocation";
			/// <summary> Resource key 'PelleMex.RecalledTooltip'. </summary>
			public static readonly string RecalledTooltip = "PelleMex.RecalledTooltip";
			/// <summary> Resource key 'PelleMex.ReportAnError'. </summary>
			public static readonly string ReportAnError = "PelleMex.ReportAnError";
			/// <summary> Resource key 'PelleMex.Retry'. </summary>
			public static readonly string Retry = "PelleMex.Retry";
			/// <summary> Resource key 'PelleMex.SessionsReset'. </summary>
			public static readonly string SessionsReset = "PelleMex.SessionsReset";
			/// <summary> Resource key 'PelleMex.ShowInWebApp'. </summary>
			public static readonly string ShowInWebApp = "PelleMex.ShowInWebApp";
			/// <summary> Resource key 'PelleMex.ShowPenInfo'. </summary>
			public static readonly string ShowPenInfo = "PelleMex.ShowPenInfo";
			/// <summary> Resource key 'PelleMex.StoreInOutlook'. </summary>
			public static readonly string StoreInOutlook = "PelleMex.StoreInOutlook";
			/// <summary> Resource key 'PelleMex.Strong'. </summary>
			public static readonly string Strong = "PelleMex.Strong";
			/// <summary> Resource key 'PelleMex.TrkSummTooltipRecalled'. </summary>
			public static readonly string TrkSummTooltipRecalled = "PelleMex.TrkSummTooltipRecalled";
			/// <summary> Resource key 'PelleMex.UnblockActivation'. </summary>
			public static readonly string UnblockActivation = "PelleMex.UnblockActivation";
			/// <summary> Resource key 'PelleMex.UninstallFirstToUpgradeMessage'. </summary>
			public static readonly string UninstallFirstToUpgradeMessage = "PelleMex.UninstallFirstToUpgradeMessage";
			/// <summary> Resource key 'PelleMex.Uploading'. </summary>
			public static readonly string Uploading = "PelleMex.Uploading";
			/// <summary>
			/// Keys under "PelleMex.CiscoDlp.". MsForefront and SecureTide use the same member
			/// names, so a caller can switch groups by changing only the qualifying class. A member
			/// added to one group is not present in the others.
			/// </summary>
			public class CiscoDlp
			{
				/// <summary> Resource key 'PelleMex.CiscoDlp.MalwareDetected'. </summary>
				public static readonly string MalwareDetected = "PelleMex.CiscoDlp.MalwareDetected";
				/// <summary> Resource key 'PelleMex.CiscoDlp.MalwareFree'. </summary>
				public static readonly string MalwareFree = "PelleMex.CiscoDlp.MalwareFree";
				/// <summary> Resource key 'PelleMex.CiscoDlp.ModuleTitle'. </summary>
				public static readonly string ModuleTitle = "PelleMex.CiscoDlp.ModuleTitle";
				/// <summary> Resource key 'PelleMex.CiscoDlp.Report'. </summary>
				public static readonly string Report = "PelleMex.CiscoDlp.Report";
				/// <summary> Resource key 'PelleMex.CiscoDlp.SenderKnown'. </summary>
				public static readonly string SenderKnown = "PelleMex.CiscoDlp.SenderKnown";
				/// <summary> Resource key 'PelleMex.CiscoDlp.SenderUnknown'. </summary>
				public static readonly string SenderUnknown = "PelleMex.CiscoDlp.SenderUnknown";
				/// <summary> Resource key 'PelleMex.CiscoDlp.SpamDetected'. </summary>
				public static readonly string SpamDetected = "PelleMex.CiscoDlp.SpamDetected";
				/// <summary> Resource key 'PelleMex.CiscoDlp.SpamFree'. </summary>
				public static readonly string SpamFree = "PelleMex.CiscoDlp.SpamFree";
				/// <summary> Resource key 'PelleMex.CiscoDlp.SpamQuestion'. </summary>
				public static readonly string SpamQuestion = "PelleMex.CiscoDlp.SpamQuestion";
			}
			/// <summary>
			/// Keys under "PelleMex.COlUIHandlerMessage."; the capitalisation in the string is
			/// part of the key.
			/// </summary>
			public class COlUIHandlerMessage
			{
				/// <summary> Resource key 'PelleMex.COlUIHandlerMessage.RegistrationCompleteMessage'. </summary>
				public static readonly string RegistrationCompleteMessage = "PelleMex.COlUIHandlerMessage.RegistrationCompleteMessage";
				/// <summary> Resource key 'PelleMex.COlUIHandlerMessage.SetNewActivationAsDefaultMessage'. </summary>
				public static readonly string SetNewActivationAsDefaultMessage = "PelleMex.COlUIHandlerMessage.SetNewActivationAsDefaultMessage";
			}
			/// <summary>
			/// Error keys under "PelleMex.Errors.". Title and body keys come in pairs, and each
			/// half must exist as its own resource entry.
			/// </summary>
			public class Errors
			{
				/// <summary> Resource key 'PelleMex.Errors.AccountBlocked'. </summary>
				public static readonly string AccountBlocked = "PelleMex.Errors.AccountBlocked";
				/// <summary> Resource key 'PelleMex.Errors.ActivationDeletedBody'. </summary>
				public static readonly string ActivationDeletedBody = "PelleMex.Errors.ActivationDeletedBody";
				/// <summary> Resource key 'PelleMex.Errors.ActivationDeletedTitle'. </summary>
				public static readonly string ActivationDeletedTitle = "PelleMex.Errors.ActivationDeletedTitle";
				/// <summary> Resource key 'PelleMex.Errors.CannotReplyOrForwardRecalledMessage'. </summary>
				public static readonly string CannotReplyOrForwardRecalledMessage = "PelleMex.Errors.CannotReplyOrForwardRecalledMessage";
				/// <summary> Resource key 'PelleMex.Errors.CannotReplyOrForwardRecalledMessageSubject'. </summary>
				public static readonly string CannotReplyOrForwardRecalledMessageSubject = "PelleMex.Errors.CannotReplyOrForwardRecalledMessageSubject";
				/// <summary> Resource key 'PelleMex.Errors.Err33NotificationReplyBody'. </summary>
				public static readonly string Err33NotificationReplyBody = "PelleMex.Errors.Err33NotificationReplyBody";
				/// <summary> Resource key 'PelleMex.Errors.Err33NotificationReplyTitle'. </summary>
				public static readonly string Err33NotificationReplyTitle = "PelleMex.Errors.Err33NotificationReplyTitle";
				/// <summary> Resource key 'PelleMex.Errors.ErrorLoading'. </summary>
				public static readonly string ErrorLoading = "PelleMex.Errors.ErrorLoading";
				/// <summary> Resource key 'PelleMex.Errors.ForwardDisabled'. </summary>
				public static readonly string ForwardDisabled = "PelleMex.Errors.ForwardDisabled";
				/// <summary> Resource key 'PelleMex.Errors.ForwardDisabledSubject'. </summary>
				public static readonly string ForwardDisabledSubject = "PelleMex.Errors.ForwardDisabledSubject";
				/// <summary> Resource key 'PelleMex.Errors.ForwardOrReplyingUnretrievedMessage'. </summary>
				public static readonly string ForwardOrReplyingUnretrievedMessage = "PelleMex.Errors.ForwardOrReplyingUnretrievedMessage";
				/// <summary> Resource key 'PelleMex.Errors.GeneralErrorBody'. </summary>
				public static readonly string GeneralErrorBody = "PelleMex.Errors.GeneralErrorBody";
				/// <summary> Resource key 'PelleMex.Errors.GeneralErrorTitle'. </summary>
				public static readonly string GeneralErrorTitle = "PelleMex.Errors.GeneralErrorTitle";
				/// <summary> Resource key 'PelleMex.Errors.HeaderMsgAlias'. </summary>
				public static readonly string HeaderMsgAlias = "PelleMex.Errors.HeaderMsgAlias";
				/// <summary> Resource key 'PelleMex.Errors.HeaderTitleAlias'. </summary>
				public static readonly string HeaderTitleAlias = "PelleMex.Errors.HeaderTitleAlias";
				/// <summary> Resource key 'PelleMex.Errors.InvalidMessageBody'. </summary>
				public static readonly string InvalidMessageBody = "PelleMex.Errors.InvalidMessageBody";
				/// <summary> Resource key 'PelleMex.Errors.InvalidMessageTitle'. </summary>
				public static readonly string InvalidMessageTitle = "PelleMex.Errors.InvalidMessageTitle";
				/// <summary> Resource key 'PelleMex.Errors.LockedFYEOProtectedHTMLBodyMessage'. </summary>
				public static readonly string LockedFYEOProtectedHTMLBodyMessage = "PelleMex.Errors.LockedFYEOProtectedHTMLBodyMessage";
				/// <summary> Resource key 'PelleMex.Errors.LockedFYEOProtectedSubject'. </summary>
				public static readonly string LockedFYEOProtectedSubject = "PelleMex.Errors.LockedFYEOProtectedSubject";
				/// <summary> Resource key 'PelleMex.Errors.NoDefaultAccount'. </summary>
				public static readonly string NoDefaultAccount = "PelleMex.Errors.NoDefaultAccount";
				/// <summary> Resource key 'PelleMex.Errors.Ok'. </summary>
				public static readonly string Ok = "PelleMex.Errors.Ok";
				/// <summary> Resource key 'PelleMex.Errors.OutlookVersionCheck'. </summary>
				public static readonly string OutlookVersionCheck = "PelleMex.Errors.OutlookVersionCheck";
				/// <summary> Resource key 'PelleMex.Errors.PreActivationBody'. </summary>
				public static readonly string PreActivationBody = "PelleMex.Errors.PreActivationBody";
				/// <summary> Resource key 'PelleMex.Errors.PreActivationTitle'. </summary>
				public static readonly string PreActivationTitle = "PelleMex.Errors.PreActivationTitle";
				/// <summary> Resource key 'PelleMex.Errors.RegistrationPendingBody'. </summary>
				public static readonly string RegistrationPendingBody = "PelleMex.Errors.RegistrationPendingBody";
				/// <summary> Resource key 'PelleMex.Errors.RegistrationPendingTitle'. </summary>
				public static readonly string RegistrationPendingTitle = "PelleMex.Errors.RegistrationPendingTitle";
				/// <summary> Resource key 'PelleMex.Errors.ReplyDisabledHTMLBodyMessage'. </summary>
				public static readonly string ReplyDisabledHTMLBodyMessage = "PelleMex.Errors.ReplyDisabledHTMLBodyMessage";
				/// <summary> Resource key 'PelleMex.Errors.ReplyDisabledSubjectMessage'. </summary>
				public static readonly string ReplyDisabledSubjectMessage = "PelleMex.Errors.ReplyDisabledSubjectMessage";
				/// <summary> Resource key 'PelleMex.Errors.ReplyOrForwardUnallowedMessage'. </summary>
				public static readonly string ReplyOrForwardUnallowedMessage = "PelleMex.Errors.ReplyOrForwardUnallowedMessage";
				/// <summary> Resource key 'PelleMex.Errors.ServiceOutdatedBody'. </summary>
				public static readonly string ServiceOutdatedBody = "PelleMex.Errors.ServiceOutdatedBody";
				/// <summary> Resource key 'PelleMex.Errors.ServiceOutdatedTitle'. </summary>
				public static readonly string ServiceOutdatedTitle = "PelleMex.Errors.ServiceOutdatedTitle";
				/// <summary> Resource key 'PelleMex.Errors.StoreInOutlookFileTooBigBody'. </summary>
				public static readonly string StoreInOutlookFileTooBigBody = "PelleMex.Errors.StoreInOutlookFileTooBigBody";
				/// <summary> Resource key 'PelleMex.Errors.StoreInOutlookFileTooBigTitle'. </summary>
				public static readonly string StoreInOutlookFileTooBigTitle = "PelleMex.Errors.StoreInOutlookFileTooBigTitle";
				/// <summary> Resource key 'PelleMex.Errors.UiHandlerE2CasNotAvailErr'. </summary>
				public static readonly string UiHandlerE2CasNotAvailErr = "PelleMex.Errors.UiHandlerE2CasNotAvailErr";
				/// <summary> Resource key 'PelleMex.Errors.UiHandlerMultiMsgCtrFDisabled'. </summary>
				public static readonly string UiHandlerMultiMsgCtrFDisabled = "PelleMex.Errors.UiHandlerMultiMsgCtrFDisabled";
				/// <summary> Resource key 'PelleMex.Errors.UiHandlerSendMsgDistList'. </summary>
				public static readonly string UiHandlerSendMsgDistList = "PelleMex.Errors.UiHandlerSendMsgDistList";
				/// <summary> Resource key 'PelleMex.Errors.UiHandlerSendMsgInvalidSMTP'. </summary>
				public static readonly string UiHandlerSendMsgInvalidSMTP = "PelleMex.Errors.UiHandlerSendMsgInvalidSMTP";
				/// <summary> Resource key 'PelleMex.Errors.UnableToRetrieveBody'. </summary>
				public static readonly string UnableToRetrieveBody = "PelleMex.Errors.UnableToRetrieveBody";
				/// <summary> Resource key 'PelleMex.Errors.UnableToRetrieveTitle'. </summary>
				public static readonly string UnableToRetrieveTitle = "PelleMex.Errors.UnableToRetrieveTitle";
				/// <summary> Resource key 'PelleMex.Errors.UnknownErrorWhenFowardOrReplyMessageHTMLBody'. </summary>
				public static readonly string UnknownErrorWhenFowardOrReplyMessageHTMLBody = "PelleMex.Errors.UnknownErrorWhenFowardOrReplyMessageHTMLBody";
				/// <summary> Resource key 'PelleMex.Errors.UnknownPlatform'. </summary>
				public static readonly string UnknownPlatform = "PelleMex.Errors.UnknownPlatform";
				/// <summary> Resource key 'PelleMex.Errors.UnknownPlatformName'. </summary>
				public static readonly string UnknownPlatformName = "PelleMex.Errors.UnknownPlatformName";
				/// <summary> Resource key 'PelleMex.Errors.UnsupportedFileAttachments'. </summary>
				public static readonly string UnsupportedFileAttachments = "PelleMex.Errors.UnsupportedFileAttachments";
				/// <summary> Resource key 'PelleMex.Errors.ValidateOutlookAttachments_ContainsOleWarning'. </summary>
				public static readonly string ValidateOutlookAttachments_ContainsOleWarning = "PelleMex.Errors.ValidateOutlookAttachments_ContainsOleWarning";
				/// <summary>
				/// Adds only a path level, "SMTPRecipientsError", and declares no keys of its own.
				/// </summary>
				public class SMTPRecipientsError
				{
					/// <summary>
					/// Keys under
					/// "PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.". The
					/// WithName variants are separate entries from the plain ones.
					/// </summary>
					public class ResolveRecipientsRedemption
					{
						/// <summary> Resource key 'PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.CannotObtainSmtpForRecipient'. </summary>
						public static readonly string CannotObtainSmtpForRecipient = "PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.CannotObtainSmtpForRecipient";
						/// <summary> Resource key 'PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.CannotObtainSmtpWithName'. </summary>
						public static readonly string CannotObtainSmtpWithName = "PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.CannotObtainSmtpWithName";
						/// <summary> Resource key 'PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.FaxWarning'. </summary>
						public static readonly string FaxWarning = "PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.FaxWarning";
						/// <summary> Resource key 'PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.FaxWarningWithName'. </summary>
						public static readonly string FaxWarningWithName = "PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsRedemption.FaxWarningWithName";
					}
					/// <summary>
					/// Keys under
					/// "PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsStandard.".
					/// </summary>
					public class ResolveRecipientsStandard
					{
						/// <summary> Resource key 'PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsStandard.RecipientFaxWarningWithEmail'. </summary>
						public static readonly string RecipientFaxWarningWithEmail = "PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsStandard.RecipientFaxWarningWithEmail";
						/// <summary> Resource key 'PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsStandard.RecipientRetrivalError'. </summary>
						public static readonly string RecipientRetrivalError = "PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsStandard.RecipientRetrivalError";
						/// <summary> Resource key 'PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsStandard.ResolveRecipientsError'. </summary>
						public static readonly string ResolveRecipientsError = "PelleMex.Errors.SMTPRecipientsError.ResolveRecipientsStandard.ResolveRecipientsError";
					}
				}
			}
			/// <summary>
			/// Keys under "PelleMex.MsForefront.", the same member set as CiscoDlp.
			/// </summary>
			public class MsForefront
			{
				/// <summary> Resource key 'PelleMex.MsForefront.MalwareDetected'. </summary>
				public static readonly string MalwareDetected = "PelleMex.MsForefront.MalwareDetected";
				/// <summary> Resource key 'PelleMex.MsForefront.MalwareFree'. </summary>
				public static readonly string MalwareFree = "PelleMex.MsForefront.MalwareFree";
				/// <summary> Resource key 'PelleMex.MsForefront.ModuleTitle'. </summary>
				public static readonly string ModuleTitle = "PelleMex.MsForefront.ModuleTitle";
				/// <summary> Resource key 'PelleMex.MsForefront.Report'. </summary>
				public static readonly string Report = "PelleMex.MsForefront.Report";
				/// <summary> Resource key 'PelleMex.MsForefront.SenderKnown'. </summary>
				public static readonly string SenderKnown = "PelleMex.MsForefront.SenderKnown";
				/// <summary> Resource key 'PelleMex.MsForefront.SenderUnknown'. </summary>
				public static readonly string SenderUnknown = "PelleMex.MsForefront.SenderUnknown";
				/// <summary> Resource key 'PelleMex.MsForefront.SpamDetected'. </summary>
				public static readonly string SpamDetected = "PelleMex.MsForefront.SpamDetected";
				/// <summary> Resource key 'PelleMex.MsForefront.SpamFree'. </summary>
				public static readonly string SpamFree = "PelleMex.MsForefront.SpamFree";
				/// <summary> Resource key 'PelleMex.MsForefront.SpamQuestion'. </summary>
				public static readonly string SpamQuestion = "PelleMex.MsForefront.SpamQuestion";
			}
			/// <summary>
			/// Keys under "PelleMex.OutlookConnector.".
			/// </summary>
			public class OutlookConnector
			{
				/// <summary> Resource key 'PelleMex.OutlookConnector.Description'. </summary>
				public static readonly string Description = "PelleMex.OutlookConnector.Description";
				/// <summary> Resource key 'PelleMex.OutlookConnector.Title'. </summary>
				public static readonly string Title = "PelleMex.OutlookConnector.Title";
			}
			/// <summary>
			/// Keys under "PelleMex.SecureTide.". This is the CiscoDlp member set plus Title,
			/// which the other two groups lack.
			/// </summary>
			public class SecureTide
			{
				/// <summary> Resource key 'PelleMex.SecureTide.MalwareDetected'. </summary>
				public static readonly string MalwareDetected = "PelleMex.SecureTide.MalwareDetected";
				/// <summary> Resource key 'PelleMex.SecureTide.MalwareFree'. </summary>
				public static readonly string MalwareFree = "PelleMex.SecureTide.MalwareFree";
				/// <summary> Resource key 'PelleMex.SecureTide.ModuleTitle'. </summary>
				public static readonly string ModuleTitle = "PelleMex.SecureTide.ModuleTitle";
				/// <summary> Resource key 'PelleMex.SecureTide.Report'. </summary>
				public static readonly string Report = "PelleMex.SecureTide.Report";
				/// <summary> Resource key 'PelleMex.SecureTide.SenderKnown'. </summary>
				public static readonly string SenderKnown = "PelleMex.SecureTide.SenderKnown";
				/// <summary> Resource key 'PelleMex.SecureTide.SenderUnknown'. </summary>
				public static readonly string SenderUnknown = "PelleMex.SecureTide.SenderUnknown";
				/// <summary> Resource key 'PelleMex.SecureTide.SpamDetected'. </summary>
				public static readonly string SpamDetected = "PelleMex.SecureTide.SpamDetected";
				/// <summary> Resource key 'PelleMex.SecureTide.SpamFree'. </summary>
				public static readonly string SpamFree = "PelleMex.SecureTide.SpamFree";
				/// <summary> Resource key 'PelleMex.SecureTide.SpamQuestion'. </summary>
				public static readonly string SpamQuestion = "PelleMex.SecureTide.SpamQuestion";
				/// <summary> Resource key 'PelleMex.SecureTide.Title'. </summary>
				public static readonly string Title = "PelleMex.SecureTide.Title";
			}
		}
		/// <summary>
		/// General dialog keys shared across windows.
		/// </summary>
		public class Dialogs
		{
			/// <summary> Resource key 'Dialogs.Cancel'. </summary>
			public static readonly string Cancel = "Dialogs.Cancel";
			/// <summary> Resource key 'Dialogs.DefaultSecureSendBasic'. </summary>
			public static readonly string DefaultSecureSendBasic = "Dialogs.DefaultSecureSendBasic";
			/// <summary> Resource key 'Dialogs.DefaultSecureSendSecure'. </summary>
			public static readonly string DefaultSecureSendSecure = "Dialogs.DefaultSecureSendSecure";
			/// <summary> Resource key 'Dialogs.GeneralErrorMessage'. </summary>
			public static readonly string GeneralErrorMessage = "Dialogs.GeneralErrorMessage";
			/// <summary> Resource key 'Dialogs.GeneralErrorTitle'. </summary>
			public static readonly string GeneralErrorTitle = "Dialogs.GeneralErrorTitle";
			/// <summary> Resource key 'Dialogs.Loading'. </summary>
			public static readonly string Loading = "Dialogs.Loading";
			/// <summary> Resource key 'Dialogs.NoAccountForMessageBody'. </summary>
			public static readonly string NoAccountForMessageBody = "Dialogs.NoAccountForMessageBody";
			/// <summary> Resource key 'Dialogs.NoAccountForMessageTitle'. </summary>
			public static readonly string NoAccountForMessageTitle = "Dialogs.NoAccountForMessageTitle";
			/// <summary> Resource key 'Dialogs.NoDefaultAccountMessage'. </summary>
			public static readonly string NoDefaultAccountMessage = "Dialogs.NoDefaultAccountMessage";
			/// <summary> Resource key 'Dialogs.NoDefaultAccountTitle'. </summary>
			public static readonly string NoDefaultAccountTitle = "Dialogs.NoDefaultAccountTitle";
			/// <summary> Resource key 'Dialogs.NoResourcesSet'. </summary>
			public static readonly string NoResourcesSet = "Dialogs.NoResourcesSet";
			/// <summary> Resource key 'Dialogs.Ok'. </summary>
			public static readonly string Ok = "Dialogs.Ok";
			/// <summary> Resource key 'Dialogs.Confirm'. </summary>
			public static readonly string Confirm = "Dialogs.Confirm";
			/// <summary> Resource key 'Dialogs.Deny'. </summary>
			public static readonly string Deny = "Dialogs.Deny";
		}
		/// <summary>
		/// Keys for e-signature screens.
		/// </summary>
		public class ESignature
		{
			/// <summary> Resource key 'ESignature.DesignSignatures'. </summary>
			public static readonly string DesignSignatures = "ESignature.DesignSignatures";
			/// <summary>
			/// Keys under "ESignature.AddDocument.", including the file-type filter labels in
			/// Types.
			/// </summary>
			public class AddDocument
			{
				/// <summary> Resource key 'ESignature.AddDocument.DeactivatedBody'. </summary>
				public static readonly string DeactivatedBody = "ESignature.AddDocument.DeactivatedBody";
				/// <summary> Resource key 'ESignature.AddDocument.DeactivatedTitle'. </summary>
				public static readonly string DeactivatedTitle = "ESignature.AddDocument.DeactivatedTitle";
				/// <summary> Resource key 'ESignature.AddDocument.Title'. </summary>
				public static readonly string Title = "ESignature.AddDocument.Title";
				/// <summary>
				/// Keys under "ESignature.AddDocument.Types." for the file-type filter labels.
				/// </summary>
				public class Types
				{
					/// <summary> Resource key 'ESignature.AddDocument.Types.AllTypes'. </summary>
					public static readonly string AllTypes = "ESignature.AddDocument.Types.AllTypes";
					/// <summary> Resource key 'ESignature.AddDocument.Types.Images'. </summary>
					public static readonly string Images = "ESignature.AddDocument.Types.Images";
					/// <summary> Resource key 'ESignature.AddDocument.Types.OfficeDocs'. </summary>
					public static readonly string OfficeDocs = "ESignature.AddDocument.Types.OfficeDocs";
					/// <summary> Resource key 'ESignature.AddDocument.Types.PDF'. </summary>
					public static readonly string PDF = "ESignature.AddDocument.Types.PDF";
				}
			}
			/// <summary>
			/// Keys under "ESignature.PreviewForm.".
			/// </summary>
			public class PreviewForm
			{
				/// <summary> Resource key 'ESignature.PreviewForm.AndSign'. </summary>
				public static readonly string AndSign = "ESignature.PreviewForm.AndSign";
				/// <summary> Resource key 'ESignature.PreviewForm.NotSigned'. </summary>
				public static readonly string NotSigned = "ESignature.PreviewForm.NotSigned";
				/// <summary> Resource key 'ESignature.PreviewForm.Preview'. </summary>
				public static readonly string Preview = "ESignature.PreviewForm.Preview";
				/// <summary> Resource key 'ESignature.PreviewForm.Signed'. </summary>
				public static readonly string Signed = "ESignature.PreviewForm.Signed";
			}
		}
		/// <summary>
		/// Keys for the first-action prompts.
		/// </summary>
		public class FirstAction
		{
			/// <summary> Resource key 'FirstAction.BasicEmail'. </summary>
			public static readonly string BasicEmail = "FirstAction.BasicEmail";
			/// <summary> Resource key 'FirstAction.BasicEmailReply'. </summary>
			public static readonly string BasicEmailReply = "FirstAction.BasicEmailReply";
			/// <summary> Resource key 'FirstAction.DisableLink'. </summary>
			public static readonly string DisableLink = "FirstAction.DisableLink";
			/// <summary> Resource key 'FirstAction.NewSecureMessage'. </summary>
			public static readonly string NewSecureMessage = "FirstAction.NewSecureMessage";
			/// <summary> Resource key 'FirstAction.SecureMessage'. </summary>
			public static readonly string SecureMessage = "FirstAction.SecureMessage";
			/// <summary> Resource key 'FirstAction.SecureMessageRecalled'. </summary>
			public static readonly string SecureMessageRecalled = "FirstAction.SecureMessageRecalled";
			/// <summary> Resource key 'FirstAction.SecureMessageReplyForward'. </summary>
			public static readonly string SecureMessageReplyForward = "FirstAction.SecureMessageReplyForward";
			/// <summary> Resource key 'FirstAction.SecureVideoMessage'. </summary>
			public static readonly string SecureVideoMessage = "FirstAction.SecureVideoMessage";
			/// <summary> Resource key 'FirstAction.Welcome'. </summary>
			public static readonly string Welcome = "FirstAction.Welcome";
		}
		/// <summary>
		/// Adds only a path level, "Folder", and declares no keys of its own.
		/// </summary>
		public class Folder
		{
			/// <summary>
			/// Keys under "Folder.EmptyFolderAttached.".
			/// </summary>
			public class EmptyFolderAttached
			{
				/// <summary> Resource key 'Folder.EmptyFolderAttached.Title'. </summary>
				public static readonly string Title = "Folder.EmptyFolderAttached.Title";
				/// <summary> Resource key 'Folder.EmptyFolderAttached.Message'. </summary>
				public static readonly string Message = "Folder.EmptyFolderAttached.Message";
			}
		}
		/// <summary>
		/// Keys for the challenge-response authentication window.
		/// </summary>
		public class ChallengeResponseAuth
		{
			/// <summary> Resource key 'ChallengeResponseAuth.CancelButton'. </summary>
			public static readonly string CancelButton = "ChallengeResponseAuth.CancelButton";
			/// <summary> Resource key 'ChallengeResponseAuth.EnterMemberId'. </summary>
			public static readonly string EnterMemberId = "ChallengeResponseAuth.EnterMemberId";
			/// <summary> Resource key 'ChallengeResponseAuth.EnterMemberIdConfirm'. </summary>
			public static readonly string EnterMemberIdConfirm = "ChallengeResponseAuth.EnterMemberIdConfirm";
			/// <summary> Resource key 'ChallengeResponseAuth.InviteButton'. </summary>
			public static readonly string InviteButton = "ChallengeResponseAuth.InviteButton";
			/// <summary> Resource key 'ChallengeResponseAuth.NewUserDetectedBlock'. </summary>
			public static readonly string NewUserDetectedBlock = "ChallengeResponseAuth.NewUserDetectedBlock";
			/// <summary> Resource key 'ChallengeResponseAuth.NewUserInviteInstructions'. </summary>
			public static readonly string NewUserInviteInstructions = "ChallengeResponseAuth.NewUserInviteInstructions";
			/// <summary> Resource key 'ChallengeResponseAuth.StatusCannotBeBlank'. </summary>
			public static readonly string StatusCannotBeBlank = "ChallengeResponseAuth.StatusCannotBeBlank";
			/// <summary> Resource key 'ChallengeResponseAuth.StatusConfirmationEmpty'. </summary>
			public static readonly string StatusConfirmationEmpty = "ChallengeResponseAuth.StatusConfirmationEmpty";
			/// <summary> Resource key 'ChallengeResponseAuth.StatusDoesNotMatch'. </summary>
			public static readonly string StatusDoesNotMatch = "ChallengeResponseAuth.StatusDoesNotMatch";
			/// <summary> Resource key 'ChallengeResponseAuth.WindowTitle'. </summary>
			public static readonly string WindowTitle = "ChallengeResponseAuth.WindowTitle";
		}
		/// <summary>
		/// Keys for update checks. Each nested class is a separate dialog with its own Title key.
		/// </summary>
		public class CheckForUpdates
		{
			/// <summary> Resource key 'CheckForUpdates.NoUpdates'. </summary>
			public static readonly string NoUpdates = "CheckForUpdates.NoUpdates";
			/// <summary> Resource key 'CheckForUpdates.Update'. </summary>
			public static readonly string Update = "CheckForUpdates.Update";
			/// <summary> Resource key 'CheckForUpdates.UpdateQuestion'. </summary>
			public static readonly string UpdateQuestion = "CheckForUpdates.UpdateQuestion";
			/// <summary>
			/// Keys under "CheckForUpdates.MandatoryUpdateDenied.".
			/// </summary>
			public class MandatoryUpdateDenied
			{
				/// <summary> Resource key 'CheckForUpdates.MandatoryUpdateDenied.Body'. </summary>
				public static readonly string Body = "CheckForUpdates.MandatoryUpdateDenied.Body";
				/// <summary> Resource key 'CheckForUpdates.MandatoryUpdateDenied.Title'. </summary>
				public static readonly string Title = "CheckForUpdates.MandatoryUpdateDenied.Title";
			}
			/// <summary>
			/// Keys under "CheckForUpdates.RequiredUpdate.".
			/// </summary>
			public class RequiredUpdate
			{
				/// <summary> Resource key 'CheckForUpdates.RequiredUpdate.Body'. </summary>
				public static readonly string Body = "CheckForUpdates.RequiredUpdate.Body";
				/// <summary> Resource key 'CheckForUpdates.RequiredUpdate.Confirm'. </summary>
				public static readonly string Confirm = "CheckForUpdates.RequiredUpdate.Confirm";
				/// <summary> Resource key 'CheckForUpdates.RequiredUpdate.Title'. </summary>
				public static readonly string Title = "CheckForUpdates.RequiredUpdate.Title";
			}
			/// <summary>
			/// Keys under "CheckForUpdates.RequiredUpdateMsi.". It has no Confirm key, unlike
			/// RequiredUpdate.
			/// </summary>
			public class RequiredUpdateMsi
			{
				/// <summary> Resource key 'CheckForUpdates.RequiredUpdateMsi.Body'. </summary>
				public static readonly string Body = "CheckForUpdates.RequiredUpdateMsi.Body";
				/// <summary> Resource key 'CheckForUpdates.RequiredUpdateMsi.Title'. </summary>
				public static readonly string Title = "CheckForUpdates.RequiredUpdateMsi.Title";
			}
			/// <summary>
			/// Keys under "CheckForUpdates.SuggestedUpdate.".
			/// </summary>
			public class SuggestedUpdate
			{
				/// <summary> Resource key 'CheckForUpdates.SuggestedUpdate.Body'. </summary>
				public static readonly string Body = "CheckForUpdates.SuggestedUpdate.Body";
				/// <summary> Resource key 'CheckForUpdates.SuggestedUpdate.Confirm'. </summary>
				public static readonly string Confirm = "CheckForUpdates.SuggestedUpdate.Confirm";
				/// <summary> Resource key 'CheckForUpdates.SuggestedUpdate.Deny'. </summary>
				public static readonly string Deny = "CheckForUpdates.SuggestedUpdate.Deny";
				/// <summary> Resource key 'CheckForUpdates.SuggestedUpdate.Title'. </summary>
				public static readonly string Title = "CheckForUpdates.SuggestedUpdate.Title";
			}
			/// <summary>
			/// Keys under "CheckForUpdates.UpdateDenied.".
			/// </summary>
			public class UpdateDenied
			{
				/// <summary> Resource key 'CheckForUpdates.UpdateDenied.Body'. </summary>
				public static readonly string Body = "CheckForUpdates.UpdateDenied.Body";
				/// <summary> Resource key 'CheckForUpdates.UpdateDenied.Confirm'. </summary>
				public static readonly string Confirm = "CheckForUpdates.UpdateDenied.Confirm";
				/// <summary> Resource key 'CheckForUpdates.UpdateDenied.Title'. </summary>
				public static readonly string Title = "CheckForUpdates.UpdateDenied.Title";
			}
		}
		/// <summary>
		/// Keys for login.
		/// </summary>
		public class LogIn
		{
			/// <summary> Resource key 'LogIn.Loggedout'. </summary>
			public static readonly string Loggedout = "LogIn.Loggedout";
			/// <summary>
			/// Keys under "LogIn.Error.". This is a class, distinct from the Error field in
			/// Preferences.LoggingLevels.
			/// </summary>
			public class Error
			{
				/// <summary> Resource key 'LogIn.Error.AcceptCaption'. </summary>
				public static readonly string AcceptCaption = "LogIn.Error.AcceptCaption";
				/// <summary> Resource key 'LogIn.Error.Body'. </summary>
				public static readonly string Body = "LogIn.Error.Body";
				/// <summary> Resource key 'LogIn.Error.Title'. </summary>
				public static readonly string Title = "LogIn.Error.Title";
			}
		}
		/// <summary>
		/// Keys for message display. Ribbon declares a field named Message, so inside Ribbon this
		/// class has to be referred to by its full name.
		/// </summary>
		public class Message
		{
			/// <summary> Resource key 'Message.NoAttachmentsLabel'. </summary>
			public static readonly string NoAttachmentsLabel = "Message.NoAttachmentsLabel";
			/// <summary> Resource key 'Message.NoFilesLabel'. </summary>
			public static readonly string NoFilesLabel = "Message.NoFilesLabel";
			/// <summary> Resource key 'Message.PlaceholderContent'. </summary>
			public static readonly string PlaceholderContent = "Message.PlaceholderContent";
			/// <summary> Resource key 'Message.Retrieve'. </summary>
			public static readonly string Retrieve = "Message.Retrieve";
			/// <summary> Resource key 'Message.StandardInfoTemplate'. </summary>
			public static readonly string StandardInfoTemplate = "Message.StandardInfoTemplate";
			/// <summary>
			/// Keys under "Message.AccountActivationInstructions.".
			/// </summary>
			public class AccountActivationInstructions
			{
				/// <summary> Resource key 'Message.AccountActivationInstructions.Instruction1'. </summary>
				public static readonly string Instruction1 = "Message.AccountActivationInstructions.Instruction1";
				/// <summary> Resource key 'Message.AccountActivationInstructions.Instruction2'. </summary>
				public static readonly string Instruction2 = "Message.AccountActivationInstructions.Instruction2";
				/// <summary> Resource key 'Message.AccountActivationInstructions.Introduction'. </summary>
				public static readonly string Introduction = "Message.AccountActivationInstructions.Introduction";
			}
			/// <summary>
			/// Keys under "Message.AttachmentDownload.". The field names are copied exactly into
			/// the strings, so a rename must change both.
			/// </summary>
			public class AttachmentDownload
			{
				/// <summary> Resource key 'Message.AttachmentDownload.AllFiles'. </summary>
				public static readonly string AllFiles = "Message.AttachmentDownload.AllFiles";
				/// <summary> Resource key 'Message.AttachmentDownload.DonwnloadAllQuestion'. </summary>
				public static readonly string DonwnloadAllQuestion = "Message.AttachmentDownload.DonwnloadAllQuestion";
				/// <summary> Resource key 'Message.AttachmentDownload.StoreInOutlook'. </summary>
				public static readonly string StoreInOutlook = "Message.AttachmentDownload.StoreInOutlook";
				/// <summary> Resource key 'Message.AttachmentDownload.OpenWithDefaultApp'. </summary>
				public static readonly string OpenWithDefaultApp = "Message.AttachmentDownload.OpenWithDefaultApp";
				/// <summary> Resource key 'Message.AttachmentDownload.SaveToFile'. </summary>
				public static readonly string SaveToFile = "Message.AttachmentDownload.SaveToFile";
				/// <summary> Resource key 'Message.AttachmentDownload.ZipFiles'. </summary>
				public static readonly string ZipFiles = "Message.AttachmentDownload.ZipFiles";
			}
			/// <summary>
			/// Keys under "Message.Blocked.".
			/// </summary>
			public class Blocked
			{
				/// <summary> Resource key 'Message.Blocked.Body'. </summary>
				public static readonly string Body = "Message.Blocked.Body";
				/// <summary> Resource key 'Message.Blocked.Title'. </summary>
				public static readonly string Title = "Message.Blocked.Title";
			}
			/// <summary>
			/// Keys under "Message.Expired.".
			/// </summary>
			public class Expired
			{
				/// <summary> Resource key 'Message.Expired.MessageExpiredBodyTemplate'. </summary>
				public static readonly string MessageExpiredBodyTemplate = "Message.Expired.MessageExpiredBodyTemplate";
				/// <summary> Resource key 'Message.Expired.MessageExpiredContent'. </summary>
				public static readonly string MessageExpiredContent = "Message.Expired.MessageExpiredContent";
			}
			/// <summary>
			/// Keys under "Message.FileControl.".
			/// </summary>
			public class FileControl
			{
				/// <summary> Resource key 'Message.FileControl.Name'. </summary>
				public static readonly string Name = "Message.FileControl.Name";
				/// <summary> Resource key 'Message.FileControl.Uploaded'. </summary>
				public static readonly string Uploaded = "Message.FileControl.Uploaded";
				/// <summary> Resource key 'Message.FileControl.MessageGuid'. </summary>
				public static readonly string MessageGuid = "Message.FileControl.MessageGuid";
			}
			/// <summary>
			/// Keys under "Message.Permission.".
			/// </summary>
			public class Permission
			{
				/// <summary> Resource key 'Message.Permission.GuestsCantForward'. </summary>
				public static readonly string GuestsCantForward = "Message.Permission.GuestsCantForward";
				/// <summary> Resource key 'Message.Permission.GuestsCantForwardTitle'. </summary>
				public static readonly string GuestsCantForwardTitle = "Message.Permission.GuestsCantForwardTitle";
			}
			/// <summary>
			/// Keys under "Message.Recalled.".
			/// </summary>
			public class Recalled
			{
				/// <summary> Resource key 'Message.Recalled.MessageRecalledContent'. </summary>
				public static readonly string MessageRecalledContent = "Message.Recalled.MessageRecalledContent";
			}
			/// <summary>
			/// Keys under "Message.SecureMessageDeleted.". It uses the same three member names as
			/// SecureMessagePrinted and the Ribbon groups.
			/// </summary>
			public class SecureMessageDeleted
			{
				/// <summary> Resource key 'Message.SecureMessageDeleted.EmailMessagePrivacy'. </summary>
				public static readonly string EmailMessagePrivacy = "Message.SecureMessageDeleted.EmailMessagePrivacy";
				/// <summary> Resource key 'Message.SecureMessageDeleted.SecureFileSharing'. </summary>
				public static readonly string SecureFileSharing = "Message.SecureMessageDeleted.SecureFileSharing";
				/// <summary> Resource key 'Message.SecureMessageDeleted.SecureLargeFile'. </summary>
				public static readonly string SecureLargeFile = "Message.SecureMessageDeleted.SecureLargeFile";
			}
			/// <summary>
			/// Keys under "Message.SecureMessagePrinted.".
			/// </summary>
			public class SecureMessagePrinted
			{
				/// <summary> Resource key 'Message.SecureMessagePrinted.EmailMessagePrivacy'. </summary>
				public static readonly string EmailMessagePrivacy = "Message.SecureMessagePrinted.EmailMessagePrivacy";
				/// <summary> Resource key 'Message.SecureMessagePrinted.SecureFileSharing'. </summary>
				public static readonly string SecureFileSharing = "Message.SecureMessagePrinted.SecureFileSharing";
				/// <summary> Resource key 'Message.SecureMessagePrinted.SecureLargeFile'. </summary>
				public static readonly string SecureLargeFile = "Message.SecureMessagePrinted.SecureLargeFile";
			}
		}
		/// <summary>
		/// Keys for the shared utility dialogs.
		/// </summary>
		public class OlUtils
		{
			/// <summary> Resource key 'OlUtils.ShowDefaultTitle'. </summary>
			public static readonly string ShowDefaultTitle = "OlUtils.ShowDefaultTitle";
		}
		/// <summary>
		/// Keys for the preferences window.
		/// </summary>
		public class Preferences
		{
			/// <summary> Resource key 'Preferences.AutomaticallyRemoveReadReceiptLabel'. </summary>
			public static readonly string AutomaticallyRemoveReadReceiptLabel = "Preferences.AutomaticallyRemoveReadReceiptLabel";
			/// <summary> Resource key 'Preferences.AutoRetrieveSecureMessages'. </summary>
			public static readonly string AutoRetrieveSecureMessages = "Preferences.AutoRetrieveSecureMessages";
			/// <summary> Resource key 'Preferences.Browse'. </summary>
			public static readonly string Browse = "Preferences.Browse";
			/// <summary> Resource key 'Preferences.CollapsePelleMexWhenComposingBasic'. </summary>
			public static readonly string CollapsePelleMexWhenComposingBasic = "Preferences.CollapsePelleMexWhenComposingBasic";
			/// <summary> Resource key 'Preferences.ConfirmBlockMessage'. </summary>
			public static readonly string ConfirmBlockMessage = "Preferences.ConfirmBlockMessage";
			/// <summary> Resource key 'Preferences.ConfirmBlockTitle'. </summary>
			public static readonly string ConfirmBlockTitle = "Preferences.ConfirmBlockTitle";
			/// <summary> Resource key 'Preferences.DidYouKnow'. </summary>
			public static readonly string DidYouKnow = "Preferences.DidYouKnow";
			/// <summary> Resource key 'Preferences.EnableSecureQueueMonitor'. </summary>
			public static readonly string EnableSecureQueueMonitor = "Preferences.EnableSecureQueueMonitor";
			/// <summary> Resource key 'Preferences.EnableSendSecure'. </summary>
			public static readonly string EnableSendSecure = "Preferences.EnableSendSecure";
			/// <summary> Resource key 'Preferences.EnableVerifyBasicRecipients'. </summary>
			public static readonly string EnableVerifyBasicRecipients = "Preferences.EnableVerifyBasicRecipients";
			/// <summary> Resource key 'Preferences.HidePelleMexWhenComposingBasic'. </summary>
			public static readonly string HidePelleMexWhenComposingBasic = "Preferences.HidePelleMexWhenComposingBasic";
			/// <summary> Resource key 'Preferences.HideDidYouKnowTooltipsLabel'. </summary>
			public static readonly string HideDidYouKnowTooltipsLabel = "Preferences.HideDidYouKnowTooltipsLabel";
			/// <summary> Resource key 'Preferences.LoggingLevel'. </summary>
			public static readonly string LoggingLevel = "Preferences.LoggingLevel";
			/// <summary> Resource key 'Preferences.MessageDetailsWidth'. </summary>
			public static readonly string MessageDetailsWidth = "Preferences.MessageDetailsWidth";
			/// <summary> Resource key 'Preferences.Miscellaneous'. </summary>
			public static readonly string Miscellaneous = "Preferences.Miscellaneous";
			/// <summary> Resource key 'Preferences.ResetTipsConfirmationDialogBody'. </summary>
			public static readonly string ResetTipsConfirmationDialogBody = "Preferences.ResetTipsConfirmationDialogBody";
			/// <summary> Resource key 'Preferences.ResetTipsConfirmationDialogTitle'. </summary>
			public static readonly string ResetTipsConfirmationDialogTitle = "Preferences.ResetTipsConfirmationDialogTitle";
			/// <summary> Resource key 'Preferences.ResetTooltipsButton'. </summary>
			public static readonly string ResetTooltipsButton = "Preferences.ResetTooltipsButton";
			/// <summary> Resource key 'Preferences.ScanBasicDlpHeadersLabel'. </summary>
			public static readonly string ScanBasicDlpHeadersLabel = "Preferences.ScanBasicDlpHeadersLabel";
			/// <summary> Resource key 'Preferences.SecureMessages'. </summary>
			public static readonly string SecureMessages = "Preferences.SecureMessages";
			/// <summary> Resource key 'Preferences.SecureMessagingTitle'. </summary>
			public static readonly string SecureMessagingTitle = "Preferences.SecureMessagingTitle";
			/// <summary> Resource key 'Preferences.UseDefaultBrowser'. </summary>
			public static readonly string UseDefaultBrowser = "Preferences.UseDefaultBrowser";
			/// <summary> Resource key 'Preferences.UseSpecificBrowser'. </summary>
			public static readonly string UseSpecificBrowser = "Preferences.UseSpecificBrowser";
			/// <summary> Resource key 'Preferences.UseSystemProxySettings'. </summary>
			public static readonly string UseSystemProxySettings = "Preferences.UseSystemProxySettings";
			/// <summary> Resource key 'Preferences.WebBrowser'. </summary>
			public static readonly string WebBrowser = "Preferences.WebBrowser";
			/// <summary>
			/// Keys under "Preferences.Accounts.". This class is separate from Ribbon.Accounts
			/// despite the shared name.
			/// </summary>
			public class Accounts
			{
				/// <summary> Resource key 'Preferences.Accounts.BlockedCaption'. </summary>
				public static readonly string BlockedCaption = "Preferences.Accounts.BlockedCaption";
				/// <summary> Resource key 'Preferences.Accounts.Default'. </summary>
				public static readonly string Default = "Preferences.Accounts.Default";
			}
			/// <summary>
			/// Keys under "Preferences.DefaultSecureEmailPortal.". It has no SecureLargeFile key,
			/// unlike the Ribbon groups.
			/// </summary>
			public class DefaultSecureEmailPortal
			{
				/// <summary> Resource key 'Preferences.DefaultSecureEmailPortal.EmailMessagePrivacy'. </summary>
				public static readonly string EmailMessagePrivacy = "Preferences.DefaultSecureEmailPortal.EmailMessagePrivacy";
				/// <summary> Resource key 'Preferences.DefaultSecureEmailPortal.SecureFileSharing'. </summary>
				public static readonly string SecureFileSharing = "Preferences.DefaultSecureEmailPortal.SecureFileSharing";
			}
			/// <summary>
			/// Keys under "Preferences.LoggingLevels." that label the log levels offered.
			/// </summary>
			public class LoggingLevels
			{
				/// <summary> Resource key 'Preferences.LoggingLevels.Debug'. </summary>
				public static readonly string Debug = "Preferences.LoggingLevels.Debug";
				/// <summary> Resource key 'Preferences.LoggingLevels.Error'. </summary>
				public static readonly string Error = "Preferences.LoggingLevels.Error";
				/// <summary> Resource key 'Preferences.LoggingLevels.Info'. </summary>
				public static readonly string Info = "Preferences.LoggingLevels.Info";
				/// <summary> Resource key 'Preferences.LoggingLevels.Trace'. </summary>
				public static readonly string Trace = "Preferences.LoggingLevels.Trace";
			}
		}
		/// <summary>
		/// Keys for product naming and version text.
		/// </summary>
		public class ProductInfo
		{
			/// <summary> Resource key 'ProductInfo.Name'. </summary>
			public static readonly string Name = "ProductInfo.Name";
			/// <summary> Resource key 'ProductInfo.AddinName'. </summary>
			public static readonly string AddinName = "ProductInfo.AddinName";
			/// <summary> Resource key 'ProductInfo.AddinDescription'. </summary>
			public static readonly string AddinDescription = "ProductInfo.AddinDescription";
			/// <summary> Resource key 'ProductInfo.CopyrightInfo'. </summary>
			public static readonly string CopyrightInfo = "ProductInfo.CopyrightInfo";
			/// <summary> Resource key 'ProductInfo.Version'. </summary>
			public static readonly string Version = "ProductInfo.Version";
		}
		/// <summary>
		/// Keys for the queue monitor.
		/// </summary>
		public class QueueMonitor
		{
			/// <summary> Resource key 'QueueMonitor.CompletedUploading'. </summary>
			public static readonly string CompletedUploading = "QueueMonitor.CompletedUploading";
			/// <summary> Resource key 'QueueMonitor.Exit'. </summary>
			public static readonly string Exit = "QueueMonitor.Exit";
			/// <summary> Resource key 'QueueMonitor.FirstMessage'. </summary>
			public static readonly string FirstMessage = "QueueMonitor.FirstMessage";
			/// <summary> Resource key 'QueueMonitor.NotificationIconTooltip'. </summary>
			public static readonly string NotificationIconTooltip = "QueueMonitor.NotificationIconTooltip";
			/// <summary> Resource key 'QueueMonitor.WaitingForFiles'. </summary>
			public static readonly string WaitingForFiles = "QueueMonitor.WaitingForFiles";
		}
		/// <summary>
		/// Keys for the reading-pane message details.
		/// </summary>
		public class ReadingMessageDetails
		{
			/// <summary> Resource key 'ReadingMessageDetails.MessageRecall'. </summary>
			public static readonly string MessageRecall = "ReadingMessageDetails.MessageRecall";
			/// <summary> Resource key 'ReadingMessageDetails.MessageRecalled'. </summary>
			public static readonly string MessageRecalled = "ReadingMessageDetails.MessageRecalled";
			/// <summary> Resource key 'ReadingMessageDetails.ReplyEnabledTooltipBody'. </summary>
			public static readonly string ReplyEnabledTooltipBody = "ReadingMessageDetails.ReplyEnabledTooltipBody";
			/// <summary> Resource key 'ReadingMessageDetails.SubjectLabel'. </summary>
			public static readonly string SubjectLabel = "ReadingMessageDetails.SubjectLabel";
		}
		/// <summary>
		/// Keys for registration and activation.
		/// </summary>
		public class Registration
		{
			/// <summary> Resource key 'Registration.Activate'. </summary>
			public static readonly string Activate = "Registration.Activate";
			/// <summary> Resource key 'Registration.ActivateWithEmailPasswordInfoMessage'. </summary>
			public static readonly string ActivateWithEmailPasswordInfoMessage = "Registration.ActivateWithEmailPasswordInfoMessage";
			/// <summary> Resource key 'Registration.ActivateWithEmailPasswordInfoMessageText'. </summary>
			public static readonly string ActivateWithEmailPasswordInfoMessageText = "Registration.ActivateWithEmailPasswordInfoMessageText";
			/// <summary> Resource key 'Registration.ActivateWithPasswordInfoMessage'. </summary>
			public static readonly string ActivateWithPasswordInfoMessage = "Registration.ActivateWithPasswordInfoMessage";
			/// <summary> Resource key 'Registration.EmailAddress'. </summary>
			public static readonly string EmailAddress = "Registration.EmailAddress";
			/// <summary> Resource key 'Registration.EmailAliases'. </summary>
			public static readonly string EmailAliases = "Registration.EmailAliases";
			/// <summary> Resource key 'Registration.ErrorMessageHtmlTemplate'. </summary>
			public static readonly string ErrorMessageHtmlTemplate = "Registration.ErrorMessageHtmlTemplate";
			/// <summary> Resource key 'Registration.Failed'. </summary>
			public static readonly string Failed = "Registration.Failed";
			/// <summary> Resource key 'Registration.FirstName'. </summary>
			public static readonly string FirstName = "Registration.FirstName";
			/// <summary> Resource key 'Registration.GeneralActivationError'. </summary>
			public static readonly string GeneralActivationError = "Registration.GeneralActivationError";
			/// <summary> Resource key 'Registration.InfoMessageHtmlTemplate'. </summary>
			public static readonly string InfoMessageHtmlTemplate = "Registration.InfoMessageHtmlTemplate";
			/// <summary> Resource key 'Registration.InvalidCredentials'. </summary>
			public static readonly string InvalidCredentials = "Registration.InvalidCredentials";
			/// <summary> Resource key 'Registration.LastName'. </summary>
			public static readonly string LastName = "Registration.LastName";
			/// <summary> Resource key 'Registration.MaxAttemptsMade'. </summary>
			public static readonly string MaxAttemptsMade = "Registration.MaxAttemptsMade";
			/// <summary> Resource key 'Registration.NameMissing'. </summary>
			public static readonly string NameMissing = "Registration.NameMissing";
			/// <summary> Resource key 'Registration.NeedToRegister'. </summary>
			public static readonly string NeedToRegister = "Registration.NeedToRegister";
			/// <summary> Resource key 'Registration.PasswordExpired'. </summary>
			public static readonly string PasswordExpired = "Registration.PasswordExpired";
			/// <summary> Resource key 'Registration.PasswordMismatch'. </summary>
			public static readonly string PasswordMismatch = "Registration.PasswordMismatch";
			/// <summary> Resource key 'Registration.PendingFooterMessage'. </summary>
			public static readonly string PendingFooterMessage = "Registration.PendingFooterMessage";
			/// <summary> Resource key 'Registration.PendingInfoMessage'. </summary>
			public static readonly string PendingInfoMessage = "Registration.PendingInfoMessage";
			/// <summary> Resource key 'Registration.Register'. </summary>
			public static readonly string Register = "Registration.Register";
			/// <summary> Resource key 'Registration.RegistrationComplete'. </summary>
			public static readonly string RegistrationComplete = "Registration.RegistrationComplete";
			/// <summary> Resource key 'Registration.RegistrationInfoMessage'. </summary>
			public static readonly string RegistrationInfoMessage = "Registration.RegistrationInfoMessage";
			/// <summary> Resource key 'Registration.RegistrationPending'. </summary>
			public static readonly string RegistrationPending = "Registration.RegistrationPending";
			/// <summary> Resource key 'Registration.ResendConfirmation'. </summary>
			public static readonly string ResendConfirmation = "Registration.ResendConfirmation";
			/// <summary> Resource key 'Registration.SecureEmail'. </summary>
			public static readonly string SecureEmail = "Registration.SecureEmail";
			/// <summary> Resource key 'Registration.Skip'. </summary>
			public static readonly string Skip = "Registration.Skip";
			/// <summary> Resource key 'Registration.UserDoesNotExist'. </summary>
			public static readonly string UserDoesNotExist = "Registration.UserDoesNotExist";
			/// <summary> Resource key 'Registration.WrongPassword'. </summary>
			public static readonly string WrongPassword = "Registration.WrongPassword";
			/// <summary>
			/// Keys under "Registration.ConfirmationExpired.".
			/// </summary>
			public class ConfirmationExpired
			{
				/// <summary> Resource key 'Registration.ConfirmationExpired.Body'. </summary>
				public static readonly string Body = "Registration.ConfirmationExpired.Body";
				/// <summary> Resource key 'Registration.ConfirmationExpired.Body2'. </summary>
				public static readonly string Body2 = "Registration.ConfirmationExpired.Body2";
				/// <summary> Resource key 'Registration.ConfirmationExpired.ButtonText'. </summary>
				public static readonly string ButtonText = "Registration.ConfirmationExpired.ButtonText";
				/// <summary> Resource key 'Registration.ConfirmationExpired.Title'. </summary>
				public static readonly string Title = "Registration.ConfirmationExpired.Title";
			}
			/// <summary>
			/// Keys under "Registration.PromptForActivation.".
			/// </summary>
			public class PromptForActivation
			{
				/// <summary> Resource key 'Registration.PromptForActivation.Body'. </summary>
				public static readonly string Body = "Registration.PromptForActivation.Body";
				/// <summary> Resource key 'Registration.PromptForActivation.ButtonText'. </summary>
				public static readonly string ButtonText = "Registration.PromptForActivation.ButtonText";
				/// <summary> Resource key 'Registration.PromptForActivation.InfoCaption'. </summary>
				public static readonly string InfoCaption = "Registration.PromptForActivation.InfoCaption";
				/// <summary> Resource key 'Registration.PromptForActivation.InfoHover'. </summary>
				public static readonly string InfoHover = "Registration.PromptForActivation.InfoHover";
				/// <summary> Resource key 'Registration.PromptForActivation.Title'. </summary>
				public static readonly string Title = "Registration.PromptForActivation.Title";
			}
		}
		/// <summary>
		/// Keys for the report-error window.
		/// </summary>
		public class ReportError
		{
			/// <summary> Resource key 'ReportError.DescriptionLabel'. </summary>
			public static readonly string DescriptionLabel = "ReportError.DescriptionLabel";
			/// <summary> Resource key 'ReportError.EmailLabel'. </summary>
			public static readonly string EmailLabel = "ReportError.EmailLabel";
			/// <summary> Resource key 'ReportError.ReportAnErrorThankYouBody'. </summary>
			public static readonly string ReportAnErrorThankYouBody = "ReportError.ReportAnErrorThankYouBody";
			/// <summary> Resource key 'ReportError.ReportErrorTitle'. </summary>
			public static readonly string ReportErrorTitle = "ReportError.ReportErrorTitle";
			/// <summary> Resource key 'ReportError.ReportSysErrors'. </summary>
			public static readonly string ReportSysErrors = "ReportError.ReportSysErrors";
			/// <summary> Resource key 'ReportError.ReportNoSysErrors'. </summary>
			public static readonly string ReportNoSysErrors = "ReportError.ReportNoSysErrors";
			/// <summary> Resource key 'ReportError.Title'. </summary>
			public static readonly string Title = "ReportError.Title";
			/// <summary> Resource key 'ReportError.ViewSupportInfo'. </summary>
			public static readonly string ViewSupportInfo = "ReportError.ViewSupportInfo";
			/// <summary> Resource key 'ReportError.WindowTitle'. </summary>
			public static readonly string WindowTitle = "ReportError.WindowTitle";
		}
		/// <summary>
		/// Keys for ribbon captions. All fields are static readonly rather than const, so they
		/// cannot be used as attribute arguments or as switch case labels.
		/// </summary>
		public class Ribbon
		{
			/// <summary> Resource key 'Ribbon.About'. </summary>
			public static readonly string About = "Ribbon.About";
			/// <summary> Resource key 'Ribbon.Advanced'. </summary>
			public static readonly string Advanced = "Ribbon.Advanced";
			/// <summary> Resource key 'Ribbon.AmpSecureMessagingCaption'. </summary>
			public static readonly string AmpSecureMessagingCaption = "Ribbon.AmpSecureMessagingCaption";
			/// <summary> Resource key 'Ribbon.AttachDocumentsForApproval'. </summary>
			public static readonly string AttachDocumentsForApproval = "Ribbon.AttachDocumentsForApproval";
			/// <summary> Resource key 'Ribbon.AttachSecureFiles'. </summary>
			public static readonly string AttachSecureFiles = "Ribbon.AttachSecureFiles";
			/// <summary> Resource key 'Ribbon.AttachFolder'. </summary>
			public static readonly string AttachFolder = "Ribbon.AttachFolder";
			/// <summary> Resource key 'Ribbon.ChatAndEmailSupportCaption'. </summary>
			public static readonly string ChatAndEmailSupportCaption = "Ribbon.ChatAndEmailSupportCaption";
			/// <summary> Resource key 'Ribbon.CheckForUpdatesCaption'. </summary>
			public static readonly string CheckForUpdatesCaption = "Ribbon.CheckForUpdatesCaption";
			/// <summary> Resource key 'Ribbon.ClearAccountsAndCache'. </summary>
			public static readonly string ClearAccountsAndCache = "Ribbon.ClearAccountsAndCache";
			/// <summary> Resource key 'Ribbon.DisabledRibbonButtonBody'. </summary>
			public static readonly string DisabledRibbonButtonBody = "Ribbon.DisabledRibbonButtonBody";
			/// <summary> Resource key 'Ribbon.DisabledRibbonButtonTitle'. </summary>
			public static readonly string DisabledRibbonButtonTitle = "Ribbon.DisabledRibbonButtonTitle";
			/// <summary> Resource key 'Ribbon.Email2OptionsCaption'. </summary>
			public static readonly string Email2OptionsCaption = "Ribbon.Email2OptionsCaption";
			/// <summary> Resource key 'Ribbon.EmailAddressCaption'. </summary>
			public static readonly string EmailAddressCaption = "Ribbon.EmailAddressCaption";
			/// <summary> Resource key 'Ribbon.FollowLinkToAddOptionsCaption'. </summary>
			public static readonly string FollowLinkToAddOptionsCaption = "Ribbon.FollowLinkToAddOptionsCaption";
			/// <summary> Resource key 'Ribbon.Help'. </summary>
			public static readonly string Help = "Ribbon.Help";
			/// <summary> Resource key 'Ribbon.HelperForwardCaption'. </summary>
			public static readonly string HelperForwardCaption = "Ribbon.HelperForwardCaption";
			/// <summary> Resource key 'Ribbon.HelperReplyAllCaption'. </summary>
			public static readonly string HelperReplyAllCaption = "Ribbon.HelperReplyAllCaption";
			/// <summary> Resource key 'Ribbon.HelperReplyCaption'. </summary>
			public static readonly string HelperReplyCaption = "Ribbon.HelperReplyCaption";
			/// <summary> Resource key 'Ribbon.HelpItem3'. </summary>
			public static readonly string HelpItem3 = "Ribbon.HelpItem3";
			/// <summary> Resource key 'Ribbon.HelpItem4'. </summary>
			public static readonly string HelpItem4 = "Ribbon.HelpItem4";
			/// <summary> Resource key 'Ribbon.HelpItem5'. </summary>
			public static readonly string HelpItem5 = "Ribbon.HelpItem5";
			/// <summary> Resource key 'Ribbon.HomeCaption'. </summary>
			public static readonly string HomeCaption = "Ribbon.HomeCaption";
			/// <summary> Resource key 'Ribbon.MAPISMTPConversionCaption'. </summary>
			public static readonly string MAPISMTPConversionCaption = "Ribbon.MAPISMTPConversionCaption";
			/// <summary> Resource key 'Ribbon.MenuBar'. </summary>
			public static readonly string MenuBar = "Ribbon.MenuBar";
			/// <summary> Resource key 'Ribbon.Message'. </summary>
			public static readonly string Message = "Ribbon.Message";
			/// <summary> Resource key 'Ribbon.MultiFactorAuthentication'. </summary>
			public static readonly string MultiFactorAuthentication = "Ribbon.MultiFactorAuthentication";
			/// <summary> Resource key 'Ribbon.NewSecure'. </summary>
			public static readonly string NewSecure = "Ribbon.NewSecure";
			/// <summary> Resource key 'Ribbon.OnlineHelp'. </summary>
			public static readonly string OnlineHelp = "Ribbon.OnlineHelp";
			/// <summary> Resource key 'Ribbon.OptionsAndTools'. </summary>
			public static readonly string OptionsAndTools = "Ribbon.OptionsAndTools";
			/// <summary> Resource key 'Ribbon.Preferences'. </summary>
			public static readonly string Preferences = "Ribbon.Preferences";
			/// <summary> Resource key 'Ribbon.PrivacyPolicy'. </summary>
			public static readonly string PrivacyPolicy = "Ribbon.PrivacyPolicy";
			/// <summary> Resource key 'Ribbon.ProcessPendingQueuedActions'. </summary>
			public static readonly string ProcessPendingQueuedActions = "Ribbon.ProcessPendingQueuedActions";
			/// <summary> Resource key 'Ribbon.ReportAnError'. </summary>
			public static readonly string ReportAnError = "Ribbon.ReportAnError";
			/// <summary> Resource key 'Ribbon.SendDocumentsForApproval'. </summary>
			public static readonly string SendDocumentsForApproval = "Ribbon.SendDocumentsForApproval";
			/// <summary> Resource key 'Ribbon.ShareSecureFiles'. </summary>
			public static readonly string ShareSecureFiles = "Ribbon.ShareSecureFiles";
			/// <summary> Resource key 'Ribbon.ShareFolder'. </summary>
			public static readonly string ShareFolder = "Ribbon.ShareFolder";
			/// <summary> Resource key 'Ribbon.Standard'. </summary>
			public static readonly string Standard = "Ribbon.Standard";
			/// <summary> Resource key 'Ribbon.Tests'. </summary>
			public static readonly string Tests = "Ribbon.Tests";
			/// <summary> Resource key 'Ribbon.WhatsNew'. </summary>
			public static readonly string WhatsNew = "Ribbon.WhatsNew";
			/// <summary>
			/// Keys under "Ribbon.Accounts.".
			/// </summary>
			public class Accounts
			{
				/// <summary> Resource key 'Ribbon.Accounts.EmailMessagePrivacy'. </summary>
				public static readonly string EmailMessagePrivacy = "Ribbon.Accounts.EmailMessagePrivacy";
				/// <summary> Resource key 'Ribbon.Accounts.SecureFileSharing'. </summary>
				public static readonly string SecureFileSharing = "Ribbon.Accounts.SecureFileSharing";
				/// <summary> Resource key 'Ribbon.Accounts.SecureLargeFile'. </summary>
				public static readonly string SecureLargeFile = "Ribbon.Accounts.SecureLargeFile";
			}
			/// <summary>
			/// Keys under "Ribbon.ExplorerTab.".
			/// </summary>
			public class ExplorerTab
			{
				/// <summary> Resource key 'Ribbon.ExplorerTab.EmailMessagePrivacy'. </summary>
				public static readonly string EmailMessagePrivacy = "Ribbon.ExplorerTab.EmailMessagePrivacy";
				/// <summary> Resource key 'Ribbon.ExplorerTab.NoDefaultPortal'. </summary>
				public static readonly string NoDefaultPortal = "Ribbon.ExplorerTab.NoDefaultPortal";
				/// <summary> Resource key 'Ribbon.ExplorerTab.SecureFileSharing'. </summary>
				public static readonly string SecureFileSharing = "Ribbon.ExplorerTab.SecureFileSharing";
				/// <summary> Resource key 'Ribbon.ExplorerTab.SecureLargeFile'. </summary>
				public static readonly string SecureLargeFile = "Ribbon.ExplorerTab.SecureLargeFile";
			}
			/// <summary>
			/// Keys under "Ribbon.SecureWebmail.".
			/// </summary>
			public class SecureWebmail
			{
				/// <summary> Resource key 'Ribbon.SecureWebmail.EmailMessagePrivacy'. </summary>
				public static readonly string EmailMessagePrivacy = "Ribbon.SecureWebmail.EmailMessagePrivacy";
				/// <summary> Resource key 'Ribbon.SecureWebmail.SecureFileSharing'. </summary>
				public static readonly string SecureFileSharing = "Ribbon.SecureWebmail.SecureFileSharing";
				/// <summary> Resource key 'Ribbon.SecureWebmail.SecureLargeFile'. </summary>
				public static readonly string SecureLargeFile = "Ribbon.SecureWebmail.SecureLargeFile";
			}
		}
		/// <summary>
		/// Keys for sending.
		/// </summary>
		public class Sending
		{
			/// <summary> Resource key 'Sending.DefaultNotificationDialogTitle'. </summary>
			public static readonly string DefaultNotificationDialogTitle = "Sending.DefaultNotificationDialogTitle";
			/// <summary> Resource key 'Sending.PlaceholderText'. </summary>
			public static readonly string PlaceholderText = "Sending.PlaceholderText";
			/// <summary> Resource key 'Sending.PlaceholderTextDocsForApproval'. </summary>
			public static readonly string PlaceholderTextDocsForApproval = "Sending.PlaceholderTextDocsForApproval";
			/// <summary> Resource key 'Sending.PlaceholderTextFolders'. </summary>
			public static readonly string PlaceholderTextFolders = "Sending.PlaceholderTextFolders";
			/// <summary>
			/// Keys under "Sending.DefaultSecure.". This class is separate from the top-level
			/// DefaultSecure class, so the two key paths never collide.
			/// </summary>
			public class DefaultSecure
			{
				/// <summary> Resource key 'Sending.DefaultSecure.DomainRecipientKeywordsMessage'. </summary>
				public static readonly string DomainRecipientKeywordsMessage = "Sending.DefaultSecure.DomainRecipientKeywordsMessage";
				/// <summary> Resource key 'Sending.DefaultSecure.DomainRecipientKeywordsTitle'. </summary>
				public static readonly string DomainRecipientKeywordsTitle = "Sending.DefaultSecure.DomainRecipientKeywordsTitle";
			}
			/// <summary>
			/// Keys under "Sending.Errors.", separate from PelleMex.Errors.
			/// </summary>
			public class Errors
			{
				/// <summary> Resource key 'Sending.Errors.ErrorResolvingRecipientListTitle'. </summary>
				public static readonly string ErrorResolvingRecipientListTitle = "Sending.Errors.ErrorResolvingRecipientListTitle";
				/// <summary> Resource key 'Sending.Errors.UnresolvedError'. </summary>
				public static readonly string UnresolvedError = "Sending.Errors.UnresolvedError";
				/// <summary> Resource key 'Sending.Errors.UnresolvedSmtpAddressError'. </summary>
				public static readonly string UnresolvedSmtpAddressError = "Sending.Errors.UnresolvedSmtpAddressError";
				/// <summary> Resource key 'Sending.Errors.UnresolvedSmtpOneOrMoreAddressesError'. </summary>
				public static readonly string UnresolvedSmtpOneOrMoreAddressesError = "Sending.Errors.UnresolvedSmtpOneOrMoreAddressesError";
			}
			/// <summary>
			/// Keys under "Sending.InviteNewUsers.".
			/// </summary>
			public class InviteNewUsers
			{
				/// <summary> Resource key 'Sending.InviteNewUsers.And'. </summary>
				public static readonly string And = "Sending.InviteNewUsers.And";
				/// <summary> Resource key 'Sending.InviteNewUsers.Body'. </summary>
				public static readonly string Body = "Sending.InviteNewUsers.Body";
				/// <summary> Resource key 'Sending.InviteNewUsers.Title'. </summary>
				public static readonly string Title = "Sending.InviteNewUsers.Title";
			}
			/// <summary>
			/// Keys under "Sending.NoMessagesRemaining.".
			/// </summary>
			public class NoMessagesRemaining
			{
				/// <summary> Resource key 'Sending.NoMessagesRemaining.Message'. </summary>
				public static readonly string Message = "Sending.NoMessagesRemaining.Message";
				/// <summary> Resource key 'Sending.NoMessagesRemaining.Ok'. </summary>
				public static readonly string Ok = "Sending.NoMessagesRemaining.Ok";
				/// <summary> Resource key 'Sending.NoMessagesRemaining.Title'. </summary>
				public static readonly string Title = "Sending.NoMessagesRemaining.Title";
			}
			/// <summary>
			/// Keys under "Sending.OutOfInvitations.".
			/// </summary>
			public class OutOfInvitations
			{
				/// <summary> Resource key 'Sending.OutOfInvitations.InvitesRemaining'. </summary>
				public static readonly string InvitesRemaining = "Sending.OutOfInvitations.InvitesRemaining";
				/// <summary> Resource key 'Sending.OutOfInvitations.InvitesRequested'. </summary>
				public static readonly string InvitesRequested = "Sending.OutOfInvitations.InvitesRequested";
				/// <summary> Resource key 'Sending.OutOfInvitations.Message'. </summary>
				public static readonly string Message = "Sending.OutOfInvitations.Message";
				/// <summary> Resource key 'Sending.OutOfInvitations.Ok'. </summary>
				public static readonly string Ok = "Sending.OutOfInvitations.Ok";
				/// <summary> Resource key 'Sending.OutOfInvitations.Title'. </summary>
				public static readonly string Title = "Sending.OutOfInvitations.Title";
			}
			/// <summary>
			/// Keys under "Sending.ProgressMessages.". The Lowercase and Uppercase variants are
			/// separate entries.
			/// </summary>
			public class ProgressMessages
			{
				/// <summary> Resource key 'Sending.ProgressMessages.DoneText'. </summary>
				public static readonly string DoneText = "Sending.ProgressMessages.DoneText";
				/// <summary> Resource key 'Sending.ProgressMessages.EstablishingSecureConnectionMessage'. </summary>
				public static readonly string EstablishingSecureConnectionMessage = "Sending.ProgressMessages.EstablishingSecureConnectionMessage";
				/// <summary> Resource key 'Sending.ProgressMessages.FindingActivation'. </summary>
				public static readonly string FindingActivation = "Sending.ProgressMessages.FindingActivation";
				/// <summary> Resource key 'Sending.ProgressMessages.PreparingEsigDocuments'. </summary>
				public static readonly string PreparingEsigDocuments = "Sending.ProgressMessages.PreparingEsigDocuments";
				/// <summary> Resource key 'Sending.ProgressMessages.PreparingForwardedAttachmentsMessage'. </summary>
				public static readonly string PreparingForwardedAttachmentsMessage = "Sending.ProgressMessages.PreparingForwardedAttachmentsMessage";
				/// <summary> Resource key 'Sending.ProgressMessages.PreparingLocalAttachmentsMessage'. </summary>
				public static readonly string PreparingLocalAttachmentsMessage = "Sending.ProgressMessages.PreparingLocalAttachmentsMessage";
				/// <summary> Resource key 'Sending.ProgressMessages.PreparingNewAttachmentsMessage'. </summary>
				public static readonly string PreparingNewAttachmentsMessage = "Sending.ProgressMessages.PreparingNewAttachmentsMessage";
				/// <summary> Resource key 'Sending.ProgressMessages.RemovingOutlookAttachmentsMessage'. </summary>
				public static readonly string RemovingOutlookAttachmentsMessage = "Sending.ProgressMessages.RemovingOutlookAttachmentsMessage";
				/// <summary> Resource key 'Sending.ProgressMessages.SendingEsigDocuments'. </summary>
				public static readonly string SendingEsigDocuments = "Sending.ProgressMessages.SendingEsigDocuments";
				/// <summary> Resource key 'Sending.ProgressMessages.SendingChunk'. </summary>
				public static readonly string SendingChunk = "Sending.ProgressMessages.SendingChunk";
				/// <summary> Resource key 'Sending.ProgressMessages.SendingNormalAttachments'. </summary>
				public static readonly string SendingNormalAttachments = "Sending.ProgressMessages.SendingNormalAttachments";
				/// <summary> Resource key 'Sending.ProgressMessages.SendingSecureMessageLowercase'. </summary>
				public static readonly string SendingSecureMessageLowercase = "Sending.ProgressMessages.SendingSecureMessageLowercase";
				/// <summary> Resource key 'Sending.ProgressMessages.SendingSecureMessageUppercase'. </summary>
				public static readonly string SendingSecureMessageUppercase = "Sending.ProgressMessages.SendingSecureMessageUppercase";
			}
			/// <summary>
			/// Keys under "Sending.RtfAttachments.".
			/// </summary>
			public class RtfAttachments
			{
				/// <summary> Resource key 'Sending.RtfAttachments.Body'. </summary>
				public static readonly string Body = "Sending.RtfAttachments.Body";
				/// <summary> Resource key 'Sending.RtfAttachments.Title'. </summary>
				public static readonly string Title = "Sending.RtfAttachments.Title";
			}
		}
		/// <summary>
		/// Keys for message templates.
		/// </summary>
		public class Template
		{
			/// <summary> Resource key 'Template.FYEO'. </summary>
			public static readonly string FYEO = "Template.FYEO";
			/// <summary> Resource key 'Template.FYEOUnique'. </summary>
			public static readonly string FYEOUnique = "Template.FYEOUnique";
			/// <summary> Resource key 'Template.MsgRecalled'. </summary>
			public static readonly string MsgRecalled = "Template.MsgRecalled";
			/// <summary> Resource key 'Template.MsgRecalledNoReason'. </summary>
			public static readonly string MsgRecalledNoReason = "Template.MsgRecalledNoReason";
			/// <summary> Resource key 'Template.NoOutlookStore'. </summary>
			public static readonly string NoOutlookStore = "Template.NoOutlookStore";
		}
	}
}
