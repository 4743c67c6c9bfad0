/*
 * Request and response contracts for the two session calls. GetNewAuthenticationToken asks the
 * current session for a long-lived token, and Authenticate trades that token for a session token.
 * Each request is routed both with and without the /v1 prefix, and each response carries a
 * ResponseStatus next to its one result.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Opens a new session from a long-lived authentication token.
    /// </summary>
    [Route("/authenticate", "POST")]
    [Route("/v1/authenticate", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class Authenticate
        : IReturn<AuthenticateResponse>
    {
        [DataMember]
        public virtual string AuthenticationToken { get; set; }
        /// <summary>
        /// This is nullable, so leaving it unset stays distinct from an explicit false.
        /// </summary>
        [DataMember]
        public virtual bool? Cookieless { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class AuthenticateResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual string SessionToken { get; set; }
    }

    /// <summary>
    /// Asks the current session for a long-lived authentication token.
    /// </summary>
    [Route("/authenticationToken", "GET")]
    [Route("/v1/authenticationToken", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class GetNewAuthenticationToken
        : IReturn<GetNewAuthenticationTokenResponse>
    {
        /// <summary>
        /// A plain int, so a request that does not set it sends 0.
        /// </summary>
        [DataMember]
        public virtual int AuthenticationTokenMaxDays { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class GetNewAuthenticationTokenResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual string AuthenticationToken { get; set; }
    }
}
