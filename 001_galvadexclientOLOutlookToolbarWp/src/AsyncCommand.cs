using System;
using System.Threading.Tasks;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Command whose work is a Task. Execute runs ExecuteAsync and hands an exception to Error;
    /// code that awaits ExecuteAsync itself gets the exception instead.
    /// </summary>
    public abstract class AsyncCommand : BasicCommand
    {
        private bool isExecuting;

        /// <summary>
        /// Called before each run; false skips the run. Subclasses take locks here and release
        /// them in OnExecuteAsync.
        /// </summary>
        public Func<bool> BeforeExecuteFunc { get; set; }

        /// <summary>
        /// While true, CanExecute is false during a run and a second run is skipped.
        /// </summary>
        public bool LockWhenExecuting { get; set; }

        /// <summary>
        /// Whether the user may have the command's result; subclasses check it in OnExecuteAsync
        /// and explain a refusal. It does not affect CanExecute.
        /// </summary>
        public bool IsAvailable { get; set; } = true;

        /// <summary>
        /// Virtual, not abstract: subclasses that override ExecuteAsync leave it out.
        /// </summary>
        public virtual Task OnExecuteAsync(object parameter)
        {
            return Task.FromResult(true);
        }

        public virtual async Task ExecuteAsync(object parameter)
        {
            if (LockWhenExecuting && isExecuting)
            {
                return;
            }
            if (BeforeExecuteFunc != null && !BeforeExecuteFunc())
            {
                return;
            }

            SetExecuting(true);
            try
            {
                await OnExecuteAsync(parameter);
            }
            finally
            {
                SetExecuting(false);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return !(LockWhenExecuting && isExecuting);
        }

        public override async void OnExecute(object parameter)
        {
            try
            {
                await ExecuteAsync(parameter);
            }
            catch (Exception ex)
            {
                if (!RaiseError(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// CanExecuteChanged is raised only when the state can change CanExecute.
        /// </summary>
        private void SetExecuting(bool value)
        {
            isExecuting = value;
            if (LockWhenExecuting)
            {
                RaiseCanExecuteChanged();
            }
        }
    }
}
