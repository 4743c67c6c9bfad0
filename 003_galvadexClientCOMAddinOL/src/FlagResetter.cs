using System;
using System.Reflection;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// Sets a bool property of T (static when obj is null, private allowed) to true for the
    /// lifetime of the scope. Dispose puts back the value it had before, so scopes can nest.
    /// </summary>
    public sealed class FlagResetter<T> : IDisposable
    {
        private const BindingFlags AnyProperty =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        private readonly object obj;
        private readonly PropertyInfo property;
        private readonly bool previous;
        private bool disposed;

        public FlagResetter(object obj, string propertyName)
        {
            this.obj = obj;
            property = typeof(T).GetProperty(propertyName, AnyProperty);
            if (property == null || property.PropertyType != typeof(bool))
            {
                throw new ArgumentException($"{typeof(T).Name} has no bool property '{propertyName}'.", nameof(propertyName));
            }

            previous = (bool)property.GetValue(obj);
            property.SetValue(obj, true);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            property.SetValue(obj, previous);
        }
    }
}
