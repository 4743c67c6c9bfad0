/*
 * Public POST that registers a new account from an email address, a name and a password, plus
 * optional extras such as a quick-registration key, CRACode, language and company name. The same
 * request type answers at two different paths, and a successful response returns a session token,
 * as LoginResponse does.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/public/users", "POST")]
    [Route("/v1/public/users/registration", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class RegisterUser
        : IReturn<RegisterUserResponse>
    {
        [DataMember]
        public virtual string EmailAddress { get; set; }
        [DataMember]
        public virtual string FirstName { get; set; }
        [DataMember]
        public virtual string LastName { get; set; }
        [DataMember]
        public virtual string Password { get; set; }
        [DataMember]
        public virtual string QuickRegistrationKey { get; set; }
        [DataMember]
        public virtual string CRACode { get; set; }
        [DataMember]
        public virtual string Language { get; set; }
        /// <summary>
        /// TermsAccepted is a plain bool, so an omitted value reads as false, while Cookieless
        /// below is nullable and can stay unset.
        /// </summary>
        [DataMember]
        public virtual bool TermsAccepted { get; set; }
        [DataMember]
        public virtual bool? Cookieless { get; set; }
        [DataMember]
        public virtual string CompanyName { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class RegisterUserResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual string SessionToken { get; set; }
    }
}
