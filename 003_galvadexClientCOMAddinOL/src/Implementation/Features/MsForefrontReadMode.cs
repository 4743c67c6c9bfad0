/*
 * Detects messages that carry a Microsoft Forefront anti-spam report header and fills the
 * message's MsForefront view model. IsMatch tests the raw header text. SetupMessage marks the
 * message as an inbox item being read and prepopulates its participants. It then scans the headers
 * only for an SPF pass line. The spam and malware flags start true and are not changed here, so
 * only the sender check can vary; all three texts come from the SecureTide resource keys.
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
    /// Reads Microsoft Forefront headers and fills the pellemex.
    /// </summary>
    class MsForefrontReadMode : IDlpReadModeFeature
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public bool IsMatch(string allHeaders)
        {
                        
            var result = allHeaders.Contains("X-Forefront-Antispam-Report:");
            if (result == true)
            {
                logger.Info("MailItem contains X-Forefront-Antispam-Report. Loading Forefront module.");
               
            }
            return result;
        }

        /// <summary>
        /// Implemented explicitly, so this method can be called only through an IDlpReadModeFeature
        /// reference, as DlpReadMode does.
        /// </summary>
        void IDlpReadModeFeature.SetupMessage(_MailItem mailItem, SecureMessageViewModel message, string headers)
        {
            message.State = PelleMexState.MsForefront;
            message.IsReading = true;
            message.IsInbox = true;
            message.PenInfo = new PenInformation() { Name = "This is an Office 365 Message" };

            MessageRetriever.PrepopulateParticipants(mailItem, message);

            // Unlike the Cisco feature, spam and malware default to passed; a missing SPF line
            // leaves only the sender check failed.
            message.MsForefront = new MsForefrontViewModel() { IsSenderCleared = false, IsSpamFree = true, IsMalwareFree = true };

            //We analyze the message for DLP Filtering

            if (string.IsNullOrEmpty(headers))
                headers = ((MailItem)mailItem).GetAllXHeaders();

            // Only the SPF line is read. Example: headers that contain "Received-SPF: Pass" give
            // sender known, spam free and malware free; without that line the sender text switches
            // to unknown.
            using (var reader = new StringReader(headers))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("Received-SPF: Pass"))
                    {
                        message.MsForefront.IsSenderCleared = true;
                    }
                }
            }

            var vm = message.MsForefront;
            vm.SenderText = (vm.IsSenderCleared ? SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.SecureTide.SenderKnown] : SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.SecureTide.SenderUnknown]);
            vm.SpamText = (vm.IsSpamFree ? SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.SecureTide.SpamFree] : SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.SecureTide.SpamDetected]);
            vm.MalwareText = (vm.IsMalwareFree ? SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.SecureTide.MalwareFree] : SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.SecureTide.MalwareDetected]);

            // Switches the Forefront section to show its message content once the three texts are
            // set.
            message.MsForefrontState = SecureMessageModuleState.Message;

            message.IsMsForefrontExpanded = true;
            message.IsSecure = false;
        }
    }
}
