/*
 * Parameterless GET for the current user's extensions. The route alone selects the operation, and
 * IReturn lets a ServiceStack typed client deserialize the reply as GetUserExtensionsResponse.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using ServiceStack;
using SecureMessaging.Messaging.API.ServiceModel.Entities;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [Route("/v1/user/extensions", "GET")]
    [DataContract]
    public class GetUserExtensions
        : IReturn<GetUserExtensionsResponse>
    {
        public GetUserExtensions()
        {
        }
    }

    [DataContract]
    public class GetUserExtensionsResponse
    {
        public GetUserExtensionsResponse()
        {
            // Starts as an empty list, so readers can iterate without a null check.
            Extensions = new List<Extension>{};
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<Extension> Extensions { get; set; }
    }
}
