/*
 * Defines telemetry event payloads for performance logging. Each Feature…PerformanceDataObject
 * subclass only supplies its event name. The abstract base captures the application name, UTC
 * time, default portal id and user, host name and version, and toolbar version once, through
 * property initializers run at construction. TimeTakenMs and ExtensionData are left for the caller
 * to fill. ExtensionData takes an OutlookAddinDetailsDataObject subclass carrying per-event detail
 * such as attachments, recipients, folder-switch data or a message action. The JsonProperty and
 * JsonIgnore attributes shape the output when these objects are serialized with Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Models;
using Newtonsoft.Json;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities.FeaturesPerformanceDataObjects
{
	class FeatureLoadingRightSidePanelPerformanceDataObject : FeaturePerformanceAbstractDataObject
    {
        public override string EventName => "LoadSecureMessageRightSidePanel";
    }

    class FeatureMessageSendingPerformanceDataObject : FeaturePerformanceAbstractDataObject
	{
        public override string EventName => "MessageSent";
    }

    public class FeatureNewSecureWindowLoadPerformanceDataObject : FeaturePerformanceAbstractDataObject
    {
        public override string EventName => "NewSecureMessageDisplay";
    }

    public class NewSecureWindowLoadExtensionDataObject : OutlookAddinDetailsDataObject
    {
        public string MessageAction { get; set; }
    }

	public class FeatureOutlookSessionDetailsDataObject : FeaturePerformanceAbstractDataObject
	{
        public override string EventName => "SessionDetails";

        /// <summary>
        /// The comma-separated account list is split once, when the object is built, so later
        /// changes to COlState are not reflected.
        /// </summary>
        public IEnumerable<string> OutlookAccounts { get; } =
	        COlState.olEmailAddressesList.Split(',');

		/// <summary>
		/// Read from PerformanceLogger.Instance at construction, and replaceable afterwards through
		/// the setter.
		/// </summary>
		public List<InstalledAddInDetail> InstalledAddInDetails { get; set; } = PerformanceLogger.Instance.InstalledAddInDetails;
        /// <summary>
        /// Unlike the initializer-backed properties, this is recomputed on every read, so each
        /// access or serialization queries SecureAccountBinding.Activated again.
        /// </summary>
        public List<UserPortalDataObject> AllActivatedAccounts => SecureAccountBinding.Activated.Select(
            activatedAccount => new UserPortalDataObject
            {
                EmailAddress = activatedAccount.PortalUser,
                PortalId = activatedAccount.PortalGuid
            }).ToList();
    }
    public class FeatureSendDocumentForApprovalPerformanceDataObject : FeaturePerformanceAbstractDataObject
    {
        public override string EventName => "SendDocumentForApprovalCommand";
    }
    class FeatureSendDocumentForApprovalProcessPerformanceDataObject : FeaturePerformanceAbstractDataObject
    {
        public override string EventName => "SendDocumentForApprovalProcessCommand";
    }

    public class FeatureShareSecureFileCommandPerformanceDataObject : FeaturePerformanceAbstractDataObject
    {
        public override string EventName => "ShareSecureFileCommand";
    }
    class FeatureShareSecureFileProcessCommandPerformanceDataObject : FeaturePerformanceAbstractDataObject
    {
        public override string EventName => "ShareSecureFileProcessCommand";
    }

	/// <summary>
	/// Before-and-after pair of folder details, carried by FolderSwitchExtensionDataObject.
	/// </summary>
	public class FolderSwitchFolderDataDataObject
    {
        public OutlookFolderDetailsDataObject FromFolder { get; set; }

        public OutlookFolderDetailsDataObject ToFolder { get; set; }
    }

    public class MessageSendingExtensionDataObject : OutlookAddinDetailsDataObject
    {
        /// <summary>
        /// Set separately from Attachments; nothing here keeps the count and the list in step.
        /// </summary>
        public int AttachmentsCount { get; set; }

        public List<AttachmentDetailsDataObject> Attachments { get; set; }

        public IEnumerable<string> Recipients { get; set; }
    }

    public class AttachmentDetailsDataObject
    {
        public double Size { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// Empty base for per-event extension payloads; subclasses add the fields.
    /// </summary>
    public class OutlookAddinDetailsDataObject
    {
    }

    public class UserPortalDataObject
    {
        public Guid PortalId { get; set; }

        public string EmailAddress { get; set; }
    }

	class FeatureLoadingAuthUIPerformanceDataObject : FeaturePerformanceAbstractDataObject
	{
        public override string EventName => "AuthUiStart";
	}

	public class FeatureLoadingOutlookPerformanceDataObject : FeaturePerformanceAbstractDataObject
    {
		public override string EventName => "AppStart";
	}

    /// <summary>
    /// Base for all event payloads. Every get-only property is fixed when the object is created, so
    /// build the object at the moment its values should describe.
    /// </summary>
    public abstract class FeaturePerformanceAbstractDataObject
    {
        public abstract string EventName { get; }

        #region Serializable props

        /// <summary>
        /// Newtonsoft.Json treats members without an explicit order as -1, so Order = -2 writes
        /// ApplicationName first.
        /// </summary>
        [JsonProperty(Order = -2)]
		public string ApplicationName { get; } = AddinModule.CurrentInstance.AddinName;

		/// <summary>
		/// Stays 0 until the caller records the measured duration.
		/// </summary>
		public double TimeTakenMs { get; set; }

        /// <summary>
        /// Records the construction time, not the time the event is logged.
        /// </summary>
        public DateTime UtcDateTime { get; } = DateTime.UtcNow;

        /// <summary>
        /// With no default account binding, both PortalId and UserEmailAddress are null.
        /// </summary>
        public Guid? PortalId { get; } = SecureAccountBinding.Default?.PortalGuid;

        public string UserEmailAddress { get; } =  SecureAccountBinding.Default?.PortalUser;

        public string HostApplicationName { get; } =
	        $"{AddinModule.CurrentInstance.HostName} {AddinModule.CurrentInstance.HostVersion}";

        public string ApplicationVersion { get; } = COlState.toolbarVersionStr;

        /// <summary>
        /// Newtonsoft.Json writes the members of the runtime subclass assigned here, not only those
        /// of the declared base type.
        /// </summary>
        public OutlookAddinDetailsDataObject ExtensionData { get; set; } = new OutlookAddinDetailsDataObject();

        #endregion Serializable props

        #region Not serializable props

        /// <summary>
        /// Kept available in code but left out of the JSON payload.
        /// </summary>
        [JsonIgnore]
        public GetServiceSettingsResponse ServiceSettings { get; set; } = SecureAccountBinding.Default?.ServiceSettings;

		#endregion Not serializable props
	}

    public class FeatureSwitchingFoldersPerformanceDataObject : FeaturePerformanceAbstractDataObject
    {
        public override string EventName => "FolderSwitch";
    }

    public class FolderSwitchExtensionDataObject : OutlookAddinDetailsDataObject
    {
        public FolderSwitchFolderDataDataObject FolderSwitchFolderData { get; set; }
    }

    public class OutlookFolderDetailsDataObject
    {
        public string Name { get; set; }

        public int MessageCount { get; set; }
    }
}
