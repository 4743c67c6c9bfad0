using System;
using System.Collections.Generic;

namespace SecMsg.ClientLib.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The type itself, then its base types up to object.
        /// </summary>
        public static IEnumerable<Type> BaseTypesAndSelf(this Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                yield return t;
        }
    }
}
