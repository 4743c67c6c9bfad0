using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace galvadex.Client.COMAddin.OL.Implementation
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one in order, so every item raises its own CollectionChanged (the
        /// view models' handlers read NewItems). Null items are added like any other.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
