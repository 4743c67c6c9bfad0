/*
 * Declares the GET request that searches attachments by a filter and a sort, one page at a time,
 * and the response that returns the matching Attachment entries.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;
using SecureMessaging.Messaging.API.ServiceModel.Entities;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// One page (from 1) of the attachments the user sent that match the filter, e.g. a file's
    /// hash.
    /// </summary>
    [Route("/v1/attachments", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class SearchAttachments
        : IReturn<SearchAttachmentsResponse>
    {
        [DataMember]
        public virtual int? Page { get; set; }
        /// <summary>
        /// Page and PageSize are both nullable, so either may be left out of the query.
        /// </summary>
        [DataMember]
        public virtual int? PageSize { get; set; }
        [DataMember]
        public virtual SearchAttachmentFilter Filter { get; set; }
        [DataMember]
        public virtual SearchAttachmentSort Sort { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class SearchAttachmentsResponse
        : ISecureMessagingResponse
    {
        /// <summary>
        /// Results starts empty, so a page with no matches returns an empty list; this response
        /// carries no page count.
        /// </summary>
        public SearchAttachmentsResponse()
        {
            Results = new List<Attachment>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<Attachment> Results { get; set; }
    }
}
