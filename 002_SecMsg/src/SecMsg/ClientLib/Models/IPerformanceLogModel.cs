namespace SecMsg.ClientLib.Models
{
    /// <summary>
    /// A timed operation: PerformanceLogging sets ResponseTime, then writes BuildLogMessage().
    /// </summary>
    public interface IPerformanceLogModel
    {
        long ResponseTime { get; set; }

        string BuildLogMessage();
    }
}
