/*
 * Declares two parameterless GET requests for portal settings, each reachable at a plain and a /v1
 * route. The full response groups the portal's name, links, version strings, size and reminder
 * limits, and a long run of BoolFeature switches. It also holds nested objects for restricted
 * extensions, default secure settings, CRA and branding. The public request, under /public,
 * returns only the names of the switched-on features as strings.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// The settings of the user's portal.
    /// </summary>
    [Route("/service/settings", "GET")]
    [Route("/v1/service/settings", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class GetServiceSettings
        : IReturn<GetServiceSettingsResponse>
    {
    }

    /// <summary>
    /// Every public property may also be set by name from the directory's settings list.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class GetServiceSettingsResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual string ServiceName { get; set; }
        [DataMember]
        public virtual ProductTypeEnum ProductType { get; set; }
        [DataMember]
        public virtual string WebAppLink { get; set; }
        [DataMember]
        public virtual string WebmailLink { get; set; }
        [DataMember]
        public virtual string BannerLink { get; set; }
        [DataMember]
        public virtual string DoNotReplyEmail { get; set; }
        /// <summary>
        /// Both versions travel as plain strings, and the response does no comparing between the
        /// current and the required one.
        /// </summary>
        [DataMember]
        public virtual string CurrentToolbarVersion { get; set; }
        [DataMember]
        public virtual string RequiredToolbarVersion { get; set; }
        [DataMember]
        public virtual string PerformanceLoggingInstrumentationKey { get; set; }
        /// <summary>
        /// Nullable, so the response can tell a value that is not set (null) apart from false.
        /// </summary>
        [DataMember]
        public virtual bool? OutlookPerformanceLoggingEnabled { get; set; }
        [DataMember]
        public virtual bool IsEmpSfsUser { get; set; }
        [DataMember]
        public virtual bool IsLinkedToBellalioPortPortal { get; set; }
        /// <summary>
        /// The byte counts are long so they can go past int.MaxValue (2,147,483,647): a
        /// 5,000,000,000-byte limit fits here but would not fit in an int. Both are null when not
        /// sent.
        /// </summary>
        [DataMember]
        public virtual long? MaxMessageFileSizeBytes { get; set; }
        [DataMember]
        public virtual long? MaxMessageFileSizeLimitBytes { get; set; }
        /// <summary>
        /// Unlike the byte limits this is an int?, so it tops out at 2,147,483,647.
        /// </summary>
        [DataMember]
        public virtual int? AutoRetrieveAttachMaxSize { get; set; }
        /// <summary>
        /// The three reminder counts are nullable; null means the response gives no value for that
        /// setting.
        /// </summary>
        [DataMember]
        public virtual int? ReminderAfterNDaysESignatureReceived { get; set; }
        [DataMember]
        public virtual int? ReminderEveryNDaysESignatureReceived { get; set; }
        [DataMember]
        public virtual int? ReminderMaxNDaysESignatureReceived { get; set; }
        /// <summary>
        /// Not nullable, unlike the reminder counts, so it reads 0 whenever the handler leaves it
        /// unset.
        /// </summary>
        [DataMember]
        public virtual int DefaultESignatureDeadline { get; set; }
        /// <summary>
        /// No constructor initialises this list, so it stays null unless the handler sets it, and
        /// callers check it before iterating.
        /// </summary>
        [DataMember]
        public virtual List<string> NotificationEmailList { get; set; }
        /// <summary>
        /// Every property from here through EnableESignatureAutomaticReminders has the BoolFeature
        /// type, so one piece of reading code can handle them all alike.
        /// </summary>
        [DataMember]
        public virtual BoolFeature ESignatureCompose { get; set; }
        [DataMember]
        public virtual BoolFeature ESignatures { get; set; }
        [DataMember]
        public virtual BoolFeature AdvancedESignatures { get; set; }
        [DataMember]
        public virtual BoolFeature SecureLargeFiles { get; set; }
        [DataMember]
        public virtual BoolFeature EnableAttachFolder { get; set; }
        [DataMember]
        public virtual BoolFeature FYEO { get; set; }
        [DataMember]
        public virtual BoolFeature Confidential { get; set; }
        [DataMember]
        public virtual BoolFeature MessageTracking { get; set; }
        [DataMember]
        public virtual BoolFeature MessageExpiry { get; set; }
        [DataMember]
        public virtual BoolFeature ForwardMessage { get; set; }
        [DataMember]
        public virtual BoolFeature Campaigns { get; set; }
        [DataMember]
        public virtual BoolFeature ShareDS { get; set; }
        [DataMember]
        public virtual BoolFeature SyncSentItems { get; set; }
        [DataMember]
        public virtual BoolFeature AutoRetrieveSentItems { get; set; }
        [DataMember]
        public virtual BoolFeature AutoRetrieveAttachments { get; set; }
        [DataMember]
        public virtual BoolFeature AllowDownloadOnFYEO { get; set; }
        [DataMember]
        public virtual BoolFeature InviteUser { get; set; }
        [DataMember]
        public virtual BoolFeature EnableMfa { get; set; }
        [DataMember]
        public virtual BoolFeature EnableHashValidation { get; set; }
        [DataMember]
        public virtual BoolFeature EnableAttachmentPlaceholders { get; set; }
        [DataMember]
        public virtual BoolFeature EnableESignatureDeadline { get; set; }
        [DataMember]
        public virtual BoolFeature EnableESignatureAutomaticReminders { get; set; }
        /// <summary>
        /// RestrictedExtensions, DefaultSecureSettings, CRA and Branding are nested objects that
        /// nothing in this class creates.
        /// </summary>
        [DataMember]
        public virtual RestrictedExtensionsFeature RestrictedExtensions { get; set; }
        [DataMember]
        public virtual DefaultSecureSettings DefaultSecureSettings { get; set; }
        /// <summary>
        /// Serialized under the member name CRA, while its type is CraSettings.
        /// </summary>
        [DataMember]
        public virtual CraSettings CRA { get; set; }
        [DataMember]
        public virtual ServiceBranding Branding { get; set; }
    }

    /// <summary>
    /// The portal's settings that need no session.
    /// </summary>
    [Route("/public/service/settings", "GET")]
    [Route("/v1/public/service/settings", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class GetServicePublicSettings
        : IReturn<GetServicePublicSettingsResponse>
    {
    }

    [DataContract]
    [ComVisible(false)]
    public class GetServicePublicSettingsResponse
        : ISecureMessagingResponse
    {
        /// <summary>
        /// FeatureFlags starts empty, so a portal with no features switched on returns an empty
        /// list rather than null.
        /// </summary>
        public GetServicePublicSettingsResponse()
        {
            FeatureFlags = new List<string>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// The names of the features switched on.
        /// </summary>
        [DataMember]
        public virtual List<string> FeatureFlags { get; set; }
    }
}
