/*
 * Lets one caller await a value that another caller supplies later under the same string key.
 * AddHook registers a wait event and awaits it. TriggerHook removes that event, stores the value
 * and sets the event, and the awaiting side then takes the value and casts it.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Extensions;
using SecMsg.ClientLib.Extensions;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace galvadex.Client.COMAddin.OL.Implementation.Messages
{
    public static class SecureMessagingEventHook
    {
        private static ConcurrentDictionary<string, ManualResetEventSlim> evts = new ConcurrentDictionary<string, ManualResetEventSlim>();
        private static ConcurrentDictionary<string, object> results = new ConcurrentDictionary<string, object>();

        public static void TriggerHook(string key, object arg)
        {
            ManualResetEventSlim evt = null;
            // A trigger whose key has no registered hook is dropped, so AddHook must be called
            // first.
            if (evts.TryRemove(key, out evt))
            {
                results[key] = arg;
                evt.Set();
            }
        }

        public static async Task<T> AddHook<T>(string key) where T : class
        {
            ManualResetEventSlim evt = new ManualResetEventSlim(false);
            evts.TryAdd(key, evt);
            await evt.WaitHandle.AsTask();
            if (results.TryRemove(key, out var result))
            {
                return result as T;
            }
            return null;
        }
    }
}
