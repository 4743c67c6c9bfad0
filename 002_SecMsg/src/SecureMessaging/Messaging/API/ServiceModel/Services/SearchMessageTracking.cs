/*
 * Declares the GET request for tracked events that match a MessageTrackingFilter, one page at a
 * time, and the response holding one page of TrackingDetail entries with its position and totals.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;
using SecureMessaging.Messaging.API.ServiceModel.Entities;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// One page (from 1) of the tracked events that match the filter.
    /// </summary>
    [Route("/v1/tracking", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class SearchMessageTracking
        : IReturn<SearchTrackingPagedResponse>
    {
        [DataMember]
        public virtual MessageTrackingFilter Filter { get; set; }
        [DataMember]
        public virtual int? Page { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class SearchTrackingPagedResponse
        : ISecureMessagingResponse
    {
        /// <summary>
        /// Results is created empty, so a search with no match returns an empty list.
        /// </summary>
        public SearchTrackingPagedResponse()
        {
            Results = new List<TrackingDetail>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<TrackingDetail> Results { get; set; }
        /// <summary>
        /// CurrentPage, TotalPages and TotalItems are non-nullable ints, so each reads 0 until the
        /// handler sets it.
        /// </summary>
        [DataMember]
        public virtual int CurrentPage { get; set; }
        [DataMember]
        public virtual int TotalPages { get; set; }
        [DataMember]
        public virtual int TotalItems { get; set; }
    }
}
