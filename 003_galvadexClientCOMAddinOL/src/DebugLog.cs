using System.Globalization;
using NLog;

namespace galvadex.Client.COMAddin.OL
{
    /// <summary>Debug-level tracing of the legacy code paths, written to the add-in's log.</summary>
    public static class DebugLog
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>Logs the text, formatted with the arguments when there are any.</summary>
        public static void Log(string sFormat, params object[] args)
        {
            if (!logger.IsDebugEnabled)
                return;
            logger.Debug(args != null && args.Length > 0 ? string.Format(CultureInfo.InvariantCulture, sFormat, args) : sFormat);
        }
    }
}
