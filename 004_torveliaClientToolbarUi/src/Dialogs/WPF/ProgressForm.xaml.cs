using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Modeless progress window over a <see cref="ProgressViewModel"/> for work that runs in the
    /// background. Open progress windows step aside (HideAndRun) while a modal dialog is up, and
    /// can own dialogs opened during the work (SetAsOwner).
    /// </summary>
    public partial class ProgressForm : Window
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Progress windows shown and not yet closed. Every access locks the list itself.
        /// </summary>
        private static readonly List<ProgressForm> open = new List<ProgressForm>();

        private readonly ProgressViewModel model = new ProgressViewModel();

        /// <summary>True once the work has ended, so the window's closing is no cancellation.</summary>
        private bool finished;

        /// <summary>
        /// Runs the action of HideAndRun, for example on the host's UI thread, and reports whether
        /// it ran without failing. While null, HideAndRun runs the action on the calling thread.
        /// </summary>
        public static Func<Action, bool> HideAndRunFunc { get; set; }

        public ProgressForm()
        {
            this.InitializeComponent();
            this.DataContext = this.model;
        }

        /// <summary>
        /// Shows a progress window and runs work on a background thread. The work gets a check
        /// that turns true once the user has closed the window, and a way to update the model on
        /// the window's thread. The window closes when the work returns or throws; the call
        /// itself returns at once.
        /// </summary>
        public static void Start(Action<Func<bool>, Action<Action<ProgressViewModel>>> work)
        {
            var form = new ProgressForm();
            Func<bool> isCancelled = () => form.model.Cancel;
            Action<Action<ProgressViewModel>> uiAction = update => form.Dispatcher.Invoke(() => update(form.model));

            lock (open)
            {
                open.Add(form);
            }
            form.Show();

            Task.Run(() =>
            {
                try
                {
                    work(isCancelled, uiAction);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Progress work failed.");
                }
                finally
                {
                    form.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        form.finished = true;
                        form.Close();
                    }));
                }
            });
        }

        /// <summary>
        /// Hides the open progress windows, runs the action through HideAndRunFunc (or directly
        /// when it is not set), and shows again those that are still open.
        /// </summary>
        public static void HideAndRun(Action action)
        {
            ProgressForm[] hidden;
            lock (open)
            {
                hidden = open.ToArray();
            }
            foreach (var form in hidden)
            {
                form.Dispatcher.Invoke(() => form.Hide());
            }

            try
            {
                var run = HideAndRunFunc;
                if (run != null)
                {
                    run(action);
                }
                else
                {
                    action();
                }
            }
            finally
            {
                foreach (var form in hidden)
                {
                    form.Dispatcher.Invoke(() =>
                    {
                        if (IsOpen(form))
                        {
                            form.Show();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Makes the latest visible progress window of the window's thread the window's owner;
        /// without one the owner stays as it is. Call it on the window's thread.
        /// </summary>
        public static void SetAsOwner(Window window)
        {
            ProgressForm owner;
            lock (open)
            {
                owner = open.LastOrDefault(f => f.Dispatcher == window.Dispatcher);
            }
            if (owner != null && owner != window && owner.IsVisible)
            {
                window.Owner = owner;
            }
        }

        private static bool IsOpen(ProgressForm form)
        {
            lock (open)
            {
                return open.Contains(form);
            }
        }

        private void ProgressForm_OnClosed(object sender, EventArgs e)
        {
            lock (open)
            {
                open.Remove(this);
            }
            if (!this.finished)
            {
                this.model.Cancel = true;
            }
        }
    }
}
