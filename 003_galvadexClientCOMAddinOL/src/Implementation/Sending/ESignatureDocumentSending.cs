/*
 * Decides whether a message with e-signature documents may go out. Documents that are included and
 * not linked are the ones to sign; if there are none, sending goes ahead at once. Otherwise the To
 * recipients become signing participants, and an empty To list blocks the send with an error
 * dialog. With participants present, an awaited confirmation page returns true or false from its
 * commands. ConfirmSend2 runs the same checks synchronously, building its confirmation as a Yes/No
 * message box text.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs.Pages;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.ESignature;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Sending
{
    internal static class ESignatureDocumentSending
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns true if we should proceed to actually send the message.
        /// </summary>
        public static async Task<bool> ConfirmSend(SecureMessageViewModel message, IContentViewPage dialog, COlUtils.CSmtpRecipients recipientsList)
        {
            // Materialised once, so the emptiness check, the page and the per-document commands
            // all work on the same fixed set.
            var docsToSign = message.ESignatureDocuments.Where(e => e.IsIncluded && !e.IsLinked).ToList();
            if (!docsToSign.Any())
            {
                logger.Debug("No docs to sign found in this message.");
                // True means "proceed", so a message with nothing to sign passes straight through.
                return true;
            }

            // Only To recipients become participants; Cc and Bcc recipients play no part in
            // signing.
            var participants =
                recipientsList.Recipients.Where(r => r.RecipientType == OlMailRecipientType.olTo)
                              .Select(r => new PelleMexParticipant {Name = r.Name, EmailAddress = r.Address})
                              .ToList();

            if (!participants.Any())
            {
                // The single OK button runs the hide callback, and the method then returns false
                // so the send is blocked.
                await dialog.ShowDialog((dvm, hide) =>
                {
                    dvm.Message =
                        SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGN_EMPTY_TO_FIELD_MESSAGE];
                    dvm.Title =
                        SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGNATURE_ERROR_TITLE];
                    dvm.AcceptVisibility = System.Windows.Visibility.Visible;
                    dvm.AcceptCaption = SecMsgResources.Instance[SecMsgResourceKey.View.OK];
                    dvm.AcceptCommand = new ActionCommand(hide);
                }, message.Token);
                logger.Debug("Need at least one recipient in To");
                return false;
            }

            // Whichever command first calls SetResult on source decides the value this call
            // returns.
            return await dialog.Show<bool>(source => 
            {
                EsignatureConfirmPage page = new EsignatureConfirmPage();
                ConfirmEsignatureViewModel viewModel = new ConfirmEsignatureViewModel();
                viewModel.Participants = participants;
                viewModel.Documents = docsToSign;
                foreach (var doc in docsToSign)
                {
                    var attachment = doc;
                    // Each document's design command also resolves the confirmation with false, so
                    // opening the designer for a document does not let the send continue.
                    var composite = new CompositeCommand();
                    composite.Add(new SimpleCommand(() => source.SetResult(false)));
                    composite.Add(new EsigDesignCommand(message, doc, null));
                    attachment.EsigDesignCommand = composite;
                }

                page.DataContext = viewModel;
                // Only Confirm yields true; Cancel and any document's design command yield false.
                viewModel.ConfirmCommand = new SimpleCommand(() => source.SetResult(true));
                viewModel.CancelCommand = new SimpleCommand(() => source.SetResult(false));
                
                return page;
            }, false, message.Token);
        }

        private static bool ConfirmSend2(SecureMessageViewModel message, COlUtils.CSmtpRecipients recipientsList)
        {
            var docsToSign = message.ESignatureDocuments.Where(e => e.IsIncluded && !e.IsLinked).ToList();
            if (!docsToSign.Any())
            {
                logger.Debug("No docs to sign found in this message.");
                return true;
            }

            // Emptiness is checked on recipientsList.To here, while the listing below filters
            // Recipients by type.
            if (!recipientsList.To.Any())
            {
                COlUtils.Show(SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGN_EMPTY_TO_FIELD_MESSAGE], 
                              SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGNATURE_ERROR_TITLE], EMail2MsgBoxType.e2mOK);
                logger.Debug("Need at least one recipient in To");
                return false;
            }

            var esSignatures = docsToSign.Where(e => !e.IsLinked && e.IsIncluded).ToList();
            var confirmMessage = SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGN_CONFIRM_1];
            foreach (var addr in recipientsList.Recipients.Where(r => r.RecipientType == OlMailRecipientType.olTo))
            {
                // A recipient with no name, or whose name equals its address, is listed by address
                // alone; otherwise the line reads name followed by the address in parentheses.
                if (string.IsNullOrEmpty(addr.Name) || addr.Name == addr.Address)
                {
                    confirmMessage += $"\n- {addr.Address}";
                }
                else
                {
                    confirmMessage += $"\n- {addr.Name} ({addr.Address})";
                }
            }
            confirmMessage += $"\n{SecMsgResources.Instance[SecMsgResourceKey.ESIGNATURE.ESIGN_CONFIRM_2]}";
            foreach (var attachment in esSignatures)
            {
                // GetFileName strips the directory, so only bare file names appear in the prompt.
                confirmMessage += $"\n- {System.IO.Path.GetFileName(attachment.FullPath)}";
            }
            var confirmTitle = SecMsgResources.Instance[SecMsgResourceKey.Notification.ARE_YOU_SURE];
            // Only a Yes answer allows sending; No gives false.
            return COlUtils.Show(confirmMessage, confirmTitle, EMail2MsgBoxType.e2mYesNo) == DialogResult.Yes;
        }
    }
}
