/*
 * Extension methods that show a dialog element on a content view page, wait for it to finish or
 * for a cancellation token, and then remove it. Each async method builds and pushes the element
 * inside `AddinModule.CurrentInstance.Runner.Run` and waits for that call to finish. It then races
 * the dialog's completion signal against `token.AsTask()`, and pops the same element through the
 * runner in a `finally` block. The generic methods pass their `TaskCompletionSource` to the
 * caller's initializer, so whichever code completes it decides the result. `ShowDialog` uses a
 * `ManualResetEventSlim` set by a close callback instead and returns no value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using NLog;
using SecMsg.ClientLib.Extensions;

namespace galvadex.Client.COMAddin.OL.Implementation.Extensions
{
    public static class ContentPaneExtensions
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passing `true` to `Obsolete` makes every call site a compile error. The body pushes a
        /// `DialogPage` whose close callback pops the content view.
        /// </summary>
        [Obsolete("Non-async is a bad idea.", true)]
        public static void Show(this IContentViewPage contentView, Action<DialogViewModel, Action> initializer)
        {
            var dialog = new DialogPage();
            var dialogContext = new DialogViewModel();

            dialog.DataContext = dialogContext;

            initializer(dialogContext, () =>
            {
                contentView.Pop();
            });

            contentView.Push(dialog);
        }

        /// <summary>
        /// Pushes with `preserve` set to false. It returns the completion source's result if the
        /// source finished before the token, and `default(T)` otherwise, including on cancellation
        /// or a logged error.
        /// </summary>
        public static async Task<T> KeepOnTop<T>(this IContentViewPage contentView, Func<TaskCompletionSource<T>, FrameworkElement> initializer, CancellationToken token)
        {
            FrameworkElement dialog = null;
            var tcs = new TaskCompletionSource<T>();
            // The outer await waits for the runner to create and push the element, so `dialog` is
            // assigned before the wait below and before the `finally` reads it.
            await AddinModule.CurrentInstance.Runner.Run(() =>
            {
                dialog = initializer(tcs);
                logger.Info($"Opening dialog {dialog.GetType().Name}.");
                contentView.Push(dialog, false);
            });

            try
            {
                // `WhenAny` returns whichever task finishes first without throwing. If the token
                // wins, `tcs` is not completed and control goes through `finally` to `return
                // default`.
                await Task.WhenAny(tcs.Task, token.AsTask());
                // `IsCompleted` is also true for a faulted or cancelled source; reading `Result`
                // then throws an `AggregateException`, which the general catch logs before
                // `default` is returned.
                if (tcs.Task.IsCompleted)
                {
                    return tcs.Task.Result;
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                // `finally` also runs after the successful `return` above, so the dialog is popped
                // on every path once it was pushed.
                logger.Info($"Closing dialog {dialog.GetType().Name}.");
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    contentView.Pop(ref dialog);
                });
            }

            return default;
        }

        /// <summary>
        /// Works like `KeepOnTop`, but passes `preserve` through to `Push` and can push an optional
        /// `progressPage` after the dialog. The `finally` pops only the `dialog` reference.
        /// </summary>
        public static async Task<T> Show<T>(this IContentViewPage contentView, Func<TaskCompletionSource<T>, FrameworkElement> initializer, bool preserve, CancellationToken token, FrameworkElement progressPage = null)
        {
            FrameworkElement dialog = null;
            var tcs = new TaskCompletionSource<T>();
            await AddinModule.CurrentInstance.Runner.Run(() =>
            {
                dialog = initializer(tcs);
                logger.Info($"Opening dialog {dialog.GetType().Name}.");
                contentView.Push(dialog, preserve);
                // The progress page is pushed after the dialog, so it sits above it on the content
                // view.
                if (progressPage != null)
                {
                    contentView.Push(progressPage);
                }
            });

            try
            {
                await Task.WhenAny(tcs.Task, token.AsTask());
                if (tcs.Task.IsCompleted)
                {
                    return tcs.Task.Result;
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                logger.Info($"Closing dialog {dialog.GetType().Name}.");
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    contentView.Pop(ref dialog);
                });
            }

            return default;
        }

        /// <summary>
        /// The initializer receives a fresh `DialogViewModel` and a close action. Calling that
        /// action sets the event, which ends the wait below.
        /// </summary>
        public static async Task ShowDialog(this IContentViewPage contentView, Action<DialogViewModel, Action> initializer, CancellationToken token)
        {
            ManualResetEventSlim evt = new ManualResetEventSlim(false);

            FrameworkElement dialog = null;

            await AddinModule.CurrentInstance.Runner.Run(() =>
            {
                dialog = new DialogPage();
                var dialogContext = new DialogViewModel();

                dialog.DataContext = dialogContext;

                initializer(dialogContext, () =>
                {
                    evt.Set();
                });

                contentView.Push(dialog);
            });

            try
            {
                // The event's wait handle is turned into a task so it can race the token; the
                // method returns after either one, with no result.
                await Task.WhenAny(evt.WaitHandle.AsTask(), token.AsTask());
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                // This pop is started through the runner but not awaited, so the returned task can
                // complete before the dialog has been removed.
                AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    contentView.Pop(ref dialog);
                });
            }
        }
    }
}
