/*
 * Describes one timed method call. PerformanceLogging.WriteLog fills ResponseTime, and
 * BuildLogMessage then gives, for example, "Calling Store.Save. Time of execution: 42 ms".
 */
using System;

namespace SecMsg.ClientLib.Models
{
    public class MethodsPerformanceLogModel : IPerformanceLogModel
    {
        public string MethodName { get; set; }

        public string MethodClass { get; set; }

        public long ResponseTime { get; set; }

        public string BuildLogMessage()
        {
            return String.Format("Calling {0}.{1}. Time of execution: {2} ms", this.MethodClass, this.MethodName, this.ResponseTime);
        }
    }
}
