using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AddinExpress.MSO;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using NLog;

namespace galvadex.Client.COMAddin.OL
{
    public partial class AddinModule : ADXAddinModule
    {
        private WebStore webStore;

        /// <summary>
        /// The MFA web pages opened from the ribbon, one per account. Made on first use.
        /// </summary>
        [ComVisible(false)]
        public WebStore WebStore => webStore ?? (webStore = new WebStore());

        /// <summary>The handle of the active explorer window, to own the add-in's dialogs.</summary>
        public int NativeWindowHandle => GetActiveExplorerHandle();

        /// <summary>
        /// Runs the work after the first delay and then after every interval, until the add-in
        /// shuts down. A run that fails is logged and the next one still comes.
        /// </summary>
        private async Task PeriodicAsync(Func<Task> work, TimeSpan first, TimeSpan every)
        {
            try
            {
                await Task.Delay(first, ShutdownToken);
                while (!ShutdownToken.IsCancellationRequested)
                {
                    try
                    {
                        await work();
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetCurrentClassLogger().Error(ex, "Periodic work failed.");
                    }

                    await Task.Delay(every, ShutdownToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Shutdown.
            }
        }
    }
}
