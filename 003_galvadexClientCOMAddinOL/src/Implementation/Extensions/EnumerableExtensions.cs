using System;
using System.Collections.Generic;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items in pages of the given size, in order; the last page may be shorter. With 60
        /// items and size 25 that gives 25, 25 and 10. Each page is a list of its own.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> items, int size)
        {
            if (size < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(size), "A page holds at least one item.");
            }

            var page = new List<T>(size);
            foreach (var item in items)
            {
                page.Add(item);
                if (page.Count == size)
                {
                    yield return page;
                    page = new List<T>(size);
                }
            }
            if (page.Count > 0)
            {
                yield return page;
            }
        }
    }
}
