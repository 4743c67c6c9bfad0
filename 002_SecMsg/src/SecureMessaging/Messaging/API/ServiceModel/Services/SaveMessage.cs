/*
 * Declares the PUT request that overwrites a saved message's recipients, subject, body, expiry and
 * options, addressed by the GUID in either route, and a response holding only ResponseStatus.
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
    /// Stores a draft's contents on its message. Body is HTML-encoded text; BodyFormat names the
    /// format; ExpiryGroup is "Custom" when ExpiryDate is set.
    /// </summary>
    [Route("/messages/{MessageGuid}", "PUT")]
    [Route("/v1/messages/{MessageGuid}", "PUT")]
    [DataContract]
    [ComVisible(false)]
    public class SaveMessage
        : IReturn<SaveMessageResponse>
    {
        /// <summary>
        /// Filled from the {MessageGuid} segment of whichever of the two routes matched; both lead
        /// to this one request type.
        /// </summary>
        [DataMember]
        public virtual Guid MessageGuid { get; set; }
        /// <summary>
        /// No constructor fills To, Cc or Bcc, so each is null unless the client sets it.
        /// </summary>
        [DataMember]
        public virtual List<string> To { get; set; }
        [DataMember]
        public virtual List<string> Cc { get; set; }
        [DataMember]
        public virtual List<string> Bcc { get; set; }
        [DataMember]
        public virtual string Subject { get; set; }
        [DataMember]
        public virtual string Body { get; set; }
        [DataMember]
        public virtual string BodyFormat { get; set; }
        [DataMember]
        public virtual DateTime? ExpiryDate { get; set; }
        [DataMember]
        public virtual string ExpiryGroup { get; set; }
        /// <summary>
        /// A nested object that is null when the client leaves it out.
        /// </summary>
        [DataMember]
        public virtual MessageOptions MessageOptions { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class SaveMessageResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
