/*
 * POST contract for signing in with a username and password at either of two paths. A successful
 * LoginResponse carries a session token string for later calls.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/login", "POST")]
    [Route("/v1/login", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class Login
        : IReturn<LoginResponse>
    {
        [DataMember]
        public virtual string Username { get; set; }
        [DataMember]
        public virtual string Password { get; set; }
        /// <summary>
        /// Nullable, so a request can leave Cookieless unset, which is distinct from an explicit
        /// false.
        /// </summary>
        [DataMember]
        public virtual bool? Cookieless { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class LoginResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual string SessionToken { get; set; }
    }
}
