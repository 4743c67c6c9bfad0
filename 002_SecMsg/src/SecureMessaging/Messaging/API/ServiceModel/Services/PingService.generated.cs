/*
 * Public GET with no parameters. The response reports a build string plus integer Version and
 * MinSupportedVersion values, which a client can compare against its own version number, while
 * ResponseStatus carries errors.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/public/ping", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class Ping
        : IReturn<PingResponse>
    {
        public Ping()
        {
        }
    }

    [DataContract]
    [ComVisible(false)]
    public class PingResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual string Build { get; set; }
        [DataMember]
        public virtual int Version { get; set; }
        [DataMember]
        public virtual int MinSupportedVersion { get; set; }
    }
}
