/*
 * Shows a window for a URL either modally or through ShowAsync, which starts a background STA
 * thread that runs its own dispatcher loop.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;


namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for FirstTimeActionForm.xaml
    /// </summary>
    public partial class FirstTimeActionForm : Window
    {
        public FirstTimeActionForm()
        {
            this.InitializeComponent();

        }

        public static void ShowModal(string url)
        {
            FirstTimeActionForm dialog = new FirstTimeActionForm();
            dialog.ConfigureBrowser(url);
            dialog.ShowDialog();
        }
        public static void ShowAsync(string url)
        {
            FirstTimeActionForm dialog = new FirstTimeActionForm();
            dialog.ConfigureBrowser(url);

            // Installing a dispatcher synchronization context makes async work started on this
            // thread resume on this thread's dispatcher.
            Thread t = new Thread(delegate ()
            {
                SynchronizationContext.SetSynchronizationContext(
                     new DispatcherSynchronizationContext(
                         Dispatcher.CurrentDispatcher
                     )
                 );


                Dispatcher threadDispatcher = Dispatcher.CurrentDispatcher;
                // Closing the dialog shuts this thread's dispatcher down, which ends
                // Dispatcher.Run and lets the thread exit.
                dialog.Closed += (s, e) =>
                  threadDispatcher.BeginInvokeShutdown(
                     DispatcherPriority.Background);

                // Show is marshalled to the application's main dispatcher, so the window is shown
                // there and not on this thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    dialog.Show();
                }));
                Dispatcher.Run();
            });
            // WPF needs a single-threaded apartment, and a background thread does not keep the
            // process alive.
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        private bool ConfigureBrowser(string url)
        {
            UIElement ChromiumControl = null;


            if (ChromiumControl == null) { return false; }
            Grid.SetRow(ChromiumControl, 0);
            mainGrid.Children.Add(ChromiumControl);
            return true;
        }
    }
}
