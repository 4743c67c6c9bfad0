using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.API.ServiceModel
{
    /// <summary>
    /// The settings the directory keeps for a portal; null Names asks for all of them. The caller
    /// proves its session with the header x-sm-msgapi-token.
    /// </summary>
    [Route("/v1/services/{ServiceGuid}/settings", "GET")]
    [DataContract]
    [ComVisible(false)]
    public class TempGetServiceSettings
        : IReturn<TempGetServiceSettingsResponse>
    {
        [DataMember]
        public virtual Guid ServiceGuid { get; set; }
        [DataMember]
        public virtual List<string> Names { get; set; }
    }

    [DataContract]
    [ComVisible(false)]
    public class TempGetServiceSettingsResponse
    {
        public TempGetServiceSettingsResponse()
        {
            ServiceSettings = new List<ServiceSetting>();
        }

        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
        [DataMember]
        public virtual List<ServiceSetting> ServiceSettings { get; set; }
    }

    /// <summary>
    /// One setting as text: a plain value, a comma list, or "true"/"false".
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class ServiceSetting
    {
        [DataMember]
        public virtual string Name { get; set; }
        [DataMember]
        public virtual string Value { get; set; }
    }
}
