/*
 * Returns the value stored for a key, or `default(U)` (null or zero) when the key is absent.
 */
using System.Collections.Generic;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class DictionaryExtensions
    {
        public static U TryGet<T, U>(this Dictionary<T, U> d, T key)
        {
            if (d.TryGetValue(key, out var u))
            {
                return u;
            }
            return default;
        }
    }
}
