using NLog;
using SecMsg.ClientLib;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Handles a request to the service that timed out (SessionManager.Timeout).
    /// </summary>
    public static class ClientTimeouts
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The request is tried again. The client raises this only while it has tries left, so the
        /// number of tries stays the client's.
        /// </summary>
        public static void HandleTimeout(object sender, TimeoutEventArgs e)
        {
            var client = sender as SecureMessagingClient;
            logger.Warn($"A request to {client?.BaseUrl} timed out. Trying again.");
            e.Retry = true;
        }
    }
}
