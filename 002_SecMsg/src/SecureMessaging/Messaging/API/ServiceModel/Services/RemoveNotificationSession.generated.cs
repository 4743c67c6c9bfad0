/*
 * DELETE on the notifications path that takes a NotificationSessionToken Guid. The route has no
 * variable, so the token travels outside the path rather than as a segment.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/v1/notifications", "DELETE")]
    [DataContract]
    public class RemoveNotificationSession
        : IReturn<RemoveNotificationSessionResponse>
    {
        [DataMember]
        public virtual Guid NotificationSessionToken { get; set; }
    }

    [DataContract]
    public class RemoveNotificationSessionResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
