using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// Every answer of the service carries a ResponseStatus, null on success.
    /// </summary>
    public interface ISecureMessagingResponse
    {
        ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Any answer read for its status alone.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class GenericResponse
        : ISecureMessagingResponse
    {
        [DataMember]
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
