/*
 * Runs each action passed to SyncSentRun under a single static lock, so no two such actions run at
 * once.
 */
using System;

namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    public static class Locks
    {
        private static readonly object lockSyncSentItems = new object();

        public static void SyncSentRun(Action a)
        {
            lock (lockSyncSentItems)
            {
                a();
            }
        }
    }
}
