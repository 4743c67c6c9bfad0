/*
 * Declares the POST request, on a route under /v1/public, that asks for the registration
 * confirmation to be mailed again, sending the address and the old token in the body, and a
 * response holding only ResponseStatus.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Mails the registration confirmation again, for a token that has expired.
    /// </summary>
    [Route("/v1/public/users/registration/resend", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class ResendRegistrationConfirmation
        : IReturn<ResendRegistrationConfirmationResponse>
    {
        [DataMember]
        public virtual string EmailAddress { get; set; }
        [DataMember]
        public virtual string RegistrationConfirmationToken { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class ResendRegistrationConfirmationResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
