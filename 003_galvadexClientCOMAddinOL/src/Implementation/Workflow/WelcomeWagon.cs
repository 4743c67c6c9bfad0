/*
 * Shows the first-run welcome tutorial on a new install, at most once per process once it
 * succeeds.
 */
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Workflow
{
    public class WelcomeWagon
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so it is shared across all instances for the process lifetime.
        /// </summary>
        private static bool welcomeShown = false;

        public void Welcome()
        {
            if (!welcomeShown && CConfig.isNewInstall)
            {
                logger.Trace("New install so trying to show welcome dialog.");
                // Stores the check's outcome, so a false result lets a later call try again.
                welcomeShown = CConfig.CheckFirstAction(galvadex.Client.COMAddin.OL.Legacy.Utils.EFirstActionTutorial.fatWelcome);
            }
        }
    }
}
