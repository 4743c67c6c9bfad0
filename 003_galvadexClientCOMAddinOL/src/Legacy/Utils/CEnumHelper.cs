using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace galvadex.Client.COMAddin.OL.Legacy.Utils
{
    /// <summary>
    /// Text forms of the legacy enumerations: a member's [Description] (its stored text), and the
    /// two-letter retrieval status codes that lead an E2K signature.
    /// </summary>
    public static class CEnumHelper
    {
        /// <summary>The member's [Description], or its name when it has none.</summary>
        public static string GetEnumDescription(this Enum value)
        {
            if (value == null)
                return string.Empty;
            var name = value.ToString();
            var field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false)
                .OfType<DescriptionAttribute>()
                .FirstOrDefault();
            return description?.Description ?? name;
        }

        /// <summary>
        /// The member whose description, or else whose name, equals the text (ignoring case).
        /// False, with the default value, when none does.
        /// </summary>
        public static bool TryGetEnumValue<T>(string sText, out T value) where T : struct
        {
            value = default(T);
            if (string.IsNullOrEmpty(sText) || !typeof(T).IsEnum)
                return false;
            foreach (T member in Enum.GetValues(typeof(T)))
            {
                if (string.Equals(((Enum)(object)member).GetEnumDescription(), sText, StringComparison.OrdinalIgnoreCase))
                {
                    value = member;
                    return true;
                }
            }
            return Enum.TryParse(sText, true, out value) && Enum.IsDefined(typeof(T), value);
        }

        /// <summary>The two-letter code of a retrieval status, as it leads the text of an E2K signature.</summary>
        public static string RetrievalStatusToString(Ee2mRetrievalStatus eStatus)
        {
            switch (eStatus)
            {
                case Ee2mRetrievalStatus.rsAvailable: return "IM";
                case Ee2mRetrievalStatus.rsNotRetrieved: return "NR";
                case Ee2mRetrievalStatus.rsRetrieved: return "RT";
                case Ee2mRetrievalStatus.rsHidden: return "HD";
                case Ee2mRetrievalStatus.rsPelleMex: return "PM";
                default: return "UK";
            }
        }

        /// <summary>The status a two-letter code stands for; unknown codes give rsUnknown.</summary>
        internal static Ee2mRetrievalStatus RetrievalStatusFromString(string sCode)
        {
            foreach (Ee2mRetrievalStatus status in Enum.GetValues(typeof(Ee2mRetrievalStatus)))
                if (string.Equals(RetrievalStatusToString(status), sCode, StringComparison.OrdinalIgnoreCase))
                    return status;
            return Ee2mRetrievalStatus.rsUnknown;
        }
    }
}
