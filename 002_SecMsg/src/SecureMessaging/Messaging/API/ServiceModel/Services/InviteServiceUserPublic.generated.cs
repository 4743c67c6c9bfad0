/*
 * Public POST that invites a user by email address. The response carries only ServiceStack's
 * ResponseStatus, so callers learn of a failure only through its error details.
 */
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/v1/public/users/invite", "POST")]
    [DataContract]
    public class InviteServiceUserPublic
        : IReturn<InviteServiceUserPublicResponse>
    {
        [DataMember]
        public virtual string EmailAddress { get; set; }
    }

    [DataContract]
    public class InviteServiceUserPublicResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
