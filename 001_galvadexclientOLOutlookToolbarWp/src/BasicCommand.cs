using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Base of the commands: Execute raises BeforeCommandExecute, then runs OnExecute through
    /// ExecuteInMainThread when it is set, and hands an exception to Error.
    /// </summary>
    public abstract class BasicCommand : ICommand
    {
        /// <summary>
        /// An exception thrown by a command. With no handler the exception is rethrown.
        /// </summary>
        public static event EventHandler<ThreadExceptionEventArgs> Error;

        /// <summary>
        /// Raised, with the command as sender, each time Execute is called.
        /// </summary>
        public static event EventHandler BeforeCommandExecute;

        /// <summary>
        /// Runs an action on the main thread; while null, Execute runs OnExecute on the caller's
        /// thread.
        /// </summary>
        public static Func<Action, Task> ExecuteInMainThread;

        /// <summary>
        /// Asks the owner of the dialog to close it with the given result.
        /// </summary>
        public event EventHandler<bool?> CloseRequested;

        public event EventHandler CanExecuteChanged;

        public abstract void OnExecute(object parameter);

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            BeforeCommandExecute?.Invoke(this, EventArgs.Empty);

            var runner = ExecuteInMainThread;
            if (runner == null)
            {
                Run(parameter);
            }
            else
            {
                runner(() => Run(parameter));
            }
        }

        /// <summary>
        /// Returns a handler that closes the window with the requested result. Setting
        /// DialogResult closes a window shown with ShowDialog; Close covers a window shown with
        /// Show and a null result, which leaves DialogResult unchanged.
        /// </summary>
        public static EventHandler<bool?> CreateCloseHandler(Window window)
        {
            return (sender, result) =>
            {
                try
                {
                    window.DialogResult = result;
                }
                catch (InvalidOperationException)
                {
                    // Not shown with ShowDialog.
                }
                if (window.IsVisible)
                {
                    window.Close();
                }
            };
        }

        protected void RaiseCloseRequested(bool? result)
        {
            CloseRequested?.Invoke(this, result);
        }

        protected void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hands the exception to Error; false when Error has no handler.
        /// </summary>
        internal bool RaiseError(Exception exception)
        {
            var handler = Error;
            if (handler == null)
            {
                return false;
            }
            handler(this, new ThreadExceptionEventArgs(exception));
            return true;
        }

        private void Run(object parameter)
        {
            try
            {
                OnExecute(parameter);
            }
            catch (Exception ex)
            {
                if (!RaiseError(ex))
                {
                    throw;
                }
            }
        }
    }
}
