using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.API.ServiceModel
{
    /// <summary>
    /// Whether mail to a domain travels encrypted (its mail servers take TLS).
    /// </summary>
    [Route("/v1/public/domains/{Domain}", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class PublicValidateDomain
        : IReturn<PublicValidateDomainResponse>
    {
        [DataMember]
        public virtual string Domain { get; set; }
    }

    /// <summary>
    /// IsEncrypted is null when the directory could not tell.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class PublicValidateDomainResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual bool? IsEncrypted { get; set; }
    }
}
