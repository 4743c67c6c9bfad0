using System;
using System.Linq;
using System.Reflection;
using torvelia.Client.ToolbarUi;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class PelleMexParticipantExtensions
    {
        private static readonly PropertyInfo[] Properties = typeof(PelleMexParticipant)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
            .ToArray();

        /// <summary>
        /// Fills in what the other participant lacks from this one: a name, user, time or tooltip
        /// that is null or empty there, and a tracking state ("opened", "retrieved" ...) that is
        /// false there but true here. What the other participant has is kept, so a newer list
        /// keeps its own values and only gains what an earlier load already knew.
        /// </summary>
        public static void CopyToIfMissing(this PelleMexParticipant source, PelleMexParticipant target)
        {
            if (source == null || target == null)
            {
                return;
            }
            foreach (var property in Properties)
            {
                var value = property.GetValue(source);
                if (IsMissing(value) || !IsMissing(property.GetValue(target)))
                {
                    continue;
                }
                property.SetValue(target, value);
            }
        }

        private static bool IsMissing(object value)
        {
            switch (value)
            {
                case null:
                    return true;
                case string text:
                    return text.Length == 0;
                case bool flag:
                    return !flag;
                case Guid guid:
                    return guid == Guid.Empty;
                default:
                    return false;
            }
        }
    }
}
