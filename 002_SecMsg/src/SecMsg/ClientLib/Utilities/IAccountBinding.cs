using SecureMessaging.API.ServiceModel;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System;
using System.Collections.Generic;

namespace SecMsg.ClientLib.Utilities
{
    /// <summary>
    /// One secure messaging account: who it is, where its service is, its tokens and the settings
    /// last read. The add-in keeps these in its own store (CommitChanges saves them);
    /// BasicAccountBinding keeps them in memory only.
    /// </summary>
    public interface IAccountBinding
    {
        Guid PortalUserServiceGuid { get; set; }
        string PortalUser { get; set; }
        Guid PortalGuid { get; set; }
        string OutlookAccountEntryId { get; set; }
        string SessionToken { get; set; }
        string AuthToken { get; set; }
        string BaseUrl { get; set; }
        bool IsBlocked { get; set; }
        bool IsDefault { get; set; }
        bool IsRegistered { get; set; }
        bool IsActivated { get; set; }
        string SsoIdProxyUrl { get; set; }
        bool? IsSso { get; set; }
        bool IsUserDrivenSso { get; }
        DateTime? LastUpdatePrompt { get; set; }
        GetServiceSettingsResponse ServiceSettings { get; set; }
        GetUserSettingsResponse UserSettings { get; set; }
        PublicGetServiceResponse PublicServiceInfo { get; set; }
        List<string> Aliases { get; set; }
        Dictionary<string, string> CccServiceSettings { get; }

        void CommitChanges(bool refreshUI = false);
    }
}
