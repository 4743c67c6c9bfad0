using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using NLog;
using torvelia.Client.ToolbarUi.Utilities;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// Holds one Outlook object for as long as its owner needs it. SetValue keeps a wrapper of its
    /// own, so the caller may release the object it passed in. GetCopy hands out another wrapper,
    /// released with the container given, so the held one stays valid.
    /// </summary>
    public class RcwHolder<T> : IDisposable, ICopyObjects<T> where T : class
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly object sync = new object();
        private readonly string name;
        private readonly string createdAt;
        private T value;
        private string setAt;

        internal RcwHolder(string name, string createdAt)
        {
            this.name = name;
            this.createdAt = createdAt;
        }

        /// <summary>
        /// Raised by Dispose and DisposeFinal while Value still holds the object, so listeners can
        /// detach from it.
        /// </summary>
        public event EventHandler<RcwHolderDisposingEventArgs> Disposing;

        public T Value
        {
            get
            {
                lock (sync)
                {
                    return value;
                }
            }
        }

        public bool HasValue => Value != null;

        /// <summary>
        /// The previous object, if any, is released. A null clears the holder.
        /// </summary>
        public void SetValue(T newValue,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            var own = newValue == null ? null : CopyRcw(newValue);
            T previous;
            lock (sync)
            {
                previous = value;
                value = own;
                setAt = SourceFormatter.GetLocationString<T>(memberName, sourceFilePath, sourceLineNumber);
            }

            logger.Trace("{0} ({1}) set at {2}", name, createdAt, setAt);
            if (previous != null && !ReferenceEquals(previous, own))
            {
                Release(previous, false);
            }
        }

        /// <summary>
        /// Returns null when nothing is held. The container must be a CComContainer; the copy is
        /// added to it and released when it is disposed.
        /// </summary>
        public T GetCopy(IDisposable container)
        {
            var cc = container as CComContainer;
            if (cc == null)
            {
                throw new ArgumentException("The copy of a held Outlook object must go into a CComContainer.", nameof(container));
            }

            var current = Value;
            if (current == null)
            {
                return null;
            }

            return cc.Add(CopyRcw(current), name, createdAt);
        }

        /// <summary>
        /// Releases this holder's reference to the object. The holder can be given a new value
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            Clear(false);
        }

        /// <summary>
        /// Like Dispose, but releases every reference the wrapper holds; used by the last owner of
        /// an item.
        /// </summary>
        public void DisposeFinal()
        {
            Clear(true);
        }

        private void Clear(bool final)
        {
            if (Value == null)
            {
                return;
            }

            try
            {
                Disposing?.Invoke(this, new RcwHolderDisposingEventArgs());
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "A Disposing handler of {0} failed.", name);
            }

            T previous;
            lock (sync)
            {
                previous = value;
                value = null;
            }

            if (previous != null)
            {
                Release(previous, final);
            }
        }

        /// <summary>
        /// A COM object gets a wrapper of its own, so releasing one wrapper leaves the other valid.
        /// Any other object is shared as it is.
        /// </summary>
        private static T CopyRcw(T obj)
        {
            if (!Marshal.IsComObject(obj))
            {
                return obj;
            }

            IntPtr unknown = Marshal.GetIUnknownForObject(obj);
            try
            {
                return (T)Marshal.GetUniqueObjectForIUnknown(unknown);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        private void Release(T obj, bool final)
        {
            if (!Marshal.IsComObject(obj))
            {
                return;
            }

            try
            {
                if (final)
                {
                    Marshal.FinalReleaseComObject(obj);
                }
                else
                {
                    Marshal.ReleaseComObject(obj);
                }
            }
            catch (Exception ex)
            {
                logger.Info(ex, "Releasing {0} failed.", name);
            }
        }
    }

    /// <summary>
    /// Raised when an RcwHolder is about to release its object.
    /// </summary>
    public class RcwHolderDisposingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Makes RcwHolders and remembers them, weakly, so that the add-in's shutdown can release
    /// whatever is still held.
    /// </summary>
    public static class RcwHolderFactory
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static readonly List<WeakReference<IDisposable>> holders = new List<WeakReference<IDisposable>>();

        public static RcwHolder<T> Create<T>(
            [CallerMemberName] string name = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0) where T : class
        {
            var holder = new RcwHolder<T>(name, $"{sourceFilePath}:{sourceLineNumber}");
            lock (holders)
            {
                // Holders already collected are dropped here, so the list stays as long as the
                // live ones.
                holders.RemoveAll(w => !w.TryGetTarget(out _));
                holders.Add(new WeakReference<IDisposable>(holder));
            }
            return holder;
        }

        public static void DisposeAll()
        {
            List<IDisposable> live = new List<IDisposable>();
            lock (holders)
            {
                foreach (var weak in holders)
                {
                    if (weak.TryGetTarget(out var holder))
                    {
                        live.Add(holder);
                    }
                }
                holders.Clear();
            }

            logger.Info($"Shutdown: Disposing of {live.Count} RcwHolder instances.");
            foreach (var holder in live)
            {
                try
                {
                    holder.Dispose();
                }
                catch (Exception ex)
                {
                    logger.Info(ex, "Disposing an RcwHolder failed.");
                }
            }
        }
    }
}
