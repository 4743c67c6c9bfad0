using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Sends a saved message. With SendNotification false the service mails no notification and
    /// returns its body in the NotificationFormats asked ("HTML", "TEXT"). InviteNewUsers lets
    /// unregistered recipients in; CraCode answers a challenge.
    /// </summary>
    [Route("/messages/{MessageGuid}/send", "PUT")]
    [Route("/v1/messages/{MessageGuid}/send", "PUT")]
    [DataContract]
    [ComVisible(false)]
    public class SendMessage
        : IReturn<SendMessageResponse>
    {
        [DataMember]
        public virtual Guid MessageGuid { get; set; }
        [DataMember]
        public virtual bool InviteNewUsers { get; set; }
        [DataMember]
        public virtual bool SendNotification { get; set; }
        [DataMember]
        public virtual bool SendEmailNotification { get; set; }
        [DataMember]
        public virtual List<string> NotificationFormats { get; set; }
        [DataMember]
        public virtual string Password { get; set; }
        [DataMember]
        public virtual string CraCode { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class SendMessageResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// True when the service mailed the notification itself.
        /// </summary>
        [DataMember]
        public virtual bool NotificationSent { get; set; }
        [DataMember]
        public virtual string NotificationBodyHtml { get; set; }
        [DataMember]
        public virtual string NotificationBodyText { get; set; }
    }
}
