/*
 * Copies an Outlook mail item's recipients, subject and body into a new-message view model,
 * showing message boxes when something stops the copy. Recipient extraction resolves the item's
 * SMTP recipients, registers each name and address, then fills the To, Cc and Bcc lists, returning
 * false when resolution yields null or reports an error. Body extraction first warns about OLE
 * attachments and lets the user cancel. It then strips every span found by CE2mItem.FindE2K from
 * the body, writing the result back and saving the item unless dontSave is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Legacy;
using NLog;
using OlAttachmentType = Microsoft.Office.Interop.Outlook.OlAttachmentType;

namespace galvadex.Client.COMAddin.OL.Implementation.Sending
{
    public static class MessageExtractor
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static bool ExtractRecipientsInto(this _MailItem mailItem, NewMessageDetailsViewModel message,
                                                 bool dontSave = false)
        {
            // dontSave is passed through to the resolver unchanged.
            var recipients = COlUtils.CSmtpRecipients.ResolveRecipients(mailItem, dontSave);
            // Clearing first stops repeated calls from piling up duplicate recipients in the
            // lists.
            ClearRecipients(message);
            // A failed resolution (null) is reported by PrepareRecipients below.
            foreach (var r in recipients?.Recipients ?? Enumerable.Empty<COlUtils.CSmtpRecipient>())
            {
                message.AddName(r.Address, r.Name);
            }
            // Names are added before validation, so they stay registered even when this returns
            // false.
            return PrepareRecipients(recipients, message.To, message.Cc, message.Bcc);
        }

        private static void ClearRecipients(NewMessageDetailsViewModel vm)
        {
            vm.To.Clear();
            vm.Cc.Clear();
            vm.Bcc.Clear();
        }

        /// <summary>
        /// Returns true with the lists untouched when there are no recipients, false with a message
        /// box on a null result or any reported error code or message, and otherwise appends the
        /// resolved addresses.
        /// </summary>
        private static bool PrepareRecipients(COlUtils.CSmtpRecipients recipientsList, List<string> toList, List<string> ccList, List<string> bccList)
        {
            if (recipientsList == null)
            {
                COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.Errors.UnresolvedSmtpAddressError],
                              SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.Errors.ErrorResolvingRecipientListTitle], EMail2MsgBoxType.e2mOK);
                return false;
            }

            // Short circuit if no recipients
            if (recipientsList.TotalRecipientsCount == 0)
            {
                return true;
            }

            if (recipientsList.ErrorCode != 0 ||
                !string.IsNullOrEmpty(recipientsList.ErrorMessage))
            {
                logger.Info($"DoItemSend.ResolveRecipients :: System Error. '{recipientsList.ErrorMessage}'. Error reported to the interactive user.");
                COlUtils.Show(recipientsList.ErrorMessage,
                              SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.Errors.ErrorResolvingRecipientListTitle], EMail2MsgBoxType.e2mOK);
                return false;
            }

            if (recipientsList.TotalRecipientsCount == 0)
            {
                COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.Errors.UnresolvedSmtpOneOrMoreAddressesError],
                              SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.Errors.ErrorResolvingRecipientListTitle], EMail2MsgBoxType.e2mOK);
                return false;
            }

            // AddRange appends, so this relies on the caller having cleared the lists.
            toList.AddRange(recipientsList.To);
            ccList.AddRange(recipientsList.Cc);
            bccList.AddRange(recipientsList.Bcc);

            return true;
        }

        public static bool ExtractBodyInto(this _MailItem mailItem, NewMessageDetailsViewModel model, out bool wasSaved)
        {
            // Passes dontSave as false, so a body with stripped spans is written back and saved.
            return ExtractBodyInto(mailItem, model, false, out wasSaved);
        }

        public static bool ExtractBodyInto(this _MailItem mailItem, NewMessageDetailsViewModel model, bool dontSave, out bool wasSaved)
        {
            var mailFormat = COlUtils.GetMailFormat(mailItem);
            var mailBody = COlUtils.GetMailItemBody(mailItem, mailFormat);
            var mailSubject = mailItem.Subject;
            // Set before the early return so the out parameter is always assigned.
            wasSaved = false;

            if (!ValidateOutlookAttachments(mailItem.Attachments))
            {
                return false;
            }

            int start;
            int length;
            bool found = false;

            // Searches again after each removal because positions shift; a body holding two spans
            // takes two passes and leaves found true.
            while (CE2mItem.FindE2K(mailBody, out start, out length))
            {
                mailBody = mailBody.Remove(start, length);
                found = true;
            }

            if (found && !dontSave)
            {
                // Plain and unspecified formats are written to Body; every other format goes to
                // HTMLBody.
                if (mailFormat == OlBodyFormat.olFormatPlain ||
                    mailFormat == OlBodyFormat.olFormatUnspecified)
                {
                    mailItem.Body = mailBody;
                }
                else
                {
                    mailItem.HTMLBody = mailBody;
                }
                // Saving keeps the stored item in step with the stripped body, and wasSaved
                // reports this to the caller.
                mailItem.Save();
                wasSaved = true;
            }

            model.Body = mailBody;
            model.Subject = mailSubject;
            // Only olFormatPlain maps to PlainText; unspecified and other formats are labelled
            // Html.
            if (mailFormat == Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatPlain)
            {
                model.Format = torvelia.Client.ToolbarUi.ViewModels.NewMessageBodyFormat.PlainText;
            }
            else
            {
                model.Format = torvelia.Client.ToolbarUi.ViewModels.NewMessageBodyFormat.Html;
            }
            return true;
        }

        private static bool ValidateOutlookAttachments(Attachments attachments)
        {
            // The container is disposed at the end of this block; ToArray runs the query before
            // then, keeping only the indices.
            using (var parent = new CComContainer())
            {
                var ole =
                    parent.AddRange(attachments.Cast<Attachment>())
                          .Where(a => a.Type == OlAttachmentType.olOLE)
                          .Select(a => a.Index).ToArray();

                if (ole.Length > 0)
                {
                    logger.Warn("Attachments contain {0} OLE attachments. Warning user.", ole.Length);
                    // OK continues with extraction; Cancel makes ExtractBodyInto return false.
                    bool upload = ToolbarMessage.ShowMessage(
                        SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.ValidateOutlookAttachments_ContainsOleWarning],
                        SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.UnsupportedFileAttachments],
                        EMail2MsgBoxType.e2mOKCancel)
                        == DialogResult.OK;
                    logger.Warn("Attachments contain {0} OLE attachments. Warned user. User picked {1}.", ole.Length, upload ? "OK" : "Cancel");
                    return upload;
                }
            }

            return true;
        }
    }
}
