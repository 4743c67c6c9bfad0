using System;
using System.Net;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace SecMsg.ClientLib
{
    /// <summary>
    /// Passed to BeforeExecute before each request is sent.
    /// </summary>
    public class SecureMessagingClientBeforeExecuteEventArgs : EventArgs
    {
    }

    /// <summary>
    /// An API error answered to a request. The handler sets RetryImmediately to send the request
    /// again, or UseCacheOnly to answer from the cache.
    /// </summary>
    public class SecureMessagingClientErrorEventArgs : EventArgs
    {
        public bool RetryImmediately { get; set; }
        public bool UseCacheOnly { get; set; }
        public int ErrorCode { get; set; }
        public string SessionToken { get; set; }
        public string Resource { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// An API error, raised for every client. RetryImmediately sends the request again.
    /// </summary>
    public class StaticSecureMessagingClientErrorEventArgs : EventArgs
    {
        public int ErrorCode { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public bool RetryImmediately { get; set; }
    }

    /// <summary>
    /// A request and the response it got.
    /// </summary>
    public class AfterExecuteEventArgs : EventArgs
    {
        public AfterExecuteEventArgs(object request, object response)
        {
            Request = request;
            Response = response;
        }

        public object Request { get; private set; }
        public object Response { get; private set; }
    }

    /// <summary>
    /// New settings fetched after the service reported new settings versions; either may be null.
    /// </summary>
    public class SessionSettingsChangedEventArgs : EventArgs
    {
        public SessionSettingsChangedEventArgs(GetServiceSettingsResponse newServiceSettings, GetUserSettingsResponse newUserSettings)
        {
            NewServiceSettings = newServiceSettings;
            NewUserSettings = newUserSettings;
        }

        public GetServiceSettingsResponse NewServiceSettings { get; private set; }
        public GetUserSettingsResponse NewUserSettings { get; private set; }
    }
}
