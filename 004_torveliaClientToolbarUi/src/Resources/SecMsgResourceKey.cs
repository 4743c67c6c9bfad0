/*
 * Defines a fixed tree of dotted string keys as nested public classes, each holding static
 * readonly string fields that each store one key. Each key spells out the path of class names
 * below SecMsgResourceKey down to the field, joined by dots, so
 * SecMsgResourceKey.Login.SUSPENDED_MODE.TITLE holds "Login.SUSPENDED_MODE.TITLE". No type here
 * has a method, constructor body or instance member, and no value is computed; callers read a
 * field and use the string it holds. Because the fields are static readonly rather than const,
 * they are read at run time and cannot appear in switch case labels or attribute arguments.
 */
namespace torvelia.Client.ToolbarUi.Resources
{
    /// <summary>
    /// The outer class name is never part of a key: the first segment is always the group class
    /// directly inside it, such as "Account" or "WhatsNew". The class is not static, so it can be
    /// instantiated, but an instance carries nothing, and keys are reached through the type name
    /// alone. Since the fields are not const, code in another assembly reads the current string at
    /// run time instead of holding a copy baked in when it was built.
    /// </summary>
    public class SecMsgResourceKey
	{
		/// <summary>
		/// Three keys of two segments each. C# rejects a member named exactly like its enclosing
		/// class and a field sharing a name with a sibling nested class, so new names in any group
		/// must avoid both.
		/// </summary>
		public class Account
		{
			/// <summary>
			/// The string is written out in full rather than built from nameof or the class path.
			/// Renaming the field or the class therefore leaves the old key text in place, and the
			/// string must be edited by hand to keep the path rule.
			/// </summary>
			public static readonly string EMAIL = "Account.EMAIL";
			public static readonly string FIRST_NAME = "Account.FIRST_NAME";
			public static readonly string LAST_NAME = "Account.LAST_NAME";
		}
		/// <summary>
		/// Attachment.DELETE and File.DELETE share a field name but hold different keys,
		/// "Attachment.DELETE" and "File.DELETE"; the leading group segment keeps them apart.
		/// </summary>
		public class Attachment
		{
			public static readonly string DELETE = "Attachment.DELETE";
			public static readonly string TITLE = "Attachment.TITLE";
		}
		/// <summary>
		/// Mixes nested classes with direct fields. The nested classes give three-segment keys such
		/// as "Audit.AUTHENTIC.BUTTON", and direct fields give two-segment keys such as
		/// "Audit.TITLE". Audit.TITLE, Audit.AUTHENTIC.TITLE and Audit.NO_RECORD.TITLE are three
		/// separate keys.
		/// </summary>
		public class Audit
		{
			/// <summary>
			/// The key copies the class name's casing as written, so it reads "Audit.AUTHENTIC..."
			/// in capitals right after the mixed-case group segment.
			/// </summary>
			public class AUTHENTIC
			{
				public static readonly string AUDIT_ANOTHER = "Audit.AUTHENTIC.AUDIT_ANOTHER";
				public static readonly string BUTTON = "Audit.AUTHENTIC.BUTTON";
				public static readonly string TITLE = "Audit.AUTHENTIC.TITLE";
			}
			/// <summary>
			/// Holds a single key; the nested class adds the NO_RECORD segment, giving
			/// "Audit.NO_RECORD.TITLE" rather than a two-segment key on Audit.
			/// </summary>
			public class NO_RECORD
			{
				public static readonly string TITLE = "Audit.NO_RECORD.TITLE";
			}
			public static readonly string ADVANCE = "Audit.ADVANCE";
			public static readonly string ASK_HASH = "Audit.ASK_HASH";
			public static readonly string COPYHASH = "Audit.COPYHASH";
			public static readonly string DRAGAND = "Audit.DRAGAND";
			public static readonly string DRAGFILE = "Audit.DRAGFILE";
			public static readonly string SUB_TITLE = "Audit.SUB_TITLE";
			public static readonly string TITLE = "Audit.TITLE";
			public static readonly string UPLOADING_TEXT = "Audit.UPLOADING_TEXT";
			public static readonly string VALIDATE_HASH = "Audit.VALIDATE_HASH";
		}
		/// <summary>
		/// GUEST_CHANGE_SUBJECT_LOCKED gives the only three-segment key here,
		/// "Compose.GUEST_CHANGE_SUBJECT_LOCKED.TITLE"; the four direct fields give two-segment
		/// keys.
		/// </summary>
		public class Compose
		{
			public class GUEST_CHANGE_SUBJECT_LOCKED
			{
				public static readonly string TITLE = "Compose.GUEST_CHANGE_SUBJECT_LOCKED.TITLE";
			}
			/// <summary>
			/// Allowed although it spells the group name, because C# compares member names with
			/// case, so COMPOSE does not clash with the enclosing Compose. The key is
			/// "Compose.COMPOSE".
			/// </summary>
			public static readonly string COMPOSE = "Compose.COMPOSE";
			public static readonly string COMPOSE_ESIGN = "Compose.COMPOSE_ESIGN";
			public static readonly string COMPOSE_ESIGNATURE_TITLE = "Compose.COMPOSE_ESIGNATURE_TITLE";
			public static readonly string RE = "Compose.RE";
		}
		/// <summary>
		/// FUTURE holds singular and plural keys for six units (day, hour, minute, month, second
		/// and year), plus WEEKS and IN. Each plural is its own entry, such as "Date.FUTURE.DAY"
		/// and "Date.FUTURE.DAYS", so choosing between them is left to the caller.
		/// </summary>
		public class Date
		{
			public class FUTURE
			{
				public static readonly string DAY = "Date.FUTURE.DAY";
				public static readonly string DAYS = "Date.FUTURE.DAYS";
				public static readonly string HOUR = "Date.FUTURE.HOUR";
				public static readonly string HOURS = "Date.FUTURE.HOURS";
				public static readonly string IN = "Date.FUTURE.IN";
				public static readonly string MINUTE = "Date.FUTURE.MINUTE";
				public static readonly string MINUTES = "Date.FUTURE.MINUTES";
				public static readonly string MONTH = "Date.FUTURE.MONTH";
				public static readonly string MONTHS = "Date.FUTURE.MONTHS";
				public static readonly string SECOND = "Date.FUTURE.SECOND";
				public static readonly string SECONDS = "Date.FUTURE.SECONDS";
				public static readonly string WEEKS = "Date.FUTURE.WEEKS";
				public static readonly string YEAR = "Date.FUTURE.YEAR";
				public static readonly string YEARS = "Date.FUTURE.YEARS";
			}
			/// <summary>
			/// Two segments, "Date.MONTH", and so a different key from "Date.FUTURE.MONTH" on the
			/// nested class.
			/// </summary>
			public static readonly string MONTH = "Date.MONTH";
		}
		/// <summary>
		/// Pellemex is by far the deepest group, with keys of up to five segments, as in
		/// "Pellemex.Tooltips.COMPOSE_OPTIONS.FYEO.ON_BODY". Every segment must match the
		/// enclosing class names in order.
		/// </summary>
		public class Pellemex
		{
			/// <summary>
			/// Four keys of the form "Pellemex.ATTACHMENT_STATUS.&lt;NAME&gt;". The next group
			/// starts with ATTACHMENTS in the plural, so its keys begin with a different second
			/// segment.
			/// </summary>
			public class ATTACHMENT_STATUS
			{
				public static readonly string COMPLETED = "Pellemex.ATTACHMENT_STATUS.COMPLETED";
				public static readonly string CREATED = "Pellemex.ATTACHMENT_STATUS.CREATED";
				public static readonly string DELETED = "Pellemex.ATTACHMENT_STATUS.DELETED";
				public static readonly string UPLOADING = "Pellemex.ATTACHMENT_STATUS.UPLOADING";
			}
			public class ATTACHMENTS_SECURE_EMAIL_DISABLE
			{
				public static readonly string MESSAGE = "Pellemex.ATTACHMENTS_SECURE_EMAIL_DISABLE.MESSAGE";
				public static readonly string TITLE = "Pellemex.ATTACHMENTS_SECURE_EMAIL_DISABLE.TITLE";
			}
			/// <summary>
			/// Sits beside the Pellemex field BASIC_EMAIL_INFO_COMPOSE. The extra _TYPE in the
			/// class name is what lets both exist on Pellemex, since a field and a nested class of
			/// the same containing class cannot share a name.
			/// </summary>
			public class BASIC_EMAIL_INFO_COMPOSE_TYPE
			{
				public static readonly string NORMAL = "Pellemex.BASIC_EMAIL_INFO_COMPOSE_TYPE.NORMAL";
			}
			public class DISABLED_FEATURE
			{
				public static readonly string BODY_NOTE = "Pellemex.DISABLED_FEATURE.BODY_NOTE";
			}
			/// <summary>
			/// This class and the four SECURE_MESSAGE_* classes below each hold the same three
			/// field names, EmailMessagePrivacy, SecureFileSharing and SecureLargeFile. Only the
			/// second segment separates them, so SECURE_MESSAGE_REPLIED.SecureLargeFile holds
			/// "Pellemex.SECURE_MESSAGE_REPLIED.SecureLargeFile".
			/// </summary>
			public class SECURE_EMAIL_SecureFileSharing
			{
				public static readonly string EmailMessagePrivacy = "Pellemex.SECURE_EMAIL_SecureFileSharing.EmailMessagePrivacy";
				/// <summary>
				/// Allowed although the class name ends in SecureFileSharing, because only an exact
				/// match with the enclosing class name is rejected.
				/// </summary>
				public static readonly string SecureFileSharing = "Pellemex.SECURE_EMAIL_SecureFileSharing.SecureFileSharing";
				public static readonly string SecureLargeFile = "Pellemex.SECURE_EMAIL_SecureFileSharing.SecureLargeFile";
			}
			public class SECURE_MESSAGE_FORWARDED
			{
				public static readonly string EmailMessagePrivacy = "Pellemex.SECURE_MESSAGE_FORWARDED.EmailMessagePrivacy";
				public static readonly string SecureFileSharing = "Pellemex.SECURE_MESSAGE_FORWARDED.SecureFileSharing";
				public static readonly string SecureLargeFile = "Pellemex.SECURE_MESSAGE_FORWARDED.SecureLargeFile";
			}
			public class SECURE_MESSAGE_REPLIED
			{
				public static readonly string EmailMessagePrivacy = "Pellemex.SECURE_MESSAGE_REPLIED.EmailMessagePrivacy";
				public static readonly string SecureFileSharing = "Pellemex.SECURE_MESSAGE_REPLIED.SecureFileSharing";
				public static readonly string SecureLargeFile = "Pellemex.SECURE_MESSAGE_REPLIED.SecureLargeFile";
			}
			public class SECURE_MESSAGE_RETRIEVED
			{
				public static readonly string EmailMessagePrivacy = "Pellemex.SECURE_MESSAGE_RETRIEVED.EmailMessagePrivacy";
				public static readonly string SecureFileSharing = "Pellemex.SECURE_MESSAGE_RETRIEVED.SecureFileSharing";
				public static readonly string SecureLargeFile = "Pellemex.SECURE_MESSAGE_RETRIEVED.SecureLargeFile";
			}
			/// <summary>
			/// The class name joins a capitalised part with a camel-case part, and the key keeps
			/// both as written, "Pellemex.SECURE_MESSAGE_SecureFileSharing.EmailMessagePrivacy".
			/// </summary>
			public class SECURE_MESSAGE_SecureFileSharing
			{
				public static readonly string EmailMessagePrivacy = "Pellemex.SECURE_MESSAGE_SecureFileSharing.EmailMessagePrivacy";
				public static readonly string SecureFileSharing = "Pellemex.SECURE_MESSAGE_SecureFileSharing.SecureFileSharing";
				public static readonly string SecureLargeFile = "Pellemex.SECURE_MESSAGE_SecureFileSharing.SecureLargeFile";
			}
			/// <summary>
			/// Tooltip keys of four or five segments. Tooltips.MESSAGE_EXPIRY.TITLE gives four,
			/// "Pellemex.Tooltips.MESSAGE_EXPIRY.TITLE", and Tooltips.ATTACHMENTS.LIMIT.CONTENT
			/// gives five. Entries come as TITLE with CONTENT, TITLE with BODY, or ON_ and OFF_
			/// variants of those, among others. The segment keeps the mixed-case name Tooltips
			/// between capitalised neighbours.
			/// </summary>
			public class Tooltips
			{
				/// <summary>
				/// Holds no fields of its own and only adds the ATTACHMENTS segment in front of
				/// LIMIT and VIEW, so LIMIT.TITLE holds
				/// "Pellemex.Tooltips.ATTACHMENTS.LIMIT.TITLE".
				/// </summary>
				public class ATTACHMENTS
				{
					public class LIMIT
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.ATTACHMENTS.LIMIT.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.ATTACHMENTS.LIMIT.TITLE";
					}
					public class VIEW
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.ATTACHMENTS.VIEW.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.ATTACHMENTS.VIEW.TITLE";
					}
				}
				/// <summary>
				/// Seven of its eight option classes hold the four keys ON_TITLE, ON_BODY,
				/// OFF_TITLE and OFF_BODY; FYEO.OFF_TITLE, for example, holds
				/// "Pellemex.Tooltips.COMPOSE_OPTIONS.FYEO.OFF_TITLE". The seven names
				/// CONFIDENTIAL, FORWARD_FREEZE, FYEO, MESSAGE_EXPIRY, REPLY_FREEZE,
				/// SHARED_TRACKING and TRACKING recur under GUEST_COMPOSE_OPTIONS and READ_OPTIONS,
				/// where they differ only in the third segment.
				/// </summary>
				public class COMPOSE_OPTIONS
				{
					public class CONFIDENTIAL
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.CONFIDENTIAL.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.CONFIDENTIAL.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.CONFIDENTIAL.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.CONFIDENTIAL.ON_TITLE";
					}
					/// <summary>
					/// Has no OFF_TITLE or OFF_BODY. Its off-state keys carry a SECURE_EMAIL_
					/// prefix instead, so code that builds OFF_ lookups for every option cannot
					/// treat this class like its neighbours.
					/// </summary>
					public class ESIGNATURE_REMINDER
					{
						public static readonly string ON_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.ESIGNATURE_REMINDER.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.ESIGNATURE_REMINDER.ON_TITLE";
						public static readonly string SECURE_EMAIL_OFF_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.ESIGNATURE_REMINDER.SECURE_EMAIL_OFF_BODY";
						public static readonly string SECURE_EMAIL_OFF_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.ESIGNATURE_REMINDER.SECURE_EMAIL_OFF_TITLE";
					}
					public class FORWARD_FREEZE
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.FORWARD_FREEZE.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.FORWARD_FREEZE.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.FORWARD_FREEZE.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.FORWARD_FREEZE.ON_TITLE";
					}
					public class FYEO
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.FYEO.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.FYEO.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.FYEO.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.FYEO.ON_TITLE";
					}
					public class MESSAGE_EXPIRY
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.MESSAGE_EXPIRY.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.MESSAGE_EXPIRY.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.MESSAGE_EXPIRY.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.MESSAGE_EXPIRY.ON_TITLE";
					}
					public class REPLY_FREEZE
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.REPLY_FREEZE.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.REPLY_FREEZE.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.REPLY_FREEZE.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.REPLY_FREEZE.ON_TITLE";
					}
					public class SHARED_TRACKING
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.SHARED_TRACKING.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.SHARED_TRACKING.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.SHARED_TRACKING.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.SHARED_TRACKING.ON_TITLE";
					}
					public class TRACKING
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.TRACKING.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.TRACKING.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.COMPOSE_OPTIONS.TRACKING.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.COMPOSE_OPTIONS.TRACKING.ON_TITLE";
					}
				}
				/// <summary>
				/// Lists TITLE before BODY. Field order has no effect on key values, since each
				/// string is written out in full.
				/// </summary>
				public class DOWNLOAD_ALL_ATTACHMENTS_OVERLIMIT
				{
					public static readonly string TITLE = "Pellemex.Tooltips.DOWNLOAD_ALL_ATTACHMENTS_OVERLIMIT.TITLE";
					public static readonly string BODY = "Pellemex.Tooltips.DOWNLOAD_ALL_ATTACHMENTS_OVERLIMIT.BODY";
				}
				/// <summary>
				/// Parallels COMPOSE_OPTIONS with the same seven shared option names, so
				/// GUEST_COMPOSE_OPTIONS.FYEO.ON_BODY and COMPOSE_OPTIONS.FYEO.ON_BODY are
				/// different keys. ESIGNATURE_DEADLINE appears only in this group and holds OFF_
				/// keys alone.
				/// </summary>
				public class GUEST_COMPOSE_OPTIONS
				{
					public class CONFIDENTIAL
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.CONFIDENTIAL.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.CONFIDENTIAL.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.CONFIDENTIAL.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.CONFIDENTIAL.ON_TITLE";
					}
					/// <summary>
					/// Two keys only, OFF_BODY and OFF_TITLE, both five segments deep, such as
					/// "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.ESIGNATURE_DEADLINE.OFF_BODY".
					/// </summary>
					public class ESIGNATURE_DEADLINE
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.ESIGNATURE_DEADLINE.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.ESIGNATURE_DEADLINE.OFF_TITLE";
					}
					public class FORWARD_FREEZE
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.FORWARD_FREEZE.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.FORWARD_FREEZE.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.FORWARD_FREEZE.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.FORWARD_FREEZE.ON_TITLE";
					}
					public class FYEO
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.FYEO.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.FYEO.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.FYEO.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.FYEO.ON_TITLE";
					}
					public class MESSAGE_EXPIRY
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.MESSAGE_EXPIRY.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.MESSAGE_EXPIRY.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.MESSAGE_EXPIRY.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.MESSAGE_EXPIRY.ON_TITLE";
					}
					public class REPLY_FREEZE
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.REPLY_FREEZE.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.REPLY_FREEZE.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.REPLY_FREEZE.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.REPLY_FREEZE.ON_TITLE";
					}
					public class SHARED_TRACKING
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.SHARED_TRACKING.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.SHARED_TRACKING.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.SHARED_TRACKING.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.SHARED_TRACKING.ON_TITLE";
					}
					public class TRACKING
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.TRACKING.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.TRACKING.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.TRACKING.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.GUEST_COMPOSE_OPTIONS.TRACKING.ON_TITLE";
					}
				}
				/// <summary>
				/// Four-segment keys. They are separate from the five-segment MESSAGE_EXPIRY option
				/// classes under COMPOSE_OPTIONS, GUEST_COMPOSE_OPTIONS and READ_OPTIONS, and from
				/// the two-segment field Pellemex.MESSAGE_EXPIRY.
				/// </summary>
				public class MESSAGE_EXPIRY
				{
					public static readonly string CONTENT = "Pellemex.Tooltips.MESSAGE_EXPIRY.CONTENT";
					public static readonly string TITLE = "Pellemex.Tooltips.MESSAGE_EXPIRY.TITLE";
				}
				/// <summary>
				/// A TITLE and CONTENT pair, four segments each, such as
				/// "Pellemex.Tooltips.MESSAGE_RETENTION.TITLE".
				/// </summary>
				public class MESSAGE_RETENTION
				{
					public static readonly string CONTENT = "Pellemex.Tooltips.MESSAGE_RETENTION.CONTENT";
					public static readonly string TITLE = "Pellemex.Tooltips.MESSAGE_RETENTION.TITLE";
				}
				/// <summary>
				/// Holds the seven option classes shared with COMPOSE_OPTIONS, without
				/// ESIGNATURE_REMINDER, each with ON_ and OFF_ TITLE and BODY keys. That gives 7 ×
				/// 4 = 28 keys of the form
				/// "Pellemex.Tooltips.READ_OPTIONS.&lt;OPTION&gt;.&lt;STATE&gt;_&lt;PART&gt;".
				/// </summary>
				public class READ_OPTIONS
				{
					public class CONFIDENTIAL
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.READ_OPTIONS.CONFIDENTIAL.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.READ_OPTIONS.CONFIDENTIAL.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.READ_OPTIONS.CONFIDENTIAL.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.READ_OPTIONS.CONFIDENTIAL.ON_TITLE";
					}
					public class FORWARD_FREEZE
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.READ_OPTIONS.FORWARD_FREEZE.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.READ_OPTIONS.FORWARD_FREEZE.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.READ_OPTIONS.FORWARD_FREEZE.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.READ_OPTIONS.FORWARD_FREEZE.ON_TITLE";
					}
					public class FYEO
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.READ_OPTIONS.FYEO.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.READ_OPTIONS.FYEO.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.READ_OPTIONS.FYEO.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.READ_OPTIONS.FYEO.ON_TITLE";
					}
					public class MESSAGE_EXPIRY
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.READ_OPTIONS.MESSAGE_EXPIRY.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.READ_OPTIONS.MESSAGE_EXPIRY.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.READ_OPTIONS.MESSAGE_EXPIRY.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.READ_OPTIONS.MESSAGE_EXPIRY.ON_TITLE";
					}
					public class REPLY_FREEZE
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.READ_OPTIONS.REPLY_FREEZE.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.READ_OPTIONS.REPLY_FREEZE.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.READ_OPTIONS.REPLY_FREEZE.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.READ_OPTIONS.REPLY_FREEZE.ON_TITLE";
					}
					public class SHARED_TRACKING
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.READ_OPTIONS.SHARED_TRACKING.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.READ_OPTIONS.SHARED_TRACKING.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.READ_OPTIONS.SHARED_TRACKING.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.READ_OPTIONS.SHARED_TRACKING.ON_TITLE";
					}
					public class TRACKING
					{
						public static readonly string OFF_BODY = "Pellemex.Tooltips.READ_OPTIONS.TRACKING.OFF_BODY";
						public static readonly string OFF_TITLE = "Pellemex.Tooltips.READ_OPTIONS.TRACKING.OFF_TITLE";
						public static readonly string ON_BODY = "Pellemex.Tooltips.READ_OPTIONS.TRACKING.ON_BODY";
						public static readonly string ON_TITLE = "Pellemex.Tooltips.READ_OPTIONS.TRACKING.ON_TITLE";
					}
				}
				/// <summary>
				/// Split by a COMPOSE segment with two keys and a READ segment with one, for
				/// example "Pellemex.Tooltips.SECURE_MESSAGE_TOGGLE.READ.SECURE". This nested
				/// COMPOSE class is unrelated to the COMPOSE field on the top-level Compose group.
				/// </summary>
				public class SECURE_MESSAGE_TOGGLE
				{
					public class COMPOSE
					{
						public static readonly string OUTLOOK_SECURE = "Pellemex.Tooltips.SECURE_MESSAGE_TOGGLE.COMPOSE.OUTLOOK_SECURE";
						public static readonly string OUTLOOK_UNSECURE = "Pellemex.Tooltips.SECURE_MESSAGE_TOGGLE.COMPOSE.OUTLOOK_UNSECURE";
					}
					public class READ
					{
						public static readonly string SECURE = "Pellemex.Tooltips.SECURE_MESSAGE_TOGGLE.READ.SECURE";
					}
				}
				/// <summary>
				/// Nine states, each a TITLE and CONTENT pair five segments deep, for example
				/// "Pellemex.Tooltips.TRACKING.PRINTED.TITLE". Adding a state means adding a class
				/// with both fields, each string spelling the full path.
				/// </summary>
				public class TRACKING
				{
					public class DELETED
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING.DELETED.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING.DELETED.TITLE";
					}
					public class DISABLEDTRACKING
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING.DISABLEDTRACKING.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING.DISABLEDTRACKING.TITLE";
					}
					public class FORWARD
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING.FORWARD.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING.FORWARD.TITLE";
					}
					public class NOSHARETRACKING
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING.NOSHARETRACKING.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING.NOSHARETRACKING.TITLE";
					}
					public class PRINTED
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING.PRINTED.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING.PRINTED.TITLE";
					}
					public class RECALLED
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING.RECALLED.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING.RECALLED.TITLE";
					}
					public class REPLIED
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING.REPLIED.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING.REPLIED.TITLE";
					}
					public class RETRIEVED
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING.RETRIEVED.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING.RETRIEVED.TITLE";
					}
					public class REVIEWED
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING.REVIEWED.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING.REVIEWED.TITLE";
					}
				}
				/// <summary>
				/// TRACKING_ARCHIVE, TRACKING_METHOD and TRACKING_SENT are siblings of the TRACKING
				/// class, not members of it, so their keys have four segments, such as
				/// "Pellemex.Tooltips.TRACKING_SENT.CONTENT".
				/// </summary>
				public class TRACKING_ARCHIVE
				{
					public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING_ARCHIVE.CONTENT";
					public static readonly string TITLE = "Pellemex.Tooltips.TRACKING_ARCHIVE.TITLE";
				}
				public class TRACKING_METHOD
				{
					public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING_METHOD.CONTENT";
					public static readonly string TITLE = "Pellemex.Tooltips.TRACKING_METHOD.TITLE";
				}
				public class TRACKING_SENT
				{
					public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING_SENT.CONTENT";
					public static readonly string TITLE = "Pellemex.Tooltips.TRACKING_SENT.TITLE";
				}
				/// <summary>
				/// Each status has its own TITLE and CONTENT pair. The set matches
				/// Pellemex.ACTIVE, DRAFT, EXPIRED and RECALLED, which are separate short
				/// labels with their own entries.
				/// </summary>
				public class TRACKING_STATUS
				{
					/// <summary>
					/// The class names repeat the STATUS_ prefix under TRACKING_STATUS, so keys
					/// read "Pellemex.Tooltips.TRACKING_STATUS.STATUS_ACTIVE.TITLE"; dropping the
					/// prefix from a class name would not change the key unless the string were
					/// edited too.
					/// </summary>
					public class STATUS_ACTIVE
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING_STATUS.STATUS_ACTIVE.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING_STATUS.STATUS_ACTIVE.TITLE";
					}
					public class STATUS_DRAFT
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING_STATUS.STATUS_DRAFT.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING_STATUS.STATUS_DRAFT.TITLE";
					}
					public class STATUS_EXPIRED
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING_STATUS.STATUS_EXPIRED.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING_STATUS.STATUS_EXPIRED.TITLE";
					}
					public class STATUS_RECALLED
					{
						public static readonly string CONTENT = "Pellemex.Tooltips.TRACKING_STATUS.STATUS_RECALLED.CONTENT";
						public static readonly string TITLE = "Pellemex.Tooltips.TRACKING_STATUS.STATUS_RECALLED.TITLE";
					}
				}
			}
			/// <summary>
			/// Four unit keys. kB keeps its lower-case k in both the field name and the key
			/// "Pellemex.Units.kB", while BYTES, GB and MB are all capitals.
			/// </summary>
			public class Units
			{
				public static readonly string BYTES = "Pellemex.Units.BYTES";
				public static readonly string GB = "Pellemex.Units.GB";
				public static readonly string kB = "Pellemex.Units.kB";
				public static readonly string MB = "Pellemex.Units.MB";
			}
			/// <summary>
			/// Direct Pellemex fields give two-segment keys such as "Pellemex.ACTIVE". They follow
			/// the nested classes in the source, and that order does not affect any value.
			/// </summary>
			public static readonly string ACTIVE = "Pellemex.ACTIVE";
			public static readonly string ADD_ANOTHER_ESIGNATURE = "Pellemex.ADD_ANOTHER_ESIGNATURE";
			public static readonly string ADD_ANOTHER_FOLDER = "Pellemex.ADD_ANOTHER_FOLDER";
			public static readonly string ARCHIVED = "Pellemex.ARCHIVED";
			public static readonly string ATTACHMENT_NO_ACCESS = "Pellemex.ATTACHMENT_NO_ACCESS";
			public static readonly string ATTACHMENT_NO_ACCESS_TITLE = "Pellemex.ATTACHMENT_NO_ACCESS_TITLE";
			public static readonly string BASIC_EMAIL = "Pellemex.BASIC_EMAIL";
			public static readonly string BASIC_EMAIL_INFO_COMPOSE = "Pellemex.BASIC_EMAIL_INFO_COMPOSE";
			/// <summary>
			/// A two-segment key on Pellemex. The CONFIDENTIAL classes under the Tooltips option
			/// groups are different types with five-segment keys, so the names do not clash.
			/// </summary>
			public static readonly string CONFIDENTIAL = "Pellemex.CONFIDENTIAL";
			public static readonly string COPY_TO_CLIPBOARD = "Pellemex.COPY_TO_CLIPBOARD";
			public static readonly string CREATION_DATE = "Pellemex.CREATION_DATE";
			public static readonly string DEADLINE = "Pellemex.DEADLINE";
			public static readonly string DEADLINE_LABEL = "Pellemex.DEADLINE_LABEL";
			public static readonly string DELIVERY_INFORMATION = "Pellemex.DELIVERY_INFORMATION";
			public static readonly string DETAIL = "Pellemex.DETAIL";
			public static readonly string DOWNLOAD = "Pellemex.DOWNLOAD";
			public static readonly string DOWNLOAD_ORIGINAL = "Pellemex.DOWNLOAD_ORIGINAL";
			public static readonly string DRAFT = "Pellemex.DRAFT";
			public static readonly string ENABLE_TRACKING = "Pellemex.ENABLE_TRACKING";
			public static readonly string ESIGN = "Pellemex.ESIGN";
			public static readonly string ESIGN_NO_ACCESS = "Pellemex.ESIGN_NO_ACCESS";
			public static readonly string ESIGN_NO_ACCESS_TITLE = "Pellemex.ESIGN_NO_ACCESS_TITLE";
			public static readonly string EXPIRED = "Pellemex.EXPIRED";
			public static readonly string EXPIRY = "Pellemex.EXPIRY";
			public static readonly string FORWARD_FREEZE = "Pellemex.FORWARD_FREEZE";
			/// <summary>
			/// FYEO, FYEO_LONG, FYEO_SHORT and FYEO_WARNING are four separate keys sharing a
			/// prefix. None is derived from another, so a caller picks the one it needs by field.
			/// </summary>
			public static readonly string FYEO = "Pellemex.FYEO";
			public static readonly string FYEO_LONG = "Pellemex.FYEO_LONG";
			public static readonly string FYEO_SHORT = "Pellemex.FYEO_SHORT";
			public static readonly string FYEO_WARNING = "Pellemex.FYEO_WARNING";
			public static readonly string LOADING_MESSAGE = "Pellemex.LOADING_MESSAGE";
			public static readonly string MESSAGE_ATTACHMENTS_NOTE_DD = "Pellemex.MESSAGE_ATTACHMENTS_NOTE_DD";
			/// <summary>
			/// An independent key whose _1 suffix is part of the key text,
			/// "Pellemex.MESSAGE_ATTACHMENTS_NOTE_DD_1", and distinct from the entry above it.
			/// </summary>
			public static readonly string MESSAGE_ATTACHMENTS_NOTE_DD_1 = "Pellemex.MESSAGE_ATTACHMENTS_NOTE_DD_1";
			public static readonly string MESSAGE_ATTACHMENTS_NOTE_LIMIT_TITLE = "Pellemex.MESSAGE_ATTACHMENTS_NOTE_LIMIT_TITLE";
			public static readonly string MESSAGE_ATTACHMENTS_NOTE_TITLE = "Pellemex.MESSAGE_ATTACHMENTS_NOTE_TITLE";
			public static readonly string MESSAGE_ATTACHMENTS_TITLE = "Pellemex.MESSAGE_ATTACHMENTS_TITLE";
			public static readonly string MESSAGE_FOLDERS_TITLE = "Pellemex.MESSAGE_FOLDERS_TITLE";
			public static readonly string MESSAGE_DETAILS_HEADER = "Pellemex.MESSAGE_DETAILS_HEADER";
			public static readonly string MESSAGE_ESIGNATURE_TITLE = "Pellemex.MESSAGE_ESIGNATURE_TITLE";
			public static readonly string MESSAGE_EXPIRY = "Pellemex.MESSAGE_EXPIRY";
			public static readonly string MESSAGE_ID = "Pellemex.MESSAGE_ID";
			public static readonly string MESSAGE_POLICY_TITLE = "Pellemex.MESSAGE_POLICY_TITLE";
			public static readonly string MESSAGE_SUPPORT_QRCODE_NOTE = "Pellemex.MESSAGE_SUPPORT_QRCODE_NOTE";
			public static readonly string MESSAGE_TRACKING_TITLE = "Pellemex.MESSAGE_TRACKING_TITLE";
			public static readonly string METHOD = "Pellemex.METHOD";
			public static readonly string NO_FILE_ATTACHMENT = "Pellemex.NO_FILE_ATTACHMENT";
			public static readonly string NO_FILE_ESIGNATURE = "Pellemex.NO_FILE_ESIGNATURE";
			public static readonly string NO_FOLDER_ATTACHMENT = "Pellemex.NO_FOLDER_ATTACHMENT";
			/// <summary>
			/// A mixed-case field among capitalised neighbours; its key keeps that casing,
			/// "Pellemex.NotAvailable".
			/// </summary>
			public static readonly string NotAvailable = "Pellemex.NotAvailable";
			public static readonly string PARTICIPANT = "Pellemex.PARTICIPANT";
			public static readonly string PARTICIPANTS = "Pellemex.PARTICIPANTS";
			public static readonly string PORTAL_NAME = "Pellemex.PORTAL_NAME";
			/// <summary>
			/// Login.POWERED_BY has the same field name but a different key, since its group
			/// segment is "Login".
			/// </summary>
			public static readonly string POWERED_BY = "Pellemex.POWERED_BY";
			public static readonly string PREVIEW = "Pellemex.PREVIEW";
			public static readonly string RECALLED = "Pellemex.RECALLED";
			public static readonly string REMINDERS = "Pellemex.REMINDERS";
			public static readonly string REMOVE_DEADLINE = "Pellemex.REMOVE_DEADLINE";
			public static readonly string REMOVE_EXPIRY = "Pellemex.REMOVE_EXPIRY";
			public static readonly string REPLY_FREEZE = "Pellemex.REPLY_FREEZE";
			/// <summary>
			/// The PREFIX and SUFFIX entries are two keys; nothing defined here holds or joins any
			/// text between them.
			/// </summary>
			public static readonly string RESTRICTED_FILE_CONTENT_PREFIX = "Pellemex.RESTRICTED_FILE_CONTENT_PREFIX";
			public static readonly string RESTRICTED_FILE_CONTENT_SUFFIX = "Pellemex.RESTRICTED_FILE_CONTENT_SUFFIX";
			public static readonly string RESTRICTED_FILE_TITLE = "Pellemex.RESTRICTED_FILE_TITLE";
			public static readonly string RETENTION = "Pellemex.RETENTION";
			public static readonly string SECURE_EMAIL = "Pellemex.SECURE_EMAIL";
			public static readonly string SECURE_PASSWORD_REQUIRED = "Pellemex.SECURE_PASSWORD_REQUIRED";
			public static readonly string SENT = "Pellemex.SENT";
			public static readonly string SET_DEADLINE = "Pellemex.SET_DEADLINE";
			public static readonly string SET_EXPIRY = "Pellemex.SET_EXPIRY";
			public static readonly string SHARE_TRACKING = "Pellemex.SHARE_TRACKING";
			public static readonly string STATUS = "Pellemex.STATUS";
			/// <summary>
			/// A separate key from STATUS above; nothing here derives one string from the other.
			/// </summary>
			public static readonly string STATUS_WITH_COLON = "Pellemex.STATUS_WITH_COLON";
			public static readonly string SUPPORT_INFO = "Pellemex.SUPPORT_INFO";
			public static readonly string TO = "Pellemex.TO";
			public static readonly string TRACKING_ENABLED = "Pellemex.TRACKING_ENABLED";
			public static readonly string TRACKING_OPTIONS = "Pellemex.TRACKING_OPTIONS";
			public static readonly string TRACKING_SHARED = "Pellemex.TRACKING_SHARED";
			/// <summary>
			/// View.UNIQUE_PASSWORD is another key with this field name under a different group, so
			/// the two can hold different entries.
			/// </summary>
			public static readonly string UNIQUE_PASSWORD = "Pellemex.UNIQUE_PASSWORD";
			public static readonly string UNIQUE_PASSWORD_REQUIRED = "Pellemex.UNIQUE_PASSWORD_REQUIRED";
		}
		/// <summary>
		/// The group name is in capitals, so keys start with "ESIGNATURE.". It is separate from
		/// Compose.COMPOSE_ESIGNATURE_TITLE and Pellemex.MESSAGE_ESIGNATURE_TITLE, which belong to
		/// other groups.
		/// </summary>
		public class ESIGNATURE
		{
			/// <summary>
			/// COMPOSE_PELLEMEX, COMPOSE_PELLEMEX_GUEST and VIEW_PELLEMEX share the
			/// same two field names. Only the second key segment tells them apart.
			/// </summary>
			public class COMPOSE_PELLEMEX
			{
				public static readonly string ESIGN_TOOLTIP_MESSAGE = "ESIGNATURE.COMPOSE_PELLEMEX.ESIGN_TOOLTIP_MESSAGE";
				public static readonly string ESIGN_TOOLTIP_TITLE = "ESIGNATURE.COMPOSE_PELLEMEX.ESIGN_TOOLTIP_TITLE";
			}
			public class COMPOSE_PELLEMEX_GUEST
			{
				public static readonly string ESIGN_TOOLTIP_MESSAGE = "ESIGNATURE.COMPOSE_PELLEMEX_GUEST.ESIGN_TOOLTIP_MESSAGE";
				public static readonly string ESIGN_TOOLTIP_TITLE = "ESIGNATURE.COMPOSE_PELLEMEX_GUEST.ESIGN_TOOLTIP_TITLE";
			}
			/// <summary>
			/// A field named DEADLINE inside this class would not compile, because it would match
			/// the enclosing class name. The DEADLINE field sits on ESIGN_CONFIRM_SEND instead,
			/// giving "ESIGNATURE.ESIGN_CONFIRM_SEND.DEADLINE" next to
			/// "ESIGNATURE.DEADLINE.DEADLINE_SET".
			/// </summary>
			public class DEADLINE
			{
				public static readonly string DEADLINE_SET = "ESIGNATURE.DEADLINE.DEADLINE_SET";
			}
			public class DEADLINE_SEND_PASS
			{
				public static readonly string TITLE = "ESIGNATURE.DEADLINE_SEND_PASS.TITLE";
			}
			/// <summary>
			/// Holds two error groups, each four segments deep, such as
			/// "ESIGNATURE.DESIGN.NO_RECIPIENTS_ERROR.TITLE", which ties with WhatsNew for the
			/// deepest keys outside Pellemex.
			/// </summary>
			public class DESIGN
			{
				public class NO_RECIPIENTS_ERROR
				{
					public static readonly string MESSAGE = "ESIGNATURE.DESIGN.NO_RECIPIENTS_ERROR.MESSAGE";
					public static readonly string TITLE = "ESIGNATURE.DESIGN.NO_RECIPIENTS_ERROR.TITLE";
				}
				public class UNSUPPORTED_FILE_ERROR
				{
					/// <summary>
					/// POSTFIX_CONTENT and PREFIX_CONTENT are two entries, like the PREFIX and
					/// SUFFIX pair in Pellemex. Note that this group spells the second one
					/// POSTFIX.
					/// </summary>
					public static readonly string POSTFIX_CONTENT = "ESIGNATURE.DESIGN.UNSUPPORTED_FILE_ERROR.POSTFIX_CONTENT";
					public static readonly string PREFIX_CONTENT = "ESIGNATURE.DESIGN.UNSUPPORTED_FILE_ERROR.PREFIX_CONTENT";
					public static readonly string TITLE = "ESIGNATURE.DESIGN.UNSUPPORTED_FILE_ERROR.TITLE";
				}
			}
			/// <summary>
			/// Sits beside the ESIGNATURE fields ESIGN_CONFIRM_SEND_TITLE and
			/// ESIGN_CONFIRM_SEND_YES. "ESIGNATURE.ESIGN_CONFIRM_SEND.EDIT" has three segments
			/// while "ESIGNATURE.ESIGN_CONFIRM_SEND_YES" has two, though the texts start alike.
			/// </summary>
			public class ESIGN_CONFIRM_SEND
			{
				public static readonly string DEADLINE = "ESIGNATURE.ESIGN_CONFIRM_SEND.DEADLINE";
				public static readonly string EDIT = "ESIGNATURE.ESIGN_CONFIRM_SEND.EDIT";
			}
			/// <summary>
			/// Five keys, three segments each; SIGNED_AT and SIGNED_ON are separate entries with no
			/// shared text.
			/// </summary>
			public class ESIGN_TILE
			{
				public static readonly string PLEASE_SIGN_BY = "ESIGNATURE.ESIGN_TILE.PLEASE_SIGN_BY";
				public static readonly string SIGN = "ESIGNATURE.ESIGN_TILE.SIGN";
				public static readonly string SIGN_DECLINE = "ESIGNATURE.ESIGN_TILE.SIGN_DECLINE";
				public static readonly string SIGNED_AT = "ESIGNATURE.ESIGN_TILE.SIGNED_AT";
				public static readonly string SIGNED_ON = "ESIGNATURE.ESIGN_TILE.SIGNED_ON";
			}
			public class VIEW_PELLEMEX
			{
				public static readonly string ESIGN_TOOLTIP_MESSAGE = "ESIGNATURE.VIEW_PELLEMEX.ESIGN_TOOLTIP_MESSAGE";
				public static readonly string ESIGN_TOOLTIP_TITLE = "ESIGNATURE.VIEW_PELLEMEX.ESIGN_TOOLTIP_TITLE";
			}
			/// <summary>
			/// Direct ESIGNATURE fields with two segments each. ESIGN_CONFIRM_1 and ESIGN_CONFIRM_2
			/// are independent keys whose numbers are part of the key text.
			/// </summary>
			public static readonly string CANCEL_BUTTON = "ESIGNATURE.CANCEL_BUTTON";
			public static readonly string DESIGN_BUTTON = "ESIGNATURE.DESIGN_BUTTON";
			public static readonly string ESIGN_CONFIRM_1 = "ESIGNATURE.ESIGN_CONFIRM_1";
			public static readonly string ESIGN_CONFIRM_2 = "ESIGNATURE.ESIGN_CONFIRM_2";
			public static readonly string ESIGN_CONFIRM_SEND_TITLE = "ESIGNATURE.ESIGN_CONFIRM_SEND_TITLE";
			public static readonly string ESIGN_CONFIRM_SEND_YES = "ESIGNATURE.ESIGN_CONFIRM_SEND_YES";
			public static readonly string ESIGN_EMPTY_TO_FIELD_MESSAGE = "ESIGNATURE.ESIGN_EMPTY_TO_FIELD_MESSAGE";
			public static readonly string ESIGNATURE_ERROR_TITLE = "ESIGNATURE.ESIGNATURE_ERROR_TITLE";
			public static readonly string REVIEW_SIGN = "ESIGNATURE.REVIEW_SIGN";
		}
		/// <summary>
		/// A capitalised group like ESIGNATURE. Its COMPOSE_PELLEMEX class has the same name as
		/// ESIGNATURE.COMPOSE_PELLEMEX but holds FOLDER_ fields, so
		/// "FOLDER.COMPOSE_PELLEMEX.FOLDER_TOOLTIP_TITLE" cannot collide with the ESIGN_ keys.
		/// </summary>
		public class FOLDER
		{
			public class COMPOSE_PELLEMEX
			{
				public static readonly string FOLDER_TOOLTIP_TITLE = "FOLDER.COMPOSE_PELLEMEX.FOLDER_TOOLTIP_TITLE";
				public static readonly string FOLDER_TOOLTIP_MESSAGE = "FOLDER.COMPOSE_PELLEMEX.FOLDER_TOOLTIP_MESSAGE";
			}
			/// <summary>
			/// Lists TITLE before MESSAGE; the order has no effect on the two keys.
			/// </summary>
			public class NO_FOLDER_SELECTED_ERROR
			{
				public static readonly string TITLE = "FOLDER.NO_FOLDER_SELECTED_ERROR.TITLE";
				public static readonly string MESSAGE = "FOLDER.NO_FOLDER_SELECTED_ERROR.MESSAGE";
			}
		}
		/// <summary>
		/// Named like System.IO.File. Inside SecMsgResourceKey, an unqualified File resolves to
		/// this nested group before any using directive is considered, so code placed there that
		/// needs the System.IO type must qualify it.
		/// </summary>
		public class File
		{
			public static readonly string DELETE = "File.DELETE";
			public static readonly string FAIL_UPLOAD = "File.FAIL_UPLOAD";
			public static readonly string FINISH_UPLOAD = "File.FINISH_UPLOAD";
			public static readonly string FORMAT = "File.FORMAT";
			public static readonly string SIZE = "File.SIZE";
			public static readonly string START_UPLOAD = "File.START_UPLOAD";
			public static readonly string STATUS = "File.STATUS";
			public static readonly string UPLOAD_IN_PROGRESS = "File.UPLOAD_IN_PROGRESS";
			public static readonly string UPLOADED_BY = "File.UPLOADED_BY";
			public static readonly string UPLOADED_ON = "File.UPLOADED_ON";
		}
		/// <summary>
		/// Field names are lower case, and the keys keep them so, as in
		/// "InternetConnectionCheck.title".
		/// </summary>
		public class InternetConnectionCheck
		{
			public static readonly string discovery = "InternetConnectionCheck.discovery";
			public static readonly string message = "InternetConnectionCheck.message";
			public static readonly string title = "InternetConnectionCheck.title";
		}
		/// <summary>
		/// A group holding one key, "Lists.SERVER_ERROR".
		/// </summary>
		public class Lists
		{
			public static readonly string SERVER_ERROR = "Lists.SERVER_ERROR";
		}
		/// <summary>
		/// Nested classes give three-segment keys such as "Login.SUSPENDED_MODE.MESSAGE".
		/// Login.CANCEL, View.CANCEL and the CANCEL fields in nested groups elsewhere are each
		/// separate keys.
		/// </summary>
		public class Login
		{
			public class PORTAL_SETTINGS_ERROR
			{
				public static readonly string MESSAGE = "Login.PORTAL_SETTINGS_ERROR.MESSAGE";
				public static readonly string TITLE = "Login.PORTAL_SETTINGS_ERROR.TITLE";
			}
			public class SUSPENDED_MODE
			{
				public static readonly string MESSAGE = "Login.SUSPENDED_MODE.MESSAGE";
				public static readonly string TITLE = "Login.SUSPENDED_MODE.TITLE";
			}
			public static readonly string CANCEL = "Login.CANCEL";
			public static readonly string CONFIRM_PASSWORD = "Login.CONFIRM_PASSWORD";
			public static readonly string LOGOUT = "Login.LOGOUT";
			public static readonly string PASSWORD = "Login.PASSWORD";
			public static readonly string POWERED_BY = "Login.POWERED_BY";
		}
		/// <summary>
		/// Message.TO and Pellemex.TO, and Message.SECURE_EMAIL and Pellemex.SECURE_EMAIL, are
		/// pairs of separate keys with the same field name in different groups.
		/// </summary>
		public class Message
		{
			/// <summary>
			/// The class DOWNLOAD_ALL and the field DOWNLOAD_ALL_ATTACHMENTS both sit on Message
			/// under distinct names. The class gives three-segment keys such as
			/// "Message.DOWNLOAD_ALL.DOWNLOAD_COMPLETE".
			/// </summary>
			public class DOWNLOAD_ALL
			{
				public static readonly string INFO = "Message.DOWNLOAD_ALL.INFO";
				public static readonly string COMBINE_FILES_BUTTON = "Message.DOWNLOAD_ALL.COMBINE_FILES_BUTTON";
				public static readonly string PREPARING_ATTACHMENTS = "Message.DOWNLOAD_ALL.PREPARING_ATTACHMENTS";
				public static readonly string DOWNLOAD = "Message.DOWNLOAD_ALL.DOWNLOAD";
				public static readonly string DOWNLOADING = "Message.DOWNLOAD_ALL.DOWNLOADING";
				public static readonly string DOWNLOAD_COMPLETE = "Message.DOWNLOAD_ALL.DOWNLOAD_COMPLETE";
			}
			/// <summary>
			/// Two keys, "Message.READING_MESSAGE_TRACKING.DATE" and
			/// "Message.READING_MESSAGE_TRACKING.PARTICIPANT", separate from Pellemex.PARTICIPANT.
			/// </summary>
			public class READING_MESSAGE_TRACKING
			{
				public static readonly string DATE = "Message.READING_MESSAGE_TRACKING.DATE";
				public static readonly string PARTICIPANT = "Message.READING_MESSAGE_TRACKING.PARTICIPANT";
			}
			public static readonly string AUDIT_DOCUMENT = "Message.AUDIT_DOCUMENT";
			public static readonly string BCC = "Message.BCC";
			public static readonly string BULK_CAMPAIGN = "Message.BULK_CAMPAIGN";
			public static readonly string CC = "Message.CC";
			public static readonly string DOCUMENT_FOR_APPROVAL = "Message.DOCUMENT_FOR_APPROVAL";
			public static readonly string DOWNLOAD_ALL_ATTACHMENTS = "Message.DOWNLOAD_ALL_ATTACHMENTS";
			public static readonly string FROM = "Message.FROM";
			/// <summary>
			/// MESSAGE_CONFIDENTIAL, MESSAGE_EXPIRED, MESSAGE_FYEO and MESSAGE_RECALLED each have a
			/// companion key ending in _CONTENT or _TOOLBAR_CONTENT. Each companion is a full key
			/// of its own, not a suffix added at run time.
			/// </summary>
			public static readonly string MESSAGE_CONFIDENTIAL = "Message.MESSAGE_CONFIDENTIAL";
			public static readonly string MESSAGE_CONFIDENTIAL_TOOLBAR_CONTENT = "Message.MESSAGE_CONFIDENTIAL_TOOLBAR_CONTENT";
			public static readonly string MESSAGE_EXPIRED = "Message.MESSAGE_EXPIRED";
			public static readonly string MESSAGE_EXPIRED_CONTENT = "Message.MESSAGE_EXPIRED_CONTENT";
			public static readonly string MESSAGE_FYEO = "Message.MESSAGE_FYEO";
			public static readonly string MESSAGE_FYEO_TOOLBAR_CONTENT = "Message.MESSAGE_FYEO_TOOLBAR_CONTENT";
			public static readonly string MESSAGE_RECALLED = "Message.MESSAGE_RECALLED";
			public static readonly string MESSAGE_RECALLED_CONTENT = "Message.MESSAGE_RECALLED_CONTENT";
			public static readonly string MESSAGE_SHREDDED = "Message.MESSAGE_SHREDDED";
			public static readonly string PASSWORD_INCORRECT = "Message.PASSWORD_INCORRECT";
			public static readonly string RECALL = "Message.RECALL";
			public static readonly string SECURE_EMAIL = "Message.SECURE_EMAIL";
			public static readonly string SHARE_SECURE_FILE = "Message.SHARE_SECURE_FILE";
			public static readonly string SHARE_FOLDER = "Message.SHARE_FOLDER";
			public static readonly string SUBJECT = "Message.SUBJECT";
			public static readonly string TO = "Message.TO";
			public static readonly string TRACKING = "Message.TRACKING";
			public static readonly string UNLOCK = "Message.UNLOCK";
			public static readonly string UNLOCK_INCORRECT_TITLE = "Message.UNLOCK_INCORRECT_TITLE";
		}
		/// <summary>
		/// MessageList.DELETE_FOREVER is a field, while ViewMessageList.DELETE_FOREVER is a class
		/// holding CANCEL and CONFIRM; the group segment keeps "MessageList.DELETE_FOREVER" apart
		/// from "ViewMessageList.DELETE_FOREVER.CONFIRM".
		/// </summary>
		public class MessageList
		{
			public static readonly string DELETE_FOREVER = "MessageList.DELETE_FOREVER";
			public static readonly string REFRESH = "MessageList.REFRESH";
		}
		public class Notification
		{
			public static readonly string ARE_YOU_SURE = "Notification.ARE_YOU_SURE";
		}
		/// <summary>
		/// A group whose only member is a nested class of four keys, three segments each, such as
		/// "Outlook.DISCARD_SECURE_MESSAGE.OK".
		/// </summary>
		public class Outlook
		{
			public class DISCARD_SECURE_MESSAGE
			{
				public static readonly string CANCEL = "Outlook.DISCARD_SECURE_MESSAGE.CANCEL";
				public static readonly string OK = "Outlook.DISCARD_SECURE_MESSAGE.OK";
				public static readonly string TEXT = "Outlook.DISCARD_SECURE_MESSAGE.TEXT";
				public static readonly string TITLE = "Outlook.DISCARD_SECURE_MESSAGE.TITLE";
			}
		}
		/// <summary>
		/// A group holding one key, "Primetime.GREETING".
		/// </summary>
		public class Primetime
		{
			public static readonly string GREETING = "Primetime.GREETING";
		}
		/// <summary>
		/// The four field names here match the fields of the Pellemex SECURE_* classes. Keep
		/// the sets aligned when adding a product.
		/// </summary>
		public class ProductName
		{
			/// <summary>
			/// Mixed-case field names whose keys keep that casing, such as
			/// "ProductName.EmailMessagePrivacy".
			/// </summary>
			public static readonly string EmailMessagePrivacy = "ProductName.EmailMessagePrivacy";
			public static readonly string SecureFileSharing = "ProductName.SecureFileSharing";
			public static readonly string SecureFileSharingAdvanced = "ProductName.SecureFileSharingAdvanced";
			public static readonly string SecureLargeFile = "ProductName.SecureLargeFile";
		}
		/// <summary>
		/// Two levels of nesting for one key, "Registration.Confirmation.REGISTRATION_CODE_TITLE";
		/// Confirmation keeps its mixed case in the key.
		/// </summary>
		public class Registration
		{
			public class Confirmation
			{
				public static readonly string REGISTRATION_CODE_TITLE = "Registration.Confirmation.REGISTRATION_CODE_TITLE";
			}
		}
		/// <summary>
		/// These short labels correspond to the tooltip states under
		/// Pellemex.Tooltips.TRACKING, but they are separate entries with their own
		/// translations.
		/// </summary>
		public class Tracking
		{
			public static readonly string DELETED = "Tracking.DELETED";
			public static readonly string PRINTED = "Tracking.PRINTED";
			public static readonly string RECALLED = "Tracking.RECALLED";
			public static readonly string REPLIED = "Tracking.REPLIED";
			public static readonly string RETRIEVED = "Tracking.RETRIEVED";
			public static readonly string REVIEWED = "Tracking.REVIEWED";
		}
		/// <summary>
		/// Short keys of two segments each. The field A holds "View.A".
		/// </summary>
		public class View
		{
			public static readonly string A = "View.A";
			public static readonly string CANCEL = "View.CANCEL";
			public static readonly string CONFIRM = "View.CONFIRM";
			public static readonly string OK = "View.OK";
			public static readonly string RETRY = "View.RETRY";
			public static readonly string SEND = "View.SEND";
			public static readonly string UNIQUE_PASSWORD = "View.UNIQUE_PASSWORD";
			public static readonly string UNIVERSAL_ACCESS = "View.UNIVERSAL_ACCESS";
		}
		/// <summary>
		/// Nested classes give three-segment keys such as "ViewCompose.CRA.TITLE". ViewCompose.FYEO
		/// is a class here while Pellemex.FYEO is a field, and they sit in different groups, so
		/// they never clash.
		/// </summary>
		public class ViewCompose
		{
			public class CRA
			{
				public static readonly string NO_MULTIPLE_INVITES = "ViewCompose.CRA.NO_MULTIPLE_INVITES";
				public static readonly string TITLE = "ViewCompose.CRA.TITLE";
			}
			public class ESIGNATURE_CHANGE_RECIPIENT
			{
				public static readonly string TEXT = "ViewCompose.ESIGNATURE_CHANGE_RECIPIENT.TEXT";
				public static readonly string CONFIRM = "ViewCompose.ESIGNATURE_CHANGE_RECIPIENT.CONFIRM";
			}
			public class FORWARD_DISABLED
			{
				public static readonly string TEXT = "ViewCompose.FORWARD_DISABLED.TEXT";
				public static readonly string TITLE = "ViewCompose.FORWARD_DISABLED.TITLE";
			}
			/// <summary>
			/// Eight keys of three segments each, from "ViewCompose.FYEO.ALERT" to
			/// "ViewCompose.FYEO.TITLE".
			/// </summary>
			public class FYEO
			{
				public static readonly string ALERT = "ViewCompose.FYEO.ALERT";
				public static readonly string CANCEL = "ViewCompose.FYEO.CANCEL";
				public static readonly string CONFIRM = "ViewCompose.FYEO.CONFIRM";
				public static readonly string FEATURE_UNABLE_TEXT = "ViewCompose.FYEO.FEATURE_UNABLE_TEXT";
				public static readonly string FEATURE_UNABLE_TITLE = "ViewCompose.FYEO.FEATURE_UNABLE_TITLE";
				public static readonly string PASSWORD_BLANK = "ViewCompose.FYEO.PASSWORD_BLANK";
				public static readonly string TEXT = "ViewCompose.FYEO.TEXT";
				public static readonly string TITLE = "ViewCompose.FYEO.TITLE";
			}
			public class GENERAL_ERROR
			{
				public static readonly string CONFIRM = "ViewCompose.GENERAL_ERROR.CONFIRM";
				public static readonly string TEXT = "ViewCompose.GENERAL_ERROR.TEXT";
				public static readonly string TITLE = "ViewCompose.GENERAL_ERROR.TITLE";
			}
			public class NO_ATTACHMENT
			{
				public static readonly string TEXT = "ViewCompose.NO_ATTACHMENT.TEXT";
				public static readonly string TITLE = "ViewCompose.NO_ATTACHMENT.TITLE";
			}
			public class PASSWORD_REQUIRED
			{
				public static readonly string CONFIRM = "ViewCompose.PASSWORD_REQUIRED.CONFIRM";
				public static readonly string TEXT = "ViewCompose.PASSWORD_REQUIRED.TEXT";
				public static readonly string TITLE = "ViewCompose.PASSWORD_REQUIRED.TITLE";
			}
			public class RECALLED
			{
				public static readonly string TEXT = "ViewCompose.RECALLED.TEXT";
				public static readonly string TITLE = "ViewCompose.RECALLED.TITLE";
			}
			public class REPLY_DISABLED
			{
				public static readonly string TEXT = "ViewCompose.REPLY_DISABLED.TEXT";
				public static readonly string TITLE = "ViewCompose.REPLY_DISABLED.TITLE";
			}
			public class UNINVITE_MEMBER
			{
				public static readonly string CANCEL = "ViewCompose.UNINVITE_MEMBER.CANCEL";
				public static readonly string CONFIRM = "ViewCompose.UNINVITE_MEMBER.CONFIRM";
			}
			/// <summary>
			/// Direct ViewCompose fields follow the nested classes and give two-segment keys, such
			/// as "ViewCompose.COMPOSE_NEW_SECURE_MESSAGE".
			/// </summary>
			public static readonly string ATTACH_SECURE_FILE_MESSAGE = "ViewCompose.ATTACH_SECURE_FILE_MESSAGE";
			public static readonly string COMPOSE_NEW_SECURE_MESSAGE = "ViewCompose.COMPOSE_NEW_SECURE_MESSAGE";
		}
		/// <summary>
		/// A group apart from Login; ViewLogin.ATTEMPT_FAILED holds "ViewLogin.ATTEMPT_FAILED".
		/// </summary>
		public class ViewLogin
		{
			public static readonly string ATTEMPT_FAILED = "ViewLogin.ATTEMPT_FAILED";
			public static readonly string AUTHENTICATING = "ViewLogin.AUTHENTICATING";
			public static readonly string INCORRECT_EMAIL = "ViewLogin.INCORRECT_EMAIL";
		}
		/// <summary>
		/// PROBLEM holds a TEXT and TITLE pair, and RECALL_MESSAGE holds eleven keys, all three
		/// segments deep, such as "ViewMessage.RECALL_MESSAGE.WINDOW_TITLE".
		/// </summary>
		public class ViewMessage
		{
			public class PROBLEM
			{
				public static readonly string TEXT = "ViewMessage.PROBLEM.TEXT";
				public static readonly string TITLE = "ViewMessage.PROBLEM.TITLE";
			}
			public class RECALL_MESSAGE
			{
				public static readonly string CANCEL = "ViewMessage.RECALL_MESSAGE.CANCEL";
				public static readonly string CONFIRM = "ViewMessage.RECALL_MESSAGE.CONFIRM";
				/// <summary>
				/// Four NUMBER_ keys, one for each kind of item. Only the keys are stored here, not
				/// any count.
				/// </summary>
				public static readonly string NUMBER_ESIGNATURES = "ViewMessage.RECALL_MESSAGE.NUMBER_ESIGNATURES";
				public static readonly string NUMBER_FILES = "ViewMessage.RECALL_MESSAGE.NUMBER_FILES";
				public static readonly string NUMBER_FOLDERS = "ViewMessage.RECALL_MESSAGE.NUMBER_FOLDERS";
				public static readonly string NUMBER_MESSAGES = "ViewMessage.RECALL_MESSAGE.NUMBER_MESSAGES";
				public static readonly string QUESTION = "ViewMessage.RECALL_MESSAGE.QUESTION";
				public static readonly string TO_PARTICIPANTS = "ViewMessage.RECALL_MESSAGE.TO_PARTICIPANTS";
				public static readonly string TOTAL_RECALL_CONFIRM = "ViewMessage.RECALL_MESSAGE.TOTAL_RECALL_CONFIRM";
				public static readonly string WARNING = "ViewMessage.RECALL_MESSAGE.WARNING";
				public static readonly string WINDOW_TITLE = "ViewMessage.RECALL_MESSAGE.WINDOW_TITLE";
			}
		}
		public class ViewMessageList
		{
			public class DELETE_FOREVER
			{
				public static readonly string CANCEL = "ViewMessageList.DELETE_FOREVER.CANCEL";
				public static readonly string CONFIRM = "ViewMessageList.DELETE_FOREVER.CONFIRM";
			}
		}
		/// <summary>
		/// Keys here are four segments deep, such as
		/// "WhatsNew.NewButtonTips.Bulk_Campaign.desc_pro". Class names mix underscores with
		/// capitals, field names are lower camel case, and the keys copy both exactly.
		/// </summary>
		public class WhatsNew
		{
			public class NewButtonTips
			{
				public class Audit_Document
				{
					public static readonly string desc = "WhatsNew.NewButtonTips.Audit_Document.desc";
					public static readonly string headerText = "WhatsNew.NewButtonTips.Audit_Document.headerText";
				}
				/// <summary>
				/// desc is split into _guest and _pro keys, while headerText is a single key.
				/// </summary>
				public class Bulk_Campaign
				{
					public static readonly string desc_guest = "WhatsNew.NewButtonTips.Bulk_Campaign.desc_guest";
					public static readonly string desc_pro = "WhatsNew.NewButtonTips.Bulk_Campaign.desc_pro";
					public static readonly string headerText = "WhatsNew.NewButtonTips.Bulk_Campaign.headerText";
				}
				/// <summary>
				/// Both desc and headerText come in _guest and _pro forms here, four keys in all;
				/// Invite_New_User follows the same split.
				/// </summary>
				public class Document_For_Approval
				{
					public static readonly string desc_guest = "WhatsNew.NewButtonTips.Document_For_Approval.desc_guest";
					public static readonly string desc_pro = "WhatsNew.NewButtonTips.Document_For_Approval.desc_pro";
					public static readonly string headerText_guest = "WhatsNew.NewButtonTips.Document_For_Approval.headerText_guest";
					public static readonly string headerText_pro = "WhatsNew.NewButtonTips.Document_For_Approval.headerText_pro";
				}
				/// <summary>
				/// A single desc and headerText pair, "WhatsNew.NewButtonTips.Install_Apps.desc"
				/// and "WhatsNew.NewButtonTips.Install_Apps.headerText".
				/// </summary>
				public class Install_Apps
				{
					public static readonly string desc = "WhatsNew.NewButtonTips.Install_Apps.desc";
					public static readonly string headerText = "WhatsNew.NewButtonTips.Install_Apps.headerText";
				}
				public class Invite_New_User
				{
					public static readonly string desc_guest = "WhatsNew.NewButtonTips.Invite_New_User.desc_guest";
					public static readonly string desc_pro = "WhatsNew.NewButtonTips.Invite_New_User.desc_pro";
					public static readonly string headerText_guest = "WhatsNew.NewButtonTips.Invite_New_User.headerText_guest";
					public static readonly string headerText_pro = "WhatsNew.NewButtonTips.Invite_New_User.headerText_pro";
				}
				public class Secure_Message
				{
					public static readonly string desc = "WhatsNew.NewButtonTips.Secure_Message.desc";
					public static readonly string headerText = "WhatsNew.NewButtonTips.Secure_Message.headerText";
				}
				/// <summary>
				/// Share_Secure_Files and Share_Folders each hold one desc and headerText pair;
				/// Message.SHARE_SECURE_FILE and Message.SHARE_FOLDER are other keys in a different
				/// group.
				/// </summary>
				public class Share_Secure_Files
				{
					public static readonly string desc = "WhatsNew.NewButtonTips.Share_Secure_Files.desc";
					public static readonly string headerText = "WhatsNew.NewButtonTips.Share_Secure_Files.headerText";
				}
				public class Share_Folders
				{
					public static readonly string desc = "WhatsNew.NewButtonTips.Share_Folders.desc";
					public static readonly string headerText = "WhatsNew.NewButtonTips.Share_Folders.headerText";
				}
			}
		}
	}
}
