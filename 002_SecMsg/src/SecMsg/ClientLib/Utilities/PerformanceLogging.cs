/*
 * Times a span from construction until WriteLog, then writes it at Debug level to the logger named
 * "PerformanceLogging", using the model's own message.
 */
using NLog;
using SecMsg.ClientLib.Models;
using System;
using System.Diagnostics;

namespace SecMsg.ClientLib.Utilities
{
    public class PerformanceLogging
    {
        /// <summary>
        /// One instance measures one span. The constructor starts the stopwatch and WriteLog stops
        /// it, so a second WriteLog call reports the same elapsed time.
        /// </summary>
        private Stopwatch _stopwatch;

        private readonly NLog.Logger _logger = LogManager.GetLogger("PerformanceLogging");

        public PerformanceLogging()
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
        }

        /// <summary>
        /// Write a log on the Performance Log file with the time of execution (in milliseconds).
        /// </summary>
        /// <param name="performanceLogModel"></param>
        public void WriteLog(IPerformanceLogModel performanceLogModel)
        {
            _stopwatch.Stop();
            try
            {
                if(performanceLogModel != null)
                {
                    // The elapsed milliseconds are stored on the model first, because
                    // BuildLogMessage reads ResponseTime.
                    performanceLogModel.ResponseTime = _stopwatch.ElapsedMilliseconds;
                    _logger.Debug(performanceLogModel.BuildLogMessage());
                }
                else
                {
                    _logger.Warn("Performance log object is null when is trying to add log to log file");
                }
            }
            catch (Exception ex)
            {
                // Failures while building or writing the message are logged with only their
                // message and never reach the caller.
                _logger.Error("Error during adding performance log to log file: " + ex.Message);
            }
        }
    }
}
