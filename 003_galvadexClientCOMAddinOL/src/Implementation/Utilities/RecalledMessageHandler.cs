using System.Windows.Media;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using Microsoft.Office.Interop.Outlook;
using NLog;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using Exception = System.Exception;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Replaces the Outlook copy of a recalled secure message with the recall notice, so the
    /// mailbox no longer shows content the sender has withdrawn.
    /// </summary>
    public static class RecalledMessageHandler
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The notice is the message's error text when a caller has set one (it carries the recall
        /// reason), else the generic recall text; the item is saved with it. A failure is logged;
        /// the caller goes on with its own recall handling.
        /// </summary>
        public static void ReplaceBody(_MailItem mailItem, SecureMessageViewModel message)
        {
            if (mailItem == null)
            {
                logger.Warn("No mail item to replace the recalled body in.");
                return;
            }

            try
            {
                var text = !string.IsNullOrEmpty(message?.ErrorMessage)
                    ? message.ErrorMessage
                    : SecMsgResources.Instance[SecMsgResourceKey.Message.MESSAGE_RECALLED_CONTENT];

                // The item and the template's brush belong to Outlook's thread; the runner runs
                // the work at once when called there.
                AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                {
                    var body = StandardInfoTemplate.Apply(mailItem, message, "recall",
                        new SolidColorBrush(Color.FromRgb(0xd4, 0x26, 0x26)), text);

                    if (mailItem.BodyFormat != OlBodyFormat.olFormatHTML)
                    {
                        mailItem.BodyFormat = OlBodyFormat.olFormatHTML;
                    }
                    mailItem.HTMLBody = body;
                    mailItem.Save();
                });
                logger.Info($"Replaced body of recalled message {message?.MessageGuid}.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Can't replace the body of the recalled message.");
            }
        }
    }
}
