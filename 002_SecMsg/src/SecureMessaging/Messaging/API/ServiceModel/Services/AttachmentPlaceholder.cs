using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    /// <summary>
    /// An attachment the service created before its bytes arrive, and how they are to be sent:
    /// ChunkCount chunks of ChunkSize bytes, numbered from 1.
    /// </summary>
    [DataContract]
    [ComVisible(false)]
    public class AttachmentPlaceholder
    {
        [DataMember]
        public virtual Guid AttachmentGuid { get; set; }
        [DataMember]
        public virtual string FileName { get; set; }
        [DataMember]
        public virtual long FileSize { get; set; }
        [DataMember]
        public virtual long ChunkSize { get; set; }
        [DataMember]
        public virtual int ChunkCount { get; set; }
    }
}
