/*
 * Parameterless GET for the caller's daily quotas. For messages and for invites, the response
 * reports both the allowance and the amount remaining, plus ServiceStack's ResponseStatus for
 * error details.
 */
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/v1/user/quotas", "GET")]
    [DataContract]
    public class GetUserQuotas
        : IReturn<GetUserQuotasResponse>
    {
        public GetUserQuotas()
        {
        }
    }

    [DataContract]
    public class GetUserQuotasResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Allowed and Left values come in pairs per resource, but the contract itself enforces no
        /// relation or range between them.
        /// </summary>
        [DataMember]
        public virtual int DailyInvitesAllowed { get; set; }
        [DataMember]
        public virtual int DailyMessagesAllowed { get; set; }
        [DataMember]
        public virtual int DailyMessagesLeft { get; set; }
        [DataMember]
        public virtual int DailyInvitesLeft { get; set; }
    }
}
