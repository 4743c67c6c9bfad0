/*
 * Declares the PUT request that writes a list of Extension values onto the message named by the
 * GUID in its route, and a response holding only ResponseStatus.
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
    /// Stores named values on a message (e.g. the Outlook sender); public ones come back with it.
    /// </summary>
    [Route("/v1/messages/{MessageGuid}/extensions", "PUT")]
    [DataContract]
    [ComVisible(false)]
    public class SetMessageExtensions
        : IReturn<SetMessageExtensionsResponse>
    {
        /// <summary>
        /// Extensions starts as an empty list, so a caller can add entries to a new request at
        /// once, and a request left unfilled sends an empty list.
        /// </summary>
        public SetMessageExtensions()
        {
            Extensions = new List<Extension>();
        }

        [DataMember]
        public virtual Guid MessageGuid { get; set; }
        [DataMember]
        public virtual List<Extension> Extensions { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class SetMessageExtensionsResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
