/*
 * Shapes shared by the chunked hash workflow. Each HashCalculationChunk describes one numbered
 * byte range, by size, start and end index, together with the URI to send it to.
 * HashCalculationResult names the algorithm and carries the computed value as text.
 */
using System.Runtime.Serialization;
using ServiceStack;


namespace SecureMessaging.Messaging.API.ServiceModel.Services
{
    [DataContract]
    public class HashCalculationChunk
    {
        [DataMember]
        public virtual int ChunkNumber { get; set; }
        [DataMember]
        public virtual long BytesSize { get; set; }
        [DataMember]
        public virtual long ByteStartIndex { get; set; }
        [DataMember]
        public virtual long ByteEndIndex { get; set; }
        [DataMember]
        public virtual string UploadUri { get; set; }
    }

    public class HashCalculationResult
    {
        [DataMember]
        public virtual string HashAlgorithm { get; set; }
        [DataMember]
        public virtual string HashValue { get; set; }
    }
}
