/*
 * Recognises inbound mail by a fixed scan note in its headers and then prepares the secure message
 * view model for read mode. IsMatch is checked first. SetupMessage then marks the message as
 * reading, inbox and secure state, scans the header lines to set three result flags, and picks a
 * display string for each flag from the resource table.
 */
using System;
using System.IO;
using System.Linq;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using Microsoft.Office.Interop.Outlook;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;
using Exception = System.Exception;
using Resources = torvelia.Client.ToolbarUi.Resources;
using NLog;


namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    /// <summary>
    /// Read-mode module for inbound mail whose headers carry the filtering service's scan note; it
    /// turns per-line header results into a three-part pellemex.
    /// </summary>
    internal class SecureTideReadMode : IDlpReadModeFeature
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public bool IsMatch(string allHeaders)
        {
            // This is a plain, case-sensitive substring test over the whole header block.
            bool foundHeader = allHeaders.Contains("X-Note: This PortalUser was scanned by AppRiver SecureTide");
            if (foundHeader)
                logger.Info("MailItem contains X-Note: This PortalUser was scanned by AppRiver SecureTide. Loading SecureTide module.");

            return foundHeader;
        }

        void IDlpReadModeFeature.SetupMessage(_MailItem mailItem, SecureMessageViewModel message, string headers)
        {
            message.State = PelleMexState.Secure;
            message.IsReading = true;
            message.IsInbox = true;
            message.PenInfo = new PenInformation { Name = "This is an Office 365 Message" };
            MessageRetriever.PrepopulateParticipants(mailItem, message);

            // Headers are fetched from the mail item only when the caller passed none.
            if (String.IsNullOrEmpty(headers))
                headers = ((MailItem)mailItem).GetAllXHeaders();

            // The defaults are sender not cleared, no spam and no malware. Headers can therefore
            // flip each flag only one way, and a message without result lines reads as unknown
            // sender but clean.
            message.SecureTide = new SecureTideViewModel
            {
                IsSenderCleared = false,
                IsSpamFree = true,
                IsMalwareFree = true
            };

            using (var reader = new StringReader(headers))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    // The else-if chain lets each line set at most one flag. A line beginning
                    // "X-Note: SPF: Pass" that also mentions Malware and Failed clears the sender
                    // but leaves the malware flag untouched.
                    if (line.StartsWith("X-Note: SPF: Pass"))
                        message.SecureTide.IsSenderCleared = true;
                    else if (line.StartsWith("X-Note: Spam Tests Failed"))
                        message.SecureTide.IsSpamFree = false;
                    else if (line.Contains("Malware") && line.Contains("Failed"))
                        message.SecureTide.IsMalwareFree = false;
                }
            }

            var secureTide = message.SecureTide;
            // Texts are chosen only after the scan, so they reflect the final flag values.
            secureTide.SenderText = Resources.SecMsgResources.Instance[
                secureTide.IsSenderCleared
                    ? Resources.SecMsgAddinResourceKey.PelleMex.SecureTide.SenderKnown
                    : Resources.SecMsgAddinResourceKey.PelleMex.SecureTide.SenderUnknown];
            secureTide.SpamText = Resources.SecMsgResources.Instance[
                secureTide.IsSpamFree
                    ? Resources.SecMsgAddinResourceKey.PelleMex.SecureTide.SpamFree
                    : Resources.SecMsgAddinResourceKey.PelleMex.SecureTide.SpamDetected];
            secureTide.MalwareText = Resources.SecMsgResources.Instance[
                secureTide.IsMalwareFree
                    ? Resources.SecMsgAddinResourceKey.PelleMex.SecureTide.MalwareFree
                    : Resources.SecMsgAddinResourceKey.PelleMex.SecureTide.MalwareDetected];

            // The module state is set to collapsed while both expanded flags are set true.
            // IsSecure ends false even though State was set to Secure above.
            message.SecureTideState = SecureMessageModuleState.OpenCollapsed;

            message.IsSecureTideExpanded = true;
            message.IsDetailsExpanded = true;
            message.IsSecure = false;
        }
    }
}
