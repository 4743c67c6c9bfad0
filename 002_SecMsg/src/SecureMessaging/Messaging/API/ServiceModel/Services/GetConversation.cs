/*
 * Contracts for fetching one conversation, with its GUID taken from the route. Three flags choose
 * which parts are asked for. The response carries message and attachment summaries, and both lists
 * start empty when the response is built with new.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;
using SecureMessaging.Messaging.API.ServiceModel.Entities;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// The messages and attachments of a conversation, each part only when asked for.
    /// </summary>
    [Route("/v1/conversations/{ConversationGuid}", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class GetConversation
        : IReturn<GetConversationResponse>
    {
        [DataMember]
        public virtual Guid ConversationGuid { get; set; }
        /// <summary>
        /// All three flags are plain bool, so any flag left unset is false and that part is not
        /// asked for.
        /// </summary>
        [DataMember]
        public virtual bool ReturnMessageSummaries { get; set; }
        [DataMember]
        public virtual bool ReturnAttachmentSummaries { get; set; }
        [DataMember]
        public virtual bool ReturnConversationMembers { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class GetConversationResponse
        : ISecureMessagingResponse
    {
        public GetConversationResponse()
        {
            MessageSummaries = new List<MessageSummary>();
            AttachmentSummaries = new List<AttachmentSummary>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<MessageSummary> MessageSummaries { get; set; }
        [DataMember]
        public virtual List<AttachmentSummary> AttachmentSummaries { get; set; }
    }
}
