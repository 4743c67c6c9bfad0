/*
 * Holds one check that filters performance time strings before they are logged.
 */
namespace SecMsg.ClientLib.Utilities
{
    public static class PerformanceTimesLogging
    {
        private const string zeroTime = "00:00:00";

        /// <summary>
        /// Returns true only when currentTime is not "00:00:00", nothing was logged before, and
        /// currentTime differs from previousTime. For example, "00:01:10" after "00:01:05" with
        /// previouslylogged false gives true.
        /// </summary>
        public static bool IsPerformanceTimeLogValid(bool previouslylogged, string previousTime, string currentTime)
        {
            if (currentTime == zeroTime)
            {
                return false;
            }
            if (previouslylogged)
            {
                return false;
            }
            if (previousTime == currentTime)
            {
                return false;
            }
            return true;
        }
    }
}
