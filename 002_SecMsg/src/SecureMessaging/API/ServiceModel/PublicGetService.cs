using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;
using SecureMessaging.API.ServiceModel.Enumerations;


namespace SecureMessaging.API.ServiceModel
{
    /// <summary>
    /// The directory's public record of one portal (service).
    /// </summary>
    [Route("/v1/public/services/{ServiceGuid}", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class PublicGetService
        : IReturn<PublicGetServiceResponse>
    {
        [DataMember]
        public virtual Guid ServiceGuid { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class PublicGetServiceResponse
    {
        public PublicGetServiceResponse()
        {
            Urls = new Dictionary<ServiceUrlType, string>();
            Branding = new Dictionary<string, string>();
            Authenticators = new List<string>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual string ServiceName { get; set; }
        [DataMember]
        public virtual ServiceStatus ServiceStatus { get; set; }
        [DataMember]
        public virtual bool SSOEnabled { get; set; }
        /// <summary>
        /// The addresses of the portal's services, by kind.
        /// </summary>
        [DataMember]
        public virtual Dictionary<ServiceUrlType, string> Urls { get; set; }
        /// <summary>
        /// Image links by size key ("24x", "48x", "64x", "Banner", "PoweredBy").
        /// </summary>
        [DataMember]
        public virtual Dictionary<string, string> Branding { get; set; }
        [DataMember]
        public virtual List<string> Authenticators { get; set; }
    }
}
