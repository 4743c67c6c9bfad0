/*
 * POST that recalls the message named by the route's MessageGuid segment, with a free-text reason.
 * SingleRecall and UnshareAttachments are nullable, so each can be left unset rather than forced
 * to false.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/v1/messages/{MessageGuid}/recall", "POST")]
    [DataContract]
    public class RecallMessage
        : IReturn<RecallMessageResponse>
    {
        [DataMember]
        public virtual Guid MessageGuid { get; set; }
        [DataMember]
        public virtual string RecallReason { get; set; }
        [DataMember]
        public virtual bool? SingleRecall { get; set; }
        [DataMember]
        public virtual bool? UnshareAttachments { get; set; }
    }

    public class RecallMessageResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
