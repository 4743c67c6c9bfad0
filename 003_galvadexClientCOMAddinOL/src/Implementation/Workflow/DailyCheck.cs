using System;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Implementation.Utilities.FeaturesPerformanceDataObjects;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Workflow
{
    /// <summary>
    /// Work done once a day while Outlook runs. AddinModule runs it periodically; a run on a day
    /// already checked does nothing. The check sends the session details record (Outlook
    /// accounts, installed add-ins, activated accounts), which the telemetry otherwise receives
    /// only when the add-in starts.
    /// </summary>
    public class DailyCheck
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The day checkedToday refers to.
        /// </summary>
        private DateTime checkedDay;

        /// <summary>
        /// True once today's check has run; it counts as false again on the next day.
        /// </summary>
        public bool checkedToday { get; set; }

        public Task RunAsync()
        {
            var today = DateTime.Today;
            if (checkedDay != today)
            {
                checkedDay = today;
                checkedToday = false;
            }

            if (checkedToday)
            {
                return Task.CompletedTask;
            }

            logger.Info("Daily check: sending the session details.");
            PerformanceLogger.Instance.LogPerformanceEventDetails(new FeatureOutlookSessionDetailsDataObject());
            checkedToday = true;
            return Task.CompletedTask;
        }
    }
}
