/*
 * In-memory IAccountBinding whose properties are plain storage. CommitChanges does nothing, so
 * commits made by other code, such as SessionManager's blocking or settings refresh, leave the
 * values only on this object.
 */
using SecureMessaging.API.ServiceModel;
using SecureMessaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;

namespace SecMsg.ClientLib.Utilities
{
    public class BasicAccountBinding : IAccountBinding
    {
        /// <summary>
        /// Builds a new instance on every access, with an empty session token and every other value
        /// at its default.
        /// </summary>
        public static IAccountBinding Blank => new BasicAccountBinding(string.Empty);

        public BasicAccountBinding(string sessionToken)
        {
            this.SessionToken = sessionToken;
            // Aliases and CccServiceSettings start empty rather than null. CccServiceSettings has
            // no setter, so the dictionary cannot be replaced; only its contents can change.
            this.Aliases = new List<string>();
            this.CccServiceSettings = new Dictionary<string, string>();
        }

        public Guid PortalUserServiceGuid { get; set; }

        public string PortalUser {get;set;}

        public Guid PortalGuid {get;set;}

        public string OutlookAccountEntryId {get;set;}
        
        public string SessionToken {get;set;}

        public string AuthToken {get;set;}

        public string BaseUrl {get;set;}

        public bool IsBlocked {get;set;}

        public bool IsDefault { get; set; }

        public DateTime? LastUpdatePrompt { get; set; }

        public bool IsRegistered {get;set;}

        public bool IsActivated {get;set;}

        public string SsoIdProxyUrl { get; set; }

        public bool? IsSso { get; set; }

        /// <summary>
        /// Always false, whatever IsSso holds.
        /// </summary>
        public bool IsUserDrivenSso => false;
        
        public SecureMessaging.Messaging.API.ServiceModel.Enumerations.ProductTypeEnum? ProductType { get; set; }
        
        public GetServiceSettingsResponse ServiceSettings { get; set; }
        
        public GetUserSettingsResponse UserSettings { get; set; }

        public PublicGetServiceResponse PublicServiceInfo { get; set; }

        public List<string> Aliases { get; set; }

        public Dictionary<string, string> CccServiceSettings { get; }

        /// <summary>
        /// Does nothing, so refreshUI has no effect here.
        /// </summary>
        public void CommitChanges(bool refreshUI = false)
        {
            
        }
    }
}
