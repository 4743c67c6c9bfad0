/*
 * Declares two GET requests on the current user: one page of contacts, and the list of sender
 * aliases. Each response implements ISecureMessagingResponse and starts its Results as an empty
 * list. The contacts response also carries CurrentPage and TotalPages so a client can step through
 * the pages.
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
    /// One page of the user's contacts; pages are numbered from 1, and no page asks for the first.
    /// </summary>
    [Route("/v1/user/contacts", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class GetUserContacts
        : IReturn<GetUserContactsResponse>
    {
        [DataMember]
        public virtual int? Page { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class GetUserContactsResponse
        : ISecureMessagingResponse
    {
        public GetUserContactsResponse()
        {
            Results = new List<Contact>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<Contact> Results { get; set; }
        /// <summary>
        /// A client reading every contact asks again with Page = CurrentPage + 1 while that stays
        /// at or below TotalPages; for example, it asks for pages 1, 2 and 3 when TotalPages is 3.
        /// </summary>
        [DataMember]
        public virtual int CurrentPage { get; set; }
        [DataMember]
        public virtual int TotalPages { get; set; }
    }

    /// <summary>
    /// The addresses the user may send from besides the main one.
    /// </summary>
    [Route("/user/aliases", "GET")]
    [Route("/v1/user/aliases", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class GetUserAliases
        : IReturn<GetUserAliasesResponse>
    {
    }

    [DataContract]
    [ComVisible(false)]
    public class GetUserAliasesResponse
        : ISecureMessagingResponse
    {
        /// <summary>
        /// Results begins empty, so a user with no aliases gets an empty list, not null.
        /// </summary>
        public GetUserAliasesResponse()
        {
            Results = new List<EmailAlias>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<EmailAlias> Results { get; set; }
    }
}
