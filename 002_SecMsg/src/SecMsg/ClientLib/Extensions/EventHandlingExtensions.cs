/*
 * Invokes the handler only when there is at least one subscriber, so raising an event with no
 * subscribers does nothing.
 */
using System;

namespace SecMsg.ClientLib.Extensions
{
    internal static class EventHandlingExtensions 
    {
        internal static void RaiseEvent<T>(this EventHandler<T> handler, Object sender, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
