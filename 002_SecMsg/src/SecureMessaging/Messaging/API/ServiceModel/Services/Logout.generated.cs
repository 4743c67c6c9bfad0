/*
 * Parameterless POST bound to both /logout and /v1/logout. The empty constructor lets serializers
 * create the request, and the response exposes only ResponseStatus.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/logout", "POST")]
    [Route("/v1/logout", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class Logout
        : IReturn<LogoutResponse>
    {
        public Logout()
        {
        }
    }

    [DataContract]
    [ComVisible(false)]
    public class LogoutResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
