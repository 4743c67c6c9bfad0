using System.Runtime.Serialization;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// The folder comes back as a zip stream, so the answer has no members.
    /// </summary>
    [DataContract]
    public class DownloadFolderResponse
    {
    }
}
