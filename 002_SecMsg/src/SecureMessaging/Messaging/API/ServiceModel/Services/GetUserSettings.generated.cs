/*
 * Contract for reading the user's settings: a parameterless GET, reachable at two paths, that
 * returns profile details, notification and tracking event lists, signature flags and feature
 * switches. Request and response are both hidden from COM through ComVisible(false), and the
 * request carries a CacheSettings expiry of ten days. Event names travel as plain strings, and
 * nested values use the UserGroup, BoolFeature and OutOfOffice types.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System;
using ServiceStack;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Entities;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// The two Route attributes bind the same request type to both paths, so either URL reaches the
    /// same handler with identical behaviour.
    /// </summary>
    [Route("/user/settings", "GET")]
    [Route("/v1/user/settings", "GET")]
    [DataContract]
    [ComVisible(false)]
    [CacheSettings(ExpirationInDays = 10d)]
    public class GetUserSettings
        : IReturn<GetUserSettingsResponse>
    {
        public GetUserSettings()
        {
        }
    }

    [DataContract]
    [ComVisible(false)]
    public class GetUserSettingsResponse
        : ISecureMessagingResponse
    {
        /// <summary>
        /// The constructor gives each of the four event lists its own empty instance. A freshly
        /// built response therefore never holds null there, and callers may add to or enumerate
        /// these lists directly.
        /// </summary>
        public GetUserSettingsResponse()
        {
            PushNotificationEvents = new List<string>{};
            InAppNotificationEvents = new List<string>{};
            EmailNotificationEvents = new List<string>{};
            AllowedTrackingEvents = new List<string>{};
        }

        /// <summary>
        /// When a call fails, ServiceStack fills ResponseStatus with the error code and message, so
        /// callers should check it before trusting the other fields.
        /// </summary>
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual string EmailAddress { get; set; }
        [DataMember]
        public virtual string State { get; set; }
        [DataMember]
        public virtual DateTime RegistrationDate { get; set; }
        [DataMember]
        public virtual string FirstName { get; set; }
        [DataMember]
        public virtual string LastName { get; set; }
        [DataMember]
        public virtual string UserTitle { get; set; }
        [DataMember]
        public virtual string CompanyName { get; set; }
        [DataMember]
        public virtual string Language { get; set; }
        [DataMember]
        public virtual UserGroup UserGroup { get; set; }
        [DataMember]
        public virtual BoolFeature AutoRetrieveMessage { get; set; }
        [DataMember]
        public virtual OutOfOffice OutOfOffice { get; set; }
        /// <summary>
        /// The four event lists are independent string lists. Because they are plain Lists, the
        /// same name may appear more than once or in several lists, and the contract places no
        /// limit or format on the entries.
        /// </summary>
        [DataMember]
        public virtual List<string> PushNotificationEvents { get; set; }
        [DataMember]
        public virtual List<string> InAppNotificationEvents { get; set; }
        [DataMember]
        public virtual List<string> EmailNotificationEvents { get; set; }
        [DataMember]
        public virtual List<string> AllowedTrackingEvents { get; set; }
        [DataMember]
        public virtual bool EnableWebApp { get; set; }
        [DataMember]
        public virtual string SignatureHtml { get; set; }
        [DataMember]
        public virtual bool CustomSignatureUploaded { get; set; }
        [DataMember]
        public virtual bool CustomInitialsUploaded { get; set; }
        [DataMember]
        public virtual bool IncludeSignatureOnReplyForward { get; set; }
        [DataMember]
        public virtual string ContactMeTag { get; set; }
        [DataMember]
        public virtual bool ContactMeEnabled { get; set; }
        [DataMember]
        public virtual bool EnableMfa { get; set; }
    }
}
