/*
 * PUT on the user aliases path that takes an email alias together with old and new passwords, all
 * as plain strings. The response holds only ResponseStatus. It shares its paths with
 * RemoveUserAlias, and the two are told apart by HTTP verb.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/user/aliases", "PUT")]
    [Route("/v1/user/aliases", "PUT")]
    [DataContract]
    [ComVisible(false)]
    public class PromoteUserAlias
        : IReturn<PromoteUserAliasResponse>
    {
        [DataMember]
        public virtual string EmailAlias { get; set; }
        [DataMember]
        public virtual string OldPassword { get; set; }
        [DataMember]
        public virtual string NewPassword { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class PromoteUserAliasResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
