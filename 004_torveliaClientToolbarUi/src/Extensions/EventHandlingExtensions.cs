using System;

namespace torvelia.Client.ToolbarUi.Extensions
{
    internal static class EventHandlingExtensions
    {
        /// <summary>Raises the event when it has handlers.</summary>
        internal static void RaiseEvent<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            handler?.Invoke(sender, e);
        }
    }
}
