/*
 * GET contract with two routes: /profiler without a key, and /profiler/{Key}, where ServiceStack
 * binds the path segment to Key. Only ResponseStatus comes back.
 */
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/profiler", "GET")]
    [Route("/profiler/{Key}", "GET")]
    [DataContract]
    public class Profiler
        : IReturn<ProfilerResponse>
    {
        [DataMember]
        public virtual string Key { get; set; }
    }

    [DataContract]
    public class ProfilerResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
