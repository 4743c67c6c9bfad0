/*
 * Keeps the registered read-mode features and lets the first one whose IsMatch accepts a message's
 * headers configure that message. Load must run before CheckAndConfigure; until then the list is
 * empty and every check returns false. The ScanBasicDlpHeaders preference turns the whole lookup
 * off.
 */
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    static class DlpReadMode
    {
        static IDlpReadModeFeature[] features = new IDlpReadModeFeature[0];
        private static Logger logger = LogManager.GetCurrentClassLogger();

        internal static void Load(params IDlpReadModeFeature[] newFeatures)
        {
            // Replaces the whole list rather than adding to it; features are tried in the order
            // passed.
            features = newFeatures;
        }

        internal static bool CheckAndConfigure(Microsoft.Office.Interop.Outlook._MailItem mailItem, SecureMessageViewModel message)
        {
            if (!AddinModule.Preferences.ScanBasicDlpHeaders)
                return false;

            // The headers are read once here and handed to every feature, so SetupMessage does not
            // have to read them again.
            string headers = ((Microsoft.Office.Interop.Outlook.MailItem)mailItem).GetAllXHeaders();

            foreach (var feature in features)
            {
                try
                {
                    if (feature.IsMatch(headers))
                    {
                        feature.SetupMessage(mailItem, message, headers);
                        return true;
                    }
                }
                catch (System.Exception caught)
                {
                    // A feature that throws is logged and skipped, and the next feature is tried.
                    // The method returns true only for the first feature whose IsMatch and
                    // SetupMessage both complete.
                    logger.Error(caught, "Skipping DlpReadMode:{0} due to error.", feature.GetType().Name);
                }
            }

            return false;
        }
    }
}
