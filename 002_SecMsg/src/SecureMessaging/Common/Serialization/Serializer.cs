using Newtonsoft.Json;

namespace SecureMessaging.Common.Serialization
{
    /// <summary>
    /// The JSON text form of the objects the add-in keeps in its settings and hands to QueueMonitor.
    /// Newtonsoft's attributes apply ([JsonIgnore] leaves a member out).
    /// </summary>
    public static class Serializer
    {
        public static string Serialize<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string text)
        {
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}
