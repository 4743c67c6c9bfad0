/*
 * Runs async delegates to completion on the calling thread inside the scope returned by
 * NoSynchronizationContextScope.Enter. Also turns a CancellationToken into a task that completes
 * when the token is canceled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SecMsg.ClientLib.Extensions
{
    // https://stackoverflow.com/questions/18033198/call-an-async-method-synchronously
    // https://stackoverflow.com/questions/19685887/how-to-get-the-async-methods-to-run-synchronously
    // https://medium.com/rubrikkgroup/understanding-async-await-2-aa352f3ff31e
    public static class TaskExtensions
    {
        public static T Sync<T>(this Func<Task<T>> actionTask)
        {
            using (NoSynchronizationContextScope.Enter())
            {
                var res = actionTask();
                // Wait rethrows a task failure wrapped in an AggregateException, which
                // GetInnerExceptions can flatten.
                res.Wait();
                return res.Result;
            }
        }

        public static void Sync(this Func<Task> actionTask)
        {
            using (NoSynchronizationContextScope.Enter())
            {
                var res = actionTask();
                res.Wait();
            }
        }

        public static async Task AsTask(this CancellationToken token)
        {
            var tcs = new TaskCompletionSource<bool>();

            // The task completes normally rather than as canceled, so awaiting it resumes without
            // an exception.
            token.Register(state => ((TaskCompletionSource<bool>)state).SetResult(true), tcs);

            await tcs.Task;
        }
    }
}
