/*
 * Parses strings into enum values by matching declared member names case-insensitively; the
 * equality and conversion helpers both rely on that one parse, and a failed match gives
 * default(T).
 */
using System;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;

namespace SecMsg.ClientLib.Extensions
{
    public static class EnumConverter
    {
        public static bool EnumTryParse<T>(this string input, out T theEnum)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Only declared names can match, so a numeric string such as "1" returns false
                // even when that value exists.
                var validValues = Enum.GetNames(typeof(T));
                foreach (var valueName in validValues)
                {
                    if (valueName.Equals(input, StringComparison.CurrentCultureIgnoreCase))
                    {
                        theEnum = (T)Enum.Parse(typeof(T), input, true);
                        return true;
                    }
                }
            }

            theEnum = default(T);
            return false;
        }

        public static bool EnumEquals<T>(this string input, T enumValue)
        {
            T parsedType;

            parsedType = default(T);
            return EnumTryParse(input, out parsedType) && object.Equals(parsedType, enumValue);
        }

        public static T Convert<T>(this string text)
        {
            T status;
            EnumTryParse(text, out status);
            return status;
        }
    }
}
