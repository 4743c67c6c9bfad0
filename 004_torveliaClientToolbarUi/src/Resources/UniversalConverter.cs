using System;
using System.Collections.Concurrent;
using torvelia.Client.ToolbarUi.Utilities;

namespace torvelia.Client.ToolbarUi.Resources
{
    /// <summary>
    /// The display text of enum values: the text of the resource key in the value's Description,
    /// or its name when it has none. Texts are kept once read; Initialize drops them so they are
    /// read again in the current culture.
    /// </summary>
    public static class UniversalConverter
    {
        private static readonly ConcurrentDictionary<Enum, string> texts = new ConcurrentDictionary<Enum, string>();

        public static void Initialize()
        {
            texts.Clear();
        }

        public static string ConvertToString(Enum value)
        {
            if (value == null)
                return null;
            return texts.GetOrAdd(value, v => SecMsgResources.Instance[EnumHelper.GetEnumDescription(v)]);
        }
    }
}
