using System;
using System.Collections.Generic;
using System.Linq;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Reads the feature flags a portal publishes in its public settings.
    /// </summary>
    public static class FeatureFlagUtils
    {
        /// <summary>
        /// True when the portal lists the flag by name, compared without case; a portal that
        /// publishes no flags has none enabled.
        /// </summary>
        public static bool IsFeatureFlagEnabled(IEnumerable<string> featureFlags, FeatureFlagEnum featureFlag)
        {
            if (featureFlags == null)
            {
                return false;
            }
            var name = featureFlag.ToString();
            return featureFlags.Any(f => string.Equals(f?.Trim(), name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
