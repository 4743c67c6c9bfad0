/*
 * DELETE that detaches a label from a message. LabelGuid and MessageGuid are bound from the route
 * segments of the same names, and the response holds only ResponseStatus.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/v1/labels/{LabelGuid}/messages/{MessageGuid}", "DELETE")]
    [DataContract]
    public class RemoveMessageLabel
        : IReturn<RemoveMessageLabelResponse>
    {
        [DataMember]
        public virtual Guid MessageGuid { get; set; }
        [DataMember]
        public virtual Guid LabelGuid { get; set; }
    }

    [DataContract]
    public class RemoveMessageLabelResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
