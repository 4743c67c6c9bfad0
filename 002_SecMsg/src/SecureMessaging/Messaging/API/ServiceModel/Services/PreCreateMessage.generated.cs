/*
 * POST to the messages collection at two paths; the response returns the new MessageGuid. The
 * optional links ParentGuid and CampaignGuid are nullable Guids, so omitting them differs from
 * sending Guid.Empty.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/messages/", "POST")]
    [Route("/v1/messages/", "POST")]
    [DataContract]
    [ComVisible(false)]
    public class PreCreateMessage
        : IReturn<PreCreateMessageResponse>
    {
        [DataMember]
        public virtual string ActionCode { get; set; }
        [DataMember]
        public virtual Guid? ParentGuid { get; set; }
        [DataMember]
        public virtual string Password { get; set; }
        [DataMember]
        public virtual string AuthAuditToken { get; set; }
        [DataMember]
        public virtual Guid? CampaignGuid { get; set; }
        /// <summary>
        /// ExternalMessageId, like the other string fields here, is free text, and the contract
        /// checks neither its format nor its length.
        /// </summary>
        [DataMember]
        public virtual string ExternalMessageId { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class PreCreateMessageResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual Guid MessageGuid { get; set; }
    }
}
