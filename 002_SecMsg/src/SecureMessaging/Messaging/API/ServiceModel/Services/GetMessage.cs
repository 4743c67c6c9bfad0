using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;
using SecMsg.ClientLib;
using SecureMessaging.Messaging.API.ServiceModel.Entities;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Reads a message. RetrieveBody false leaves the body out. A message that needs a password
    /// takes it in the header x-sm-password (Base64 of its UTF-8 bytes).
    /// </summary>
    [Route("/messages/{MessageGuid}", "GET")]
    [Route("/v1/messages/{MessageGuid}", "GET")]
    [DataContract]
    [ComVisible(false)]
    [CacheSettings]
    public class GetMessage
        : IReturn<GetMessageResponse>
    {
        [DataMember]
        public virtual Guid MessageGuid { get; set; }
        [DataMember]
        public virtual bool? RetrieveBody { get; set; }
    }

    /// <summary>
    /// The message's summary with its body and what the reader needs besides: why it was
    /// recalled or unshared, the download-all zips prepared for it and its public extensions.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class GetMessageResponse
        : MessageSummary, ISecureMessagingResponse
    {
        public GetMessageResponse()
        {
            Shares = new List<MessageShare>();
            DownloadAll = new List<DownloadAllSummary>();
            Extensions = new List<Extension>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual string Body { get; set; }
        [DataMember]
        public virtual string RecallReason { get; set; }
        [DataMember]
        public virtual List<MessageShare> Shares { get; set; }
        [DataMember]
        public virtual List<DownloadAllSummary> DownloadAll { get; set; }
        [DataMember]
        public virtual List<Extension> Extensions { get; set; }
    }
}
