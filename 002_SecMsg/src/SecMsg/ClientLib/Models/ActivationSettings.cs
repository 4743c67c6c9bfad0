using System;

namespace SecMsg.ClientLib.Models
{
    /// <summary>
    /// Data regarding the activation of a portal.
    /// </summary>
    public class ActivationSettings
    {
        /// <summary>
        /// Nullable; null means no message GUID is recorded.
        /// </summary>
        public Guid? LastSentMessageGuid { get; set; }
    }
}
