// Stand-in for EO.Base (the EO browser's runtime settings), which no registry here serves. Only
// the members the add-in calls. There is no browser worker process: the settings are kept, no
// crash or error is ever reported and the log is empty.
using System;

namespace EO.Base
{
    public static class Runtime
    {
        /// <summary>
        /// Never raised: no worker process runs that could crash.
        /// </summary>
        public static event EventHandler<CrashDataEventArgs> CrashDataAvailable;

        /// <summary>
        /// Never raised.
        /// </summary>
        public static event EventHandler<ExceptionEventArgs> Exception;

        private static string workerProcessExecutable;

        public static bool EnableEOWP { get; set; }

        public static bool EnableCrashReport { get; set; }

        public static string ApplicationID { get; set; }

        /// <summary>
        /// Keeps the path; no process is started from it.
        /// </summary>
        public static void InitWorkerProcessExecutable(string path)
        {
            workerProcessExecutable = path;
        }

        public static string GetLogs()
        {
            return string.Empty;
        }
    }

    public class CrashDataEventArgs : EventArgs
    {
        public string Message { get; }

        public byte[] Data { get; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public Exception ErrorException { get; }
    }
}
