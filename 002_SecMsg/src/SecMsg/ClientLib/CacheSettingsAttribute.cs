using System;

namespace SecMsg.ClientLib
{
    /// <summary>
    /// Marks a request whose answers ClientCache keeps; an entry older than ExpirationInDays (when
    /// set) counts as absent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class CacheSettingsAttribute : Attribute
    {
        public double ExpirationInDays { get; set; }
    }
}
