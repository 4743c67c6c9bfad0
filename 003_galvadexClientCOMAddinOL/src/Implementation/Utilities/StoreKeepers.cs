using System;
using NLog;
using Redemption;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Keeps a Redemption session on Outlook's MAPI session, with its message stores, open while
    /// the add-in runs, so the short-lived Redemption sessions made elsewhere find the stores
    /// loaded. The shutdown releases them last, after the background work that uses Redemption
    /// (sent-items sync) was told to stop.
    /// </summary>
    public static class StoreKeepers
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static readonly object sync = new object();

        private static CComContainer keepers;

        /// <summary>
        /// Opens the session and its stores; a second call keeps the first ones.
        /// </summary>
        public static void Initialize()
        {
            lock (sync)
            {
                if (keepers != null)
                {
                    return;
                }

                var cc = new CComContainer();
                try
                {
                    var nameSpace = cc.Add(AddinModule.CurrentInstance.outlookApp.Session);
                    var session = cc.Add(RedemptionLoader.NewRdoSession());
                    session.MAPIOBJECT = nameSpace.MAPIOBJECT;
                    var stores = cc.AddRange<RDOStore>(session.Stores);
                    logger.Info($"Keeping {stores.Count} message store(s) open.");
                    keepers = cc;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Cannot keep the message stores open.");
                    cc.Dispose();
                }
            }
        }

        public static void DisposeAll()
        {
            lock (sync)
            {
                if (keepers == null)
                {
                    return;
                }

                logger.Info("Shutdown: Releasing the message stores kept open.");
                keepers.Dispose();
                keepers = null;
            }
        }
    }
}
