using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Listens to the messages of a window it is assigned to (AssignHandle). A handler set for a
    /// message id sees the message first; when it returns true the message is taken as handled and
    /// not passed on to the window.
    /// </summary>
    public class SubclassHwnd : NativeWindow
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly Dictionary<int, Func<Message, bool>> handlers = new Dictionary<int, Func<Message, bool>>();

        /// <summary>
        /// Sets the handler of a message id; null removes it.
        /// </summary>
        public Func<Message, bool> this[int message]
        {
            set
            {
                lock (handlers)
                {
                    if (value == null)
                    {
                        handlers.Remove(message);
                    }
                    else
                    {
                        handlers[message] = value;
                    }
                }
            }
        }

        protected override void WndProc(ref Message m)
        {
            Func<Message, bool> handler;
            lock (handlers)
            {
                handlers.TryGetValue(m.Msg, out handler);
            }

            if (handler != null)
            {
                bool handled = false;
                try
                {
                    handled = handler(m);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"Handling window message 0x{m.Msg:X4} failed.");
                }

                if (handled)
                {
                    return;
                }
            }

            base.WndProc(ref m);
        }
    }
}
