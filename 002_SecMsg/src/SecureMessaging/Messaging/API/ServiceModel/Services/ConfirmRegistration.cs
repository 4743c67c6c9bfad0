/*
 * Defines the wire contract for confirming a registration: ConfirmRegistration is sent as a PUT to
 * its route, and IReturn binds it to ConfirmRegistrationResponse, which brings back a
 * ResponseStatus and the SessionToken.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Completes a registration with the token from the confirmation e-mail and opens a session.
    /// </summary>
    [Route("/v1/public/users/registration/confirm", "PUT")]
    [DataContract]
    [ComVisible(false)]
    public class ConfirmRegistration
        : IReturn<ConfirmRegistrationResponse>
    {
        [DataMember]
        public virtual string RegistrationConfirmationToken { get; set; }
    }

    /// <summary>
    /// Implements ISecureMessagingResponse, so callers can check its ResponseStatus in the same way
    /// as any other answer before using SessionToken.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class ConfirmRegistrationResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual string SessionToken { get; set; }
    }
}
