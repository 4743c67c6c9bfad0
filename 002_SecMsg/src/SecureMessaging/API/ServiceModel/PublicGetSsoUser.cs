using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.API.ServiceModel
{
    /// <summary>
    /// How a user of a portal signs in: an empty result means no single sign-on.
    /// </summary>
    [Route("/v1/public/services/{ServiceGuid}/ssoUsers", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class PublicGetSsoUser
        : IReturn<PublicGetSsoUserResponse>
    {
        [DataMember]
        public virtual Guid ServiceGuid { get; set; }
        [DataMember]
        public virtual string EmailAddress { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class PublicGetSsoUserResponse
    {
        public PublicGetSsoUserResponse()
        {
            Results = new List<SsoUser>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<SsoUser> Results { get; set; }
    }

    /// <summary>
    /// SsoProxyUrl is the identity proxy the user signs in through when SsoEnabled.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class SsoUser
    {
        [DataMember]
        public virtual bool? SsoEnabled { get; set; }
        [DataMember]
        public virtual string SsoProxyUrl { get; set; }
    }
}
