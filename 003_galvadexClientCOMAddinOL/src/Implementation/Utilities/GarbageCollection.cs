using System;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Forces the collection of unreachable objects, so Outlook objects whose wrappers are no
    /// longer referenced are released now (for example after an inspector closed).
    /// </summary>
    public static class GarbageCollection
    {
        /// <summary>
        /// Collects twice: the wrappers finalized in the first pass become collectable in the
        /// second.
        /// </summary>
        public static void SuperCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
