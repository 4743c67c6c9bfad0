/*
 * Decides at send time whether an Outlook message must be converted to a secure message, based on
 * the default account's default-secure settings. `CheckDefaultSecure` reads the mail item's
 * subject, plain body and attachments. It then runs the attachment, content-keyword and
 * recipient-domain checks in that order, stopping at the first one that does not return
 * `NotApplicable`. The mode string drives each check: "Disabled" turns it off, "Default" forces
 * secure without asking, "Mandatory" prompts with the always icon, and any other value prompts
 * with the confirmation icon. A `UseSecure` outcome converts the view model in place; `Cancel`
 * stops sending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Legacy;
using NLog;
using COlUtils = galvadex.Client.COMAddin.OL.COlUtils;
using Outlook = Microsoft.Office.Interop.Outlook;
using Resources = torvelia.Client.ToolbarUi.Resources;

namespace galvadex.Client.COMAddin.OL.Implementation.Features
{
    public static class DefaultSecure
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True only when the default account's mode is exactly "Default". A null anywhere in the
        /// chain compares unequal and gives false.
        /// </summary>
        private static bool IsAlwaysSecure()
        {
            var boundAccount = SecureAccountBinding.Default;

            return boundAccount?.ServiceSettings?.DefaultSecureSettings?.DefaultSecure == "Default";
        }
        
        /// <summary>
        /// Returns the converted view model when the message becomes secure, and null when it is
        /// sent unchanged or sending is stopped. `continueSending` becomes false only after a
        /// `Cancel` result or a distribution-list recipient error.
        /// </summary>
        public static SecureMessageViewModel CheckDefaultSecure(SecureMessageViewModel message, out bool continueSending)
        {
            var boundAccount = SecureAccountBinding.Default;

            if (boundAccount == null)
            {
                logger.Debug("Skipping Default Secure. There's no default account.");
                continueSending = true;
                return null;
            }

            using (var x = new CComContainer())
            {
                // A null mail item means nothing can be inspected, so sending continues unchanged.
                var mailItem = message.GetMailItem(x);

                if (mailItem == null)
                {
                    continueSending = true;
                    logger.Debug(
                        $"DefaultSecure :: CheckDefaultSecure, mailItem is null for message object, message is secure: {message?.IsSecure}");
                    return null;
                }

                var defAct = SecureAccountBinding.Default;
                var sSubject = mailItem.Subject;
                var sTxtBody = mailItem.Body;
                var sHTMLBody = mailItem.HTMLBody;
                // The attachments collection is added to the container `x`, so it is tied to this
                // `using` block, inside which the attachment check runs.
                var olAttachmentsList = x.Add(mailItem.Attachments, nameof(CheckDefaultSecure));

                // From here on every early return keeps sending allowed unless a branch below
                // explicitly sets it false.
                continueSending = true;

                var defaultSecureSettings = defAct?.ServiceSettings?.DefaultSecureSettings;

                if (defaultSecureSettings == null)
                {
                    logger.Debug("Skipping Default Secure. No default secure settings for default account.");
                    return null;
                }

                //Check whether Default Secure is turned off from the backend.
                if (defaultSecureSettings.DefaultSecure == "Disabled")
                {
                    return null;
                }

                var ret = EDefaultSecureUserSelection.NotApplicable;

                // "Default" mode sets `UseSecure` up front, so none of the three checks below runs
                // and no prompt appears.
                if (defaultSecureSettings.DefaultSecure == "Default")
                {
                    ret = EDefaultSecureUserSelection.UseSecure;
                }

                //If no action on Default Secure from user, check all the methods.
                if (ret == EDefaultSecureUserSelection.NotApplicable)
                {
                    // The first check that returns anything other than `NotApplicable` decides.
                    // For example, a keyword match that the user answers with Ignore yields
                    // `UseBasic`, and the domain check is then skipped even if recipients match.
                    ret = CheckDefaultSecureAttachments(
                        defAct,
                        olAttachmentsList);
                }

                if (ret == EDefaultSecureUserSelection.NotApplicable)
                {
                    ret = CheckDefaultSecureContent(
                        defAct,
                        sSubject,
                        sTxtBody);
                }

                if (ret == EDefaultSecureUserSelection.NotApplicable)
                {
                    // With no domain list there is nothing to match, so the method returns before
                    // resolving recipients.
                    if ((defaultSecureSettings.DefaultSecureDomainList?.Count ?? 0) == 0)
                    {
                        return null;
                    }

                    var checkDefRespList = COlUtils.CSmtpRecipients.ResolveRecipients(mailItem, false);

                    checkDefRespList =
                        galvadex.Client.COMAddin.OL.COlUtils.CSmtpRecipients.ResolveRecipients(mailItem, false);

                    // A failed resolution falls back to basic sending. A distribution-list
                    // recipient is the exception: it stops sending and shows the error message.
                    if (checkDefRespList == null ||
                        (checkDefRespList.ErrorCode != COlUtils.CSmtpRecipients.EErrorCondition.NoError))
                    {
                        logger.Info(
                            $"DoItemSend.ResolveRecipients :: System Error. '{(checkDefRespList == null ? "" : checkDefRespList.ErrorMessage)}'. Defaulting to basic email.");
                        if (checkDefRespList?.ErrorCode ==
                            galvadex.Client.COMAddin.OL.COlUtils.CSmtpRecipients.EErrorCondition
                                .RecipientIsDistributionList)
                        {
                            continueSending = false;
                            COlUtils.Show(checkDefRespList.ErrorMessage,
                                Resources.SecMsgResources.Instance[
                                    SecMsgAddinResourceKey.Sending.Errors.ErrorResolvingRecipientListTitle],
                                EMail2MsgBoxType.e2mOK);
                        }

                        return null;
                    }

                    // Resolved recipients are flattened into one comma-separated string per To, Cc
                    // and Bcc field for the domain check.
                    string sTo = checkDefRespList.GetCsvList(Outlook.OlMailRecipientType.olTo);
                    string sCc = checkDefRespList.GetCsvList(Outlook.OlMailRecipientType.olCC);
                    string sBcc = checkDefRespList.GetCsvList(Outlook.OlMailRecipientType.olBCC);

                    ret = CheckDefaultSecureDomains(
                        boundAccount,
                        sTo,
                        sCc,
                        sBcc);
                }

                // `Cancel` from any prompt stops the send and returns no converted model.
                if (ret == EDefaultSecureUserSelection.Cancel)
                {
                    // Cancel operation
                    continueSending = false;
                    return null;
                }

                // Only `UseSecure` reaches here, from the mode or a prompt. `UseBasic` and
                // `NotApplicable` fall through and return null, so the item is sent as it is.
                if (ret != EDefaultSecureUserSelection.UseBasic && ret != EDefaultSecureUserSelection.NotApplicable)
                {
                    // Make conversion
                    var secMessageViewModel =
                        ConvertToSecure(message, (Outlook.MailItem)mailItem, boundAccount);

                    // `ConvertToSecure` pushed `NewSecure` onto `ComposeActionRegistry`; this pop
                    // removes it again once conversion is done, and the popped value is discarded.
                    ComposeActionRegistry.Pop(out _);

                    return secMessageViewModel;
                }

                return null;
            }
        }

        /// <summary>
        /// Converts the given view model in place with the account's defaults and returns the same
        /// instance, or null when `message` is null. It also records a `NewSecure` compose action
        /// and saves the Outlook item.
        /// </summary>
        private static SecureMessageViewModel ConvertToSecure(SecureMessageViewModel message, Outlook.MailItem e1mItem,
            SecureAccountBinding defAct)
        {
            SecureMessageViewModel secMessageViewModel = null;

            ComposeActionRegistry.Push(ComposeAction.NewSecure, string.Empty);

            if (message != null)
            {
                secMessageViewModel = message;
                secMessageViewModel.MakeSecureUsingDefault();
            }

            // The mail item is saved even when `message` was null and nothing was converted.
            e1mItem.Save();

            return secMessageViewModel;
        }

        public static bool CheckDefaultSecureCompose()
        {
            return IsAlwaysSecure();
        }

        /// <summary>
        /// Returns `NotApplicable` when settings are missing, the mode is "Disabled", the domain
        /// list is empty, or no recipient matches. Otherwise it prompts and maps the answer. This
        /// method does not test for "Default" itself, so a direct call in that mode still prompts.
        /// </summary>
        public static EDefaultSecureUserSelection CheckDefaultSecureDomains(
            SecureAccountBinding defAct,
            string sTo,
            string sCc,
            string sBcc)
        {
            var serviceSettings = defAct?.ServiceSettings?.DefaultSecureSettings;
            if (serviceSettings == null)
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }
            //Check whether Default Secure is turned off from the backend.
            if (serviceSettings.DefaultSecure == "Disabled")
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }

            // No default secure domain list, return
            if ((serviceSettings.DefaultSecureDomainList?.Count ?? 0) == 0)
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }

            // Normalize strings to lower-case and then make lists
            CUtils.NormalizeCSVList(ref sTo);
            CUtils.NormalizeCSVList(ref sCc);
            CUtils.NormalizeCSVList(ref sBcc);

            var toList = CUtils.ConvertCSVToList(sTo);
            var ccList = CUtils.ConvertCSVToList(sCc);
            var bccList = CUtils.ConvertCSVToList(sBcc);
            if (!CUtils.RecipientContainsEmailOrDomains(toList, ccList, bccList,
                    serviceSettings.DefaultSecureDomainList, out var matchingUsers) || matchingUsers == null ||
                matchingUsers.Count == 0)
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }

            // Only "Mandatory" selects the always icon; "Default" and any other value get the
            // confirmation icon.
            var eMsgIcon = serviceSettings.DefaultSecure == "Mandatory" ? EMail2MsgBoxType.e2mDefaultE2mAlways : EMail2MsgBoxType.e2mDefaultE2mConfirmation;
            string matchedUsers = "<li>" + string.Join("</li><li>", matchingUsers.ToArray()) + "</li>";
            var secureDefaultPromptResult = ToolbarMessage.ShowMessage(
                string.Format(Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultSecure.DomainRecipientKeywordsMessage], defAct.ServiceSettings.ServiceName,
                    defAct.PortalUser, matchedUsers),
                Resources.SecMsgResources.Instance[
                    SecMsgAddinResourceKey.Sending.DefaultSecure.DomainRecipientKeywordsTitle],
                eMsgIcon);

            // Cancel maps to `Cancel` and Ignore maps to a logged `UseBasic`; every other dialog
            // result maps to `UseSecure`.
            if (secureDefaultPromptResult == DialogResult.Cancel)
            {
                return EDefaultSecureUserSelection.Cancel;
            }
            else if (secureDefaultPromptResult == DialogResult.Ignore)//IGNORE
            {
                logger.Info(
                    $"Warning. User chose sending basic message even though these keywords match the domains/emails of the recipients: {matchedUsers}");
                return EDefaultSecureUserSelection.UseBasic;
            }
            return EDefaultSecureUserSelection.UseSecure;

        }

        /// <summary>
        /// Returns `NotApplicable` when there is no attachment collection, the mode is "Disabled",
        /// the attachment rule is not enabled, or the count is zero. Otherwise it decides whether
        /// the attachments require conversion.
        /// </summary>
        public static EDefaultSecureUserSelection CheckDefaultSecureAttachments(
            SecureAccountBinding defAct,
            Outlook.Attachments olAttachmentsList)
        {
            if (olAttachmentsList == null)
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }

            var defaultSecureSettings = defAct.ServiceSettings.DefaultSecureSettings;
            var attachmentsCount = olAttachmentsList.Count;

            //Check whether Default Secure is turned off from the backend.
            if (defaultSecureSettings.DefaultSecure == "Disabled")
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }

            if (defaultSecureSettings.DefaultSecureListAttach?.Enabled != true || attachmentsCount <= 0)
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }

            using (var x = new CComContainer())
            {
                var convert = false;

                // Check unsecure attachment types
                if (defaultSecureSettings.DefaultSecureAttachExcludeEmbedImg?.Enabled != true)
                {
                    convert = true;
                }
                else
                {
                    // Assess whether we have any non-image attachments
                    Outlook.Attachment olAttachment = null;
                    // Outlook collections are 1-based, so the index runs from 1 to `Count`
                    // inclusive.
                    for (int i = 1; i <= attachmentsCount; i++)
                    {
                        // GetType is unstable until the attachment is saved: 
                        // by that time, you do not know whether the attachment is embedded.
                        x.Add(olAttachment = olAttachmentsList[i], nameof(CheckDefaultSecureAttachments));
                        if (olAttachment.Type != Outlook.OlAttachmentType.olByValue)
                        {
                            convert = true;
                            break;
                        }
                        // In the special case of a GIF, JPEG, WMF, BMP or PNG on its own, its an image
                        var sExtn = Path.GetExtension(olAttachment.FileName);
                        // The lower-cased extension is looked up as a substring of the dotted
                        // list: "photo.PNG" gives ".png", which is found, so the attachment counts
                        // as an image. "report.pdf" gives ".pdf", which is not found, so
                        // conversion is required. A file with no extension counts as an image.
                        if (!string.IsNullOrEmpty(sExtn) && !".gif.jpg.jpeg.wmf.bmp.png.".Contains(sExtn.ToLower()))
                        {
                            convert = true;
                            break;
                        }
                    }
                }

                // If every attachment passed as an image, the check does not apply and the content
                // check runs next.
                if (!convert)
                {
                    return EDefaultSecureUserSelection.NotApplicable;
                }

                // Default secure "On" i.e. Convert to secure
                if (defaultSecureSettings.DefaultSecure == "Default")
                {
                    return EDefaultSecureUserSelection.UseSecure;
                }

                EMail2MsgBoxType eMsgIcon = defaultSecureSettings.DefaultSecure == "Mandatory"
                    ? EMail2MsgBoxType.e2mDefaultE2mAlways
                    : EMail2MsgBoxType.e2mDefaultE2mConfirmation;

                var secureDefaultPromptResult = ToolbarMessage.ShowMessage(
                    string.Format(Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.DefaultSecure.CheckDefaultSecureAttachments_SecureAttachmentsRequiredMessage], defAct.ServiceSettings.ServiceName, defAct.PortalUser),
                    Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.DefaultSecure.CheckDefaultSecureAttachments_UnsecureAttachmentsDetectedTitle],
                    eMsgIcon);

                // The answer maps the same way as in the domain check; the log records how many
                // attachments were present.
                if (secureDefaultPromptResult == DialogResult.Cancel)
                {
                    return EDefaultSecureUserSelection.Cancel;
                }
                else if (secureDefaultPromptResult == DialogResult.Ignore)//IGNORE
                {
                    logger.Info(
                        $"Warning. User chose send basic message even though it contained {attachmentsCount} SecMsgAttachment(s)");
                    return EDefaultSecureUserSelection.UseBasic;
                }

                return EDefaultSecureUserSelection.UseSecure;
            }
        }

        /// <summary>
        /// Scans the subject and the plain-text body, not the HTML body, against the configured
        /// keyword patterns. It prompts only when at least one matches.
        /// </summary>
        public static EDefaultSecureUserSelection CheckDefaultSecureContent(
            SecureAccountBinding defAct,
            string sSubject,
            string sTxtBody)
        {
            var defaultSecureSettings = defAct?.ServiceSettings?.DefaultSecureSettings;
            if (defaultSecureSettings == null)
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }

            //Check whether Default Secure is turned off from the backend.
            if (defaultSecureSettings.DefaultSecure == "Disabled")
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }

            if (defaultSecureSettings.DefaultSecureListRegex == null)
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }

            var matchingKeywords = new List<string>();

            // Both calls append to the same `matchingKeywords` list, and the body is scanned even
            // when the subject already matched, so the prompt lists keywords from both fields.
            var inSubject = CUtils.MessageContainsKeywords(
                defaultSecureSettings.DefaultSecureListRegex,
                sSubject,
                matchingKeywords);

            var inBody = CUtils.MessageContainsKeywords(
                defaultSecureSettings.DefaultSecureListRegex,
                sTxtBody,
                matchingKeywords);

            if (!inSubject && !inBody)
            {
                return EDefaultSecureUserSelection.NotApplicable;
            }

            var eMsgIcon = defaultSecureSettings.DefaultSecure == "Mandatory"
                ? EMail2MsgBoxType.e2mDefaultE2mAlways
                : EMail2MsgBoxType.e2mDefaultE2mConfirmation;

            // Joins matches with "\r\n - ", e.g. ["ssn", "card"] becomes "ssn\r\n - card". The
            // join adds no prefix before the first keyword.
            var listKeywords = string.Join("\r\n - ", matchingKeywords.ToArray());

            var secureDefaultPromptResult = ToolbarMessage.ShowMessage(
                string.Format(
                    Resources.SecMsgResources.Instance[
                        SecMsgAddinResourceKey.DefaultSecure.CheckDefaultSecureContent_KeywordConvertToSecureMessage],
                    defAct.ServiceSettings.ServiceName, defAct.PortalUser, listKeywords,
                    inSubject ? Resources.SecMsgResources.Instance[SecMsgResourceKey.Message.SUBJECT] : Resources.SecMsgResources.Instance[SecMsgAddinResourceKey.DefaultSecure.CheckDefaultSecureContent_ContentText]),
                Resources.SecMsgResources.Instance[
                    SecMsgAddinResourceKey.DefaultSecure.CheckDefaultSecureContent_ContentKeywordsDetectedTitle],
                eMsgIcon);

            if (secureDefaultPromptResult == DialogResult.Cancel)
            {
                return EDefaultSecureUserSelection.Cancel;
            }
            else if (secureDefaultPromptResult == DialogResult.Ignore)//IGNORE
            {
                logger.Info(
                    $"Warning. User chose sending basic message even though these keywords match the {(inSubject ? "subject" : "content")} field: {listKeywords}");
                return EDefaultSecureUserSelection.UseBasic;
            }
            return EDefaultSecureUserSelection.UseSecure;
        }

        /// <summary>
        /// `NotApplicable` lets the next check run. `UseSecure` converts the message, `UseBasic`
        /// sends it unchanged after a user override, and `Cancel` stops sending.
        /// </summary>
        public enum EDefaultSecureUserSelection
        {
            NotApplicable,
            UseSecure,
            UseBasic,
            Cancel
        }
    }
}
