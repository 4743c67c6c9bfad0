/*
 * Moves work onto Outlook's UI thread and off it, reporting completion through tasks. The
 * constructor records the creating thread as the UI thread and, when it can, a TaskScheduler built
 * from that thread's synchronization context. Run and RunAndWait call the action at once when
 * already on that thread; otherwise they queue it through addin.InvokeFuncInMainThread and signal
 * through a TaskCompletionSource. RunInUIThread variants prefer the scheduler-backed TaskFactory
 * and fall back to Run. Overloads taking COM arguments copy each one with CopyRCW on the calling
 * thread and keep the copies in a CComContainer while the action runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Async
{
    public class OutlookTaskRunner
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly AddinModule addin;
        private TaskFactory uiTaskFactory;
        private TaskScheduler uiScheduler;
        /// <summary>
        /// Static and set by each constructor, so IsOutlookUIThread compares against the thread of
        /// the most recently built runner; managed thread ids start at 1, so before any
        /// construction no thread matches.
        /// </summary>
        private static int outlookUiThreadId;

        public static bool IsOutlookUIThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == outlookUiThreadId; }
        }

        public OutlookTaskRunner(AddinModule addin)
        {
            this.addin = addin;
            try
            {
                // FromCurrentSynchronizationContext throws when the constructing thread has no
                // synchronization context, leaving both fields null so later calls use the
                // InvokeFuncInMainThread path.
                uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                uiTaskFactory = new TaskFactory(uiScheduler);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Cannot create synchronization context. Falling back to Outlook thread synchronization.");
                uiScheduler = null;
                uiTaskFactory = null;
            }
            outlookUiThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// When the UI is already ready, the action runs inline on the calling thread instead of
        /// being marshaled.
        /// </summary>
        public async Task RunAfterUiReady(Action action)
        {
            if (AddinModule.IsUiReady)
            {
                action();
            }
            else
            {
                // Polls up to 10 times with 200 ms delays, about 2 seconds in all, and then runs
                // the action through Run whether or not the UI became ready.
                int timeoutTicks = 10;
                while (!AddinModule.IsUiReady && timeoutTicks > 0)
                {
                    logger.Info("Waiting for UI to be ready.");
                    timeoutTicks--;
                    await Task.Delay(200);
                    if (timeoutTicks == 0)
                    {
                        logger.Info("Waiting for UI timed out. Assuming it's ok...");
                    }
                }
                await Run(action);
            }
        }

        public Task Run(Action action)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            // On the UI thread the action runs synchronously, and any exception is stored in the
            // returned task rather than thrown to the caller.
            if (IsOutlookUIThread)
            {
                try
                {
                    action();
                    tcs.SetResult(true);
                    return tcs.Task;
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                    return tcs.Task;
                }
            }
            // Off the UI thread the action is queued to the main thread, and the returned task
            // completes only once that delegate has run.
            addin.InvokeFuncInMainThread(
                delegate
                {
                    try
                    {
                        action();
                        // if the action created a new task, then it's up to the action to set the result filter
                        if (tcs.Task.Status != TaskStatus.RanToCompletion)
                            tcs.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                    return false;
                }
            );
            return tcs.Task;

        }

        /// <summary>
        /// The result is captured by the closure and read after the blocking RunAndWait returns; an
        /// exception from func ends the call before default(T) is returned.
        /// </summary>
        public T RunAndWait<T>(Func<T> func)
        {
			
            T result = default(T);
			RunAndWait
			(
				delegate
				{
					result = func();
				}
			);
            return result;
        }
        private async Task<T> RunWithResult<T>(Func<T> func)
        {
            T result = default(T);

            await Run(
                delegate
                {
                    result = func();
                }
            );
            return result;
        }
        public void RunAndWait<T>(Action<T> action, T comArg1)
           
        {
            RunAndWaitComArgs(objs =>
            {
                // Single COM arguments travel as a one-element array so they share the copying
                // path, and they are cast back to T inside the UI-thread delegate.
                object[] copies = (object[])objs;
                action.Invoke((T)copies[0]);
            }, new object[] { comArg1 });
        }
        public async Task Run<T>(Action<T> action, T comArg1)
        {
            await RunComArgs(objs =>
            {
                object[] copies = (object[])objs;
                action.Invoke((T)copies[0]);
            }, new object[] { comArg1 });
        }
        public void RunAndWait<T1, T2>(Action<T1, T2> action, T1 comArg1, T2 comArg2)
        {
            RunAndWaitComArgs(objs =>
            {
                object[] copies = (object[])objs;
                action.Invoke((T1)copies[0], (T2)copies[1]);
            }, new object[] { comArg1, comArg2 });
        }
        private void RunAndWaitComArgs(Action<IEnumerable<object>> action, IEnumerable<object> comArgs)
        {

            // The copies are made on the calling thread before the switch, and the action receives
            // the copies, not the original references.
            object[] copies = comArgs.Select(co => co.CopyRCW()).ToArray();
            RunAndWait(delegate
            {
                using (CComContainer cc = new CComContainer())
                {
                    cc.AddRange(copies);
                    action(copies);
                }
            }
            );
        }
        private async Task RunComArgs(Action<IEnumerable<object>> action, IEnumerable<object> comArgs)
        {
            object[] copies = comArgs.Select(co => co.CopyRCW()).ToArray();

            await Run(delegate
            {
                using (CComContainer cc = new CComContainer())
                {
                    cc.AddRange(copies);
                    action(copies);
                }
            }
            );
        }
        /// <summary>
        /// Methods RunBackgroundTask*, RunTaskInBackground* are used for actions that the UI does not have to wait for.
        /// </summary>

        public async Task RunBackgroundTask<T>(Action<T> action, T comArg1)
        {
            // Failures are logged here and then rethrown, so the awaiting caller still observes
            // them.
            try
            {
                await RunBackgroundTaskWithComArgs(objs =>
                {
                    object[] copies = (object[])objs;
                    action.Invoke((T)copies[0]);
                }, new object[] { comArg1 });
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Background task failed.");
                throw;
            }
        }
        /// <summary>
        /// No thread switch is made: func starts on the calling thread, and the container holding
        /// the copy is disposed only after the returned task completes.
        /// </summary>
        public async Task<TResult> RunTaskInBackground<T, TResult>(Func<T, Task<TResult>> func, T comArg1)
        {
            T copy1 = comArg1.CopyRCW();
            using (CComContainer cc = new CComContainer())
            {
                cc.Add(copy1);
                return await func(copy1);
            }
        }

        public async Task RunTaskInBackground<T>(Func<T, Task> func, T comArg1)
        {
            T copy = comArg1.CopyRCW();
            using (CComContainer cc = new CComContainer())
            {
                cc.Add(copy);
                // Unlike the overload above, func runs on a thread-pool thread through Task.Run.
                await Task.Run(async () => await func(copy));
            }
        }

        private Task RunBackgroundTaskWithComArgs(Action<IEnumerable<object>> action, IEnumerable<object> comArgs)
        {
            // The current transaction is captured on the calling thread and resumed inside the
            // worker, so the background action continues it.
            var transaction  = OutlookTransaction.GetCurrentTransaction();
            object[] copies = comArgs.Select(co => co.CopyRCW()).ToArray();

            return Task.Factory.StartNew(delegate
            {
                OutlookTransaction.Continue(transaction);
                using (CComContainer cc = new CComContainer())
                {
                    cc.AddRange(copies);
                    action(copies);
                }
            });
        }

		/// <summary>
		/// RunAndWait for actions that do not require copies of their arguments
		/// </summary>
		public void RunAndWait(Action action)
		{
            // let the Action perform its own locking, if necessary
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            // On the UI thread the action's exceptions propagate directly; off it the calling
            // thread blocks in Wait, which wraps any exception in an AggregateException.
            if (IsOutlookUIThread)
            {
                action();
                return;
            }
			addin.InvokeFuncInMainThread (
				delegate {
					try {
						action ();
					// if the action created a new task, then it's up to the action to set the result filter
						if (tcs.Task.Status != TaskStatus.RanToCompletion)
							tcs.SetResult(true);
					} catch (Exception ex) {
						tcs.SetException(ex);
					}
					return false;
				}
			);
            tcs.Task.Wait();
		}

        /// <summary>
        /// Chooses in order: inline on the UI thread, the scheduler-backed factory when one was
        /// created, otherwise the InvokeFuncInMainThread path in Run.
        /// </summary>
        public async Task RunInUIThreadAsync(Action action)
        {
            if (IsOutlookUIThread)
            {
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                action();
                tcs.SetResult(true);
                await tcs.Task;
            }
            else if (uiTaskFactory != null)
            {
                Task task = uiTaskFactory.StartNew(action);
                await task;
            }
            else
            {
                await Run(action);
            }

        }

        public Task RunInUIThread(Action action)
        {
            if (IsOutlookUIThread)
            {
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                action();
                tcs.SetResult(true);
                return tcs.Task;
            }

            if (uiTaskFactory != null)
            {
                Task task = uiTaskFactory.StartNew(action);
                return task;

            }

            return Run(action);
        }

        public void RunAndWaitForUIThread(Action action)
        {
            if (IsOutlookUIThread)
            {
                action();
                return;
            }

            if (uiTaskFactory != null)
            {
                Task task = uiTaskFactory.StartNew(action);
                task.Wait();
                return;
            }

            RunAndWait(action);
        }



        /// <summary>
        /// Blocks the calling thread until func has run on the UI thread; an exception from func
        /// surfaces through Result as an AggregateException.
        /// </summary>
        public T RunAndWaitForUIThread<T>(Func<T> func)
        {
            T result = default(T);
            Task<T> task = RunInUIThread(func);
            task.Wait();
            result = task.Result;
            return result;
        }


        public Task<T> RunInUIThread<T>(Func<T> func)
        {
            if (IsOutlookUIThread)
            {
                TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
                // On the UI thread func is called directly, so its exception is thrown to the
                // caller rather than stored in the task.
                tcs.SetResult(func());
                return tcs.Task;
            }

            if (uiTaskFactory != null)
            {
                return uiTaskFactory.StartNew(func);
            }

            return RunWithResult(func);
        }


        public Task ContinueInUIThread(Task fromTask, Action action)
        {
            if (uiScheduler != null)
            {
                // With default options the continuation runs after fromTask completes in any
                // state, including faulted or canceled.
                return fromTask.ContinueWith(
                    delegate (Task task)
                    {
                        action();
                    },
                    uiScheduler
                );
            }

            return fromTask.ContinueInOutlook(() => action());
        }

        internal Task ContinueInUIThread<T>(Task<T> fromTask, Action<Task<T>> action)
        {
            // The continuation runs on the current scheduler and only hands the action to
            // RunInUIThread without awaiting it, so the returned task can finish before the action
            // has run.
            return fromTask.ContinueWith(
                delegate (Task<T> t)
                {
                    RunInUIThread(
                        delegate
                        {
                            action(t);
                        }
                    );
                }
            );
        }

        internal Task<T> ContinueInUIThread<T>(Task fromTask, Func<T> func)
        {
            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
            // func runs in a plain continuation on the current scheduler, and its result or
            // exception reaches tcs through CallFunc.
            fromTask.ContinueWith(
                delegate (Task task)
                {
                    CallFunc(func, tcs);
                }
            );
            return tcs.Task;
        }

        private static void CallFunc<T>(Func<T> func, TaskCompletionSource<T> tcs)
        {
            try
            {
                T result = func();
                tcs.TrySetResult(result);
            }
            catch (Exception e)
            {
                tcs.SetException(e);
            }
        }

        internal Task Continue(Task fromTask, Action action)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            // The action runs whatever state fromTask ends in, and fromTask's own exception is not
            // passed on to the returned task.
            fromTask.ContinueWith(
                delegate (Task task)
                {
                    try
                    {
                        action();
                        tcs.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                }
            );
            return tcs.Task;
        }

        internal Task<T> ContinueInOutlookUI<T>(Task fromTask, Func<T> func)
        {
            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
            fromTask.ContinueWith(
                delegate (Task task)
                {
                    // The continuation only queues CallFunc to the main thread, so tcs completes
                    // once func has run there.
                    addin.InvokeFuncInMainThread(
                        delegate
                        {
                            CallFunc(func, tcs);
                            return false;
                        }
                    );
                }
            );
            return tcs.Task;
        }
    }
}
