using System;
using System.Collections;
using System.Collections.Generic;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Error handlers by key, filled with a collection or index initializer. A key with no handler
    /// goes to the default handler given to the constructor.
    /// </summary>
    public class ErrorHandlerCollection<TKey, TData> : IEnumerable<KeyValuePair<TKey, Action<TData>>>
    {
        private readonly Dictionary<TKey, Action<TData>> handlers = new Dictionary<TKey, Action<TData>>();

        private readonly Action<TData> defaultHandler;

        public ErrorHandlerCollection(Action<TData> defaultHandler)
        {
            this.defaultHandler = defaultHandler;
        }

        /// <summary>
        /// Sets the handler of a key, replacing any earlier one.
        /// </summary>
        public Action<TData> this[TKey key]
        {
            set { handlers[key] = value; }
        }

        /// <summary>
        /// Adds the handler of a key; a key given twice throws.
        /// </summary>
        public void Add(TKey key, Action<TData> handler)
        {
            handlers.Add(key, handler);
        }

        public void HandleError(TKey key, TData data)
        {
            Action<TData> handler;
            if (!handlers.TryGetValue(key, out handler))
            {
                handler = defaultHandler;
            }

            handler?.Invoke(data);
        }

        public IEnumerator<KeyValuePair<TKey, Action<TData>>> GetEnumerator()
        {
            return handlers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
