/*
 * Detects messages that carry a Cisco IronPort anti-spam header and fills the message's CiscoDlp
 * view model with three checks: sender, spam and malware. IsMatch decides from the raw header text
 * whether this feature applies. SetupMessage then marks the message as an inbox item being read,
 * scans the headers line by line for three prefixes, and maps each resulting flag to a localized
 * text. Each check starts failed, and only a matching header line marks it passed.
 */
using System;
using System.IO;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using Microsoft.Office.Interop.Outlook;
using NLog;
using torvelia.Client.ToolbarUi.Resources;

namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    /// <summary>
    /// Reads Cisco IronPort headers and fills the pellemex with sender, spam and malware
    /// checks.
    /// </summary>
    class CiscoDlpReadMode : IDlpReadModeFeature
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        //https://communities.cisco.com/docs/DOC-55067
        //https://eyeonessp.com/videomicroapp/doc/ESA_IPAS_DETECTION_AND_CUSTOMIZATION_GUIDE_102212.pdf
        public bool IsMatch(string allHeaders)
        {

            // A plain substring test over the whole header block, so the header name matches
            // wherever it appears in the text.
            var result = allHeaders.Contains("X-IronPort-Anti-Spam-Filtered:");
            if (result == true)
            {
                logger.Debug("MailItem contains X-Forefront-Antispam-Report. Loading CiscoDLP module.");

            }
            return result;
        }

        public void SetupMessage(_MailItem mailItem, SecureMessageViewModel message, string headers)
        {
            message.State = PelleMexState.CiscoDlp;
            message.IsReading = true;
            message.IsInbox = true;
            message.PenInfo = new PenInformation() { Name = "This is an Office 365 Message" };

            MessageRetriever.PrepopulateParticipants(mailItem, message);

            // The caller normally passes the headers it already read; they are read again from the
            // item only when that string is null or empty.
            if (string.IsNullOrEmpty(headers))
                headers = ((MailItem)mailItem).GetAllXHeaders();

            // All three checks start false, so a message with none of the three header lines shows
            // sender unknown, spam detected and malware detected.
            message.CiscoDlp = new CiscoDlpViewModel() { IsSenderCleared = false, IsSpamFree = false, IsMalwareFree = false };

            using (var reader = new StringReader(headers))
            {
                string line = null;
                // Example: headers with "Received-SPF: Pass" and "X-IronPort-Anti-Spam-Filtered:
                // true" but no X-Amp-File-Uploaded line give sender cleared, spam free and malware
                // not free.
                while ((line = reader.ReadLine()) != null)
                {
                    // StartsWith here is case-sensitive, so "Received-SPF: pass" does not count.
                    // Each line can set at most one flag, and flags are never reset, so the order
                    // of the header lines does not matter.
                    if (line.StartsWith("Received-SPF: Pass"))
                    {
                        message.CiscoDlp.IsSenderCleared = true;
                    }
                    else if (line.StartsWith("X-IronPort-Anti-Spam-Filtered: true"))
                    {
                        message.CiscoDlp.IsSpamFree = true;
                    }
                    else if (line.StartsWith("X-Amp-File-Uploaded:"))
                    {
                        message.CiscoDlp.IsMalwareFree = true;
                    }
                }
            }

            var vm = message.CiscoDlp;
            // The texts are derived only after the scan, so each one reflects the final value of
            // its flag.
            vm.SenderText = (vm.IsSenderCleared ? SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.CiscoDlp.SenderKnown] : SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.CiscoDlp.SenderUnknown]);
            vm.SpamText = (vm.IsSpamFree ? SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.CiscoDlp.SpamFree] : SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.CiscoDlp.SpamDetected]);
            vm.MalwareText = (vm.IsMalwareFree ? SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.CiscoDlp.MalwareFree] : SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.CiscoDlp.MalwareDetected]);
            message.CiscoDlpState = SecureMessageModuleState.Message;

            message.IsCiscoDlpExpanded = true;
            message.IsDetailsExpanded = true;
            message.IsSecure = false;
        }

    }
}
