/*
 * Extension methods that prepare a `SecureMessageViewModel` as a new secure message.
 * `PreCreateMessage` needs either a binding argument or a default binding. It upgrades a message
 * with no pen info or a basic pen to the default secure setup, then resets the mail options and
 * removes linked attachments, e-signature documents and folders, so the new message starts without
 * content linked from elsewhere.
 */
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;
using System.Collections.Generic;
using System.Linq;
using torvelia.Client.ToolbarUi;

namespace galvadex.Client.COMAddin.OL.Implementation.Workflow
{
    public static class MessageCreationWorkflow
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sets forwarding, reply and tracking to allowed and turns the eyes-only options off,
        /// whatever values they held before.
        /// </summary>
        private static void SetNewSecureMessageInfo(this SecureMessageViewModel message)
        {
            MailOptions options = message.Options;
            options.AllowForward = true;
            options.AllowReply = true;
            options.AllowTracking = true;
            options.ShareTracking = true;
            options.FYEOStatus = FyeoStatus.NotChosen;
            options.IsFYEO = false;
            options.ForYourEyesOnlyType = "disabled";

            // ToArray takes a snapshot first, because removing items while the Where query is
            // still enumerating the same collection would break the enumeration.
            foreach (var attachment in message.Attachments.Where(a => a.IsLinked).ToArray())
            {
                message.Attachments.Remove(attachment);
            }
            foreach (var edoc in message.ESignatureDocuments.Where(edoc => edoc.IsLinked).ToArray())
            {
                message.ESignatureDocuments.Remove(edoc);
            }
            foreach (var folder in message.Folders.Where(folder => folder.IsLinked).ToArray())
            {
                message.Folders.Remove(folder);
            }
        }

        /// <summary>
        /// Returns false only when neither a binding argument nor a default binding exists, and in
        /// that case it leaves the message unchanged. Otherwise it returns true after preparing the
        /// message.
        /// </summary>
        public static bool PreCreateMessage(this SecureMessageViewModel message,
            SecureAccountBinding binding = null)
        {
            if (binding == null)
            {
                binding = SecureAccountBinding.Default;
            }
            if (binding == null)
            {
                logger.Info("No activation supplied and no default activation. Cannot call PreCreateNewE2M.");
                return false;
            }
            // The secure upgrade runs before the reset, so the option values written in
            // SetNewSecureMessageInfo take precedence over any left by the default setup.
            if (message.PenInfo == null || message.PenInfo.IsBasic)
            {
                message.MakeSecureUsingDefault();
            }

            message.SetNewSecureMessageInfo();

            return true;
        }
    }
}
