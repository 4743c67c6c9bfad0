/*
 * DELETE on the user aliases path at two URLs, naming the alias by its email address. It shares
 * those paths with PromoteUserAlias, and ServiceStack picks between them by HTTP verb.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/user/aliases", "DELETE")]
    [Route("/v1/user/aliases", "DELETE")]
    [DataContract]
    [ComVisible(false)]
    public class RemoveUserAlias
        : IReturn<RemoveUserAliasResponse>
    {
        [DataMember]
        public virtual string EmailAlias { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class RemoveUserAliasResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
