/*
 * Copies a non-generic collection into a typed List<T> by passing it to the given CComContainer's
 * AddRange and returning that result.
 */
using System.Collections;
using System.Collections.Generic;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class OutlookCollectionsExtensions
    {
        public static List<T> ToList<T>(this IEnumerable collection, CComContainer cc) where T : class
        {
            return cc.AddRange<T>(collection);
        }
    }
}
