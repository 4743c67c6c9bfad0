/*
 * Declares the GET request that searches the user's messages with a SearchMessagesFilter, one page
 * at a time, and the response that returns one page of MessageSummary entries with its page number
 * and page count.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;
using SecureMessaging.Messaging.API.ServiceModel.Entities;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// One page (from 1, newest first) of the user's messages that match the filter.
    /// </summary>
    [Route("/v1/messages", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class SearchMessages
        : IReturn<SearchMessagesPagedResponse>
    {
        [DataMember]
        public virtual SearchMessagesFilter Filter { get; set; }
        [DataMember]
        public virtual int? Page { get; set; }
        /// <summary>
        /// Page and PageSize are nullable, so the query may leave either out.
        /// </summary>
        [DataMember]
        public virtual int? PageSize { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class SearchMessagesPagedResponse
        : ISecureMessagingResponse
    {
        public SearchMessagesPagedResponse()
        {
            Results = new List<MessageSummary>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<MessageSummary> Results { get; set; }
        /// <summary>
        /// Both counts are non-nullable and read 0 until set; a client steps on with Page =
        /// CurrentPage + 1 while that is at most TotalPages.
        /// </summary>
        [DataMember]
        public virtual int CurrentPage { get; set; }
        [DataMember]
        public virtual int TotalPages { get; set; }
    }
}
