/*
 * Reads service version information from response headers: the message API version string, and the
 * service and user settings version numbers. A missing header gives an empty string or -1.
 * TestApiVersion then checks whether the reported API version is at least a requested
 * major.minor.patch.
 */
using NLog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SecMsg.ClientLib
{
    public class SecureMessagingClientStatus
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public string MessageApiVersion { get; private set; }
        public int SettingsVersion { get; private set; }
        public int UserSettingsVersion { get; private set; }

        public SecureMessagingClientStatus(string messageApiVersion, int settingsVersion, int userSettingsVersion)
        {
            MessageApiVersion = messageApiVersion;
            SettingsVersion = settingsVersion;
            UserSettingsVersion = userSettingsVersion;
        }

        public static SecureMessagingClientStatus FromHeaders(IList<Parameter> headers)
        {
            var msgApiVersion = headers.FirstOrDefault(h => h.Name == "x-sm-msgapi-version");
            var svcSettingsVersion = headers.FirstOrDefault(h => h.Name == "x-sm-service-settings-version");
            var userSettingsVersion = headers.FirstOrDefault(h => h.Name == "x-sm-user-settings-version");

            logger.Trace($"Connected to message api service version: {msgApiVersion}, settings version: {svcSettingsVersion}, user settings: {userSettingsVersion}.");

            // The first header with each name wins. Convert.ToInt32 throws if a settings-version
            // header is present but its value is not numeric.
            return new SecureMessagingClientStatus(
                msgApiVersion != null ? Convert.ToString(msgApiVersion.Value) : string.Empty,
                svcSettingsVersion != null ? Convert.ToInt32(svcSettingsVersion.Value) : -1,
                userSettingsVersion != null ? Convert.ToInt32(userSettingsVersion.Value) : -1
                );
        }

        public bool TestApiVersion(int major, int minor, int patch = 0)
        {
            logger.Trace($"Testing api version. Requested {major}.{minor}.{patch}. Current: {this.MessageApiVersion}.");
            var current = this.MessageApiVersion;
            
            if (current == null) return false;
            
            var bits = current.Split('.');
            if (bits.Length != 4) return false;
            
            if (int.TryParse(bits[0], out int currentMajor) && int.TryParse(bits[1], out int currentMinor) && int.TryParse(bits[2], out int currentPatch))
            {
                // Compares major, then minor, then patch. For example, current 2.1.5.x against a
                // request for 2.1.3 passes on the patch check, while 2.0.9.x against 2.1.0 fails
                // because its minor is lower.
                if (currentMajor > major) return true;
                if (currentMajor == major && currentMinor > minor) return true;
                if (currentMajor == major && currentMinor == minor && currentPatch >= patch) return true;
                return false;
            }
            
            return false;
        }
    }
}
