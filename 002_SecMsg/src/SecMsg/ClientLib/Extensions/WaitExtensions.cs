using System;
using System.Threading.Tasks;
using System.Threading;

namespace SecMsg.ClientLib.Extensions
{
    public static class WaitExtensions
    {
        public static Task AsTask(this WaitHandle handle)
        {
            // Without an explicit timeout the wait gives up after 24 hours, and the task is then
            // cancelled.
            return AsTask(handle, TimeSpan.FromHours(24));
        }

        public static Task AsTask(this WaitHandle handle, TimeSpan timeout)
        {
            var tcs = new TaskCompletionSource<object>();
            // A timeout cancels the task rather than completing it, so awaiting callers see
            // TaskCanceledException.
            var registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) =>
            {
                var localTcs = (TaskCompletionSource<object>)state;
                if (timedOut)
                    localTcs.TrySetCanceled();
                else
                    localTcs.TrySetResult(null);
            }, tcs, timeout, executeOnlyOnce: true);
            // The registration is released once the wait completes or times out. Callers receive
            // the original task, so awaiting it surfaces the cancellation.
            tcs.Task.ContinueWith((_, state) => ((RegisteredWaitHandle)state).Unregister(null), registration);
            return tcs.Task;
        }
    }
}
