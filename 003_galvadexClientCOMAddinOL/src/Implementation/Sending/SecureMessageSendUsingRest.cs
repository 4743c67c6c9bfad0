/*
 * Sends a composed Outlook message through the secure messaging REST service while a modal
 * progress dialog is shown, then rewrites the Outlook item as the notification or as the
 * sent-folder copy. Send validates e-signature placeholders, opens the dialog and, once its page
 * has loaded, starts SendFromProgressPage on a worker task. That task waits for the message to be
 * ready and runs SendMessage (FYEO password, force-send check, e-signature confirmation), which
 * calls SendMessageIsolated (pre-create, save, attachment upload, linking, and the send call with
 * its error-driven retries in CallSendMessage). Outcomes travel back in a SendMessageIsoResult,
 * then in ProgressViewModel flags that Send reads after the dialog closes. UI work goes through
 * dispatchers, the dialog's Invoke or the add-in runner, and COM objects read along the way are
 * taken inside CComContainer scopes.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Dialogs.Pages;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Drafts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Features;
using galvadex.Client.COMAddin.OL.Implementation.HideEmailAddresses;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Implementation.Workflow;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.Office.Interop.Outlook;
using RestSharp;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Common.Serialization;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using Action = System.Action;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Exception = System.Exception;

namespace galvadex.Client.COMAddin.OL.Implementation.Sending
{
    using SecureMessagingRestClient = SecMsg.ClientLib.SecureMessagingRestClient;

    public static class SecureMessageSendUsingRest
    {
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by every send; SendFromProgressPage hands it an error code and the send context
        /// when a send fails.
        /// </summary>
        private static SendingErrorHandler errorHandler = new SendingErrorHandler();
        /// <summary>
        /// One instance serves both PrepareNotification, for formatting notification HTML, and the
        /// address concealer created for sent-folder copies.
        /// </summary>
        private static readonly galvadex.Client.COMAddin.OL.Implementation.Utilities.NotificationMessageUtils _notificationMessageUtils = new galvadex.Client.COMAddin.OL.Implementation.Utilities.NotificationMessageUtils();

        /// <summary>
        /// Carries the outcome of one send from SendMessageIsolated through SendMessage to
        /// SendFromProgressPage. Cancel stops the flow, CloseMailNow and DeleteMessage become the
        /// progress view model's close and delete flags, MustSendNotification drops to false once
        /// the server reports it sent the notification itself, and SendResponse holds the
        /// notification bodies.
        /// </summary>
        private class SendMessageIsoResult
        {
            public SendMessageIsoResult()
            {
                // Created here so SendMessageIsolated can AddRange file names without a null
                // check; the list later drives the placeholder attachments.
                AllAttachmentFileNames = new List<KeyValuePair<AttachmentTypeEnum, string>>();
            }

            public bool CloseMailNow;
            public bool DeleteMessage { get; set; }
            public List<KeyValuePair<AttachmentTypeEnum, string>> AllAttachmentFileNames;
            public bool MustSendNotification;
            public SendMessageResponse SendResponse;
            public bool Cancel;
        }

        /// <summary>
        /// Runs on the caller's thread and blocks in ShowDialog until the progress form closes; the
        /// service work happens on a worker task that starts when the progress page loads. The
        /// returned SendResult is the only outcome channel: it tells the caller whether to close or
        /// delete the Outlook item and whether the send counts as cancelled, because failures are
        /// shown inside SendFromProgressPage.
        /// </summary>
        public static SendResult Send(this SecureMessageViewModel message, _MailItem mailItem)
        {
            var sendResult = new SendResult();

            // Null-safe chain: a missing binding, settings object or flag all count as disabled,
            // so placeholder validation runs only when the flag is explicitly true and the message
            // has e-signature documents.
            var advancedESignaturesEnabled = message.Binding?.ServiceSettings?.AdvancedESignatures?.Enabled == true;
            if (advancedESignaturesEnabled && message.HasEsigDocuments && !ValidPlaceholders(message, mailItem))
            {
                ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.ESIGNATURE_CHANGE_RECIPIENT.TEXT], string.Empty);
                sendResult.CloseMailNow = false;
                sendResult.IsCancelled = true;
                return sendResult;
            }

            // Both flags are set before the dialog opens and are reset by the disposable wrapper
            // on every exit from the block below, including the early return for already-sent
            // items and any exception.
            message.IsSending = true;
            message.IsReadOnlyDraft = true;
            using (new ActionOnDispose(() =>
            {
                message.IsSending = false;
                message.IsReadOnlyDraft = false;
            }))
            {
                AddinModule.CurrentInstance.RaiseUserInteraction();
                sendResult.DeleteMailNow = false;

                // Stops before any copy or dialog is made, so an already-sent notification sitting
                // in the Outbox is left untouched.
                if (message.ErrorCode == ToolbarErrorCodes.AlreadySent)
                {
                    logger.Info("User clicked Send Secure on a notification message in the Outbox for an already sent secure message. Cancelling action.");
                    sendResult.CloseMailNow = false;
                    sendResult.IsCancelled = true;
                    return sendResult;
                }

                logger.Trace("Starting send task and opening up progress form. Subject: {0}", mailItem.Subject);

                // The worker task gets both the original item and this copy; SendMessage and its
                // callees work on the copy, while attachment removal and error reporting use the
                // original.
                var copyOfMailItem = ComObjectExtensions.CopyRCW(mailItem);
                ProgressPage progressPage = null;
                ProgressViewModel progressVm = null;
                // Cancelled only when ShowDialog returns false; the worker checks the token
                // between steps, and the ready-to-send polling loop throws on it.
                var tokenSource = new CancellationTokenSource();
                var token = tokenSource.Token;

                var progressForm = new PageDialog(message);
                progressForm.Width = 600;
                progressForm.Height = 500;

                // The same close command is given to the progress view model and to
                // SendFromProgressPage, whose finally block executes it to close the form and
                // release ShowDialog.
                var closeCmd = new CloseCommand(true);
                closeCmd.CloseRequested += BasicCommand.CreateCloseHandler(progressForm);

                // A failure while building the page is only logged, so the code below still runs
                // with whatever was assigned before the failure.
                try
                {
                    progressPage = new ProgressPage();
                    progressVm = new ProgressViewModel();
                    progressVm.CloseCommand = closeCmd;
                    sendResult.ContentForm = progressForm;
                    sendResult.Pages.Add(progressPage);
                    progressPage.DataContext = progressVm;
                    progressForm.Push(progressPage, true);
                    WpfExtensions.SetOwnerToMainWindow(progressForm);
                }
                catch (Exception exception)
                {
                    logger.Info(exception, "Can't push a message to the progress page.");
                }

                // The handler removes itself before starting the worker, so a second Loaded event
                // cannot start a second send of the same message.
                RoutedEventHandler onProgressPageLoaded = null;
                onProgressPageLoaded = (sender, args) =>
                {
                    progressPage.Loaded -= onProgressPageLoaded;
                    // Task.Run keeps the service calls off the dialog's thread; the task is not
                    // awaited here, and its end is seen only through the form closing.
                    Task.Run(() => SendFromProgressPage(message, mailItem, copyOfMailItem, progressForm, progressPage, progressVm, closeCmd, token));
                };
                progressPage.Loaded += onProgressPageLoaded;

                // ShowDialog blocks until the close command or the user closes the form; a false
                // result is treated as a user cancel and signals the token, so the worker stops at
                // its next check.
                if (progressForm.ShowDialog() == false)
                {
                    tokenSource.Cancel();
                    sendResult.CloseMailNow = false;
                    sendResult.IsCancelled = true;
                    return sendResult;
                }

                // These flags were set by SendFromProgressPage before it closed the form. For
                // example, after a server-sent notification both ShouldCloseMailItem and Cancel
                // are true, so the caller closes the item and the result reports a cancel.
                sendResult.CloseMailNow = progressVm.ShouldCloseMailItem;
                sendResult.DeleteMailNow = progressVm.ShouldDeleteMailItem;
                message.IsNotificationSent = true;
                sendResult.IsCancelled = progressVm.Cancel;
            }
            return sendResult;
        }

        /// <summary>
        /// Checks the assigned e-signature placeholders against the To recipients resolved from the
        /// Outlook item and returns false at the first rule broken; with zero recipients no rule
        /// applies and it returns true. Addresses are compared lower-cased. A document whose
        /// InPlaceSignatures is null passes every rule, because the null-conditional Any yields
        /// null, which is not equal to true.
        /// </summary>
        static bool ValidPlaceholders(SecureMessageViewModel message, _MailItem mailItem)
        {
            var recipientsList = COlUtils.CSmtpRecipients.ResolveRecipients(mailItem, false).To.ToList();
            var recipientCount = recipientsList.Count;

            // Signature-type names are only checked against the recipient list when there are
            // several recipients; the document field types drive the required and locked rules.
            var signPlaceholders = new[] { "Signature", "Initials" };
            var documentPlaceholders = new[]
            {
                "TextBox",
                "CheckBox",
                "DateBox"
            };

            // Example: To holds one address, and a signer entry for a different address still has
            // any placeholder, even a document field; the first rule fails. A signer entry with a
            // null address also differs from the recipient and fails the same way.
            if (recipientCount == 1)
            {
                var recipientEmailAddress = recipientsList.FirstOrDefault()?.ToLower();

                //Document Signers assignment state: set to single signer and there is assigned document signer/s who is/are no longer in the recipients list.
                if (message.ESignatureDocuments.Any(esigDocument => esigDocument.InPlaceSignatures?
                                                                        .Any(signature => 
                                                                                signature.EmailAddress?.ToLower() != recipientEmailAddress 
                                                                                && signature.Placeholders.Any()) == true))
                {
                    logger.Warn("Some Esignature document is invalid. The current State: single recipient and there is some placeholder/s which is/are assigned to recipient who no longer exists.");
                    logger.Info($"Recipient from mailItem: {recipientEmailAddress}");
                    ValidPlaceholdersLog(message);
                    return false;
                }

                //Document fields state: set to single signer and document fields ( textbox, checkbox and datebox ) are not required and locked: this kind of document would have no interaction from single document signer.
                if (message.ESignatureDocuments.Any(esigDocument => esigDocument.InPlaceSignatures?
                                                                        .Any(signature => signature.Placeholders.Any(placeholder => 
                                                                                                                    documentPlaceholders.Contains(placeholder.Type) 
                                                                                                                    && placeholder.IsRequired == false
                                                                                                                    && placeholder.IsEditable == false)) == true))
                {
                    logger.Warn("Some Esignature document is invalid. The current State: single recipient and there is some placeholder/s which is/are set to not required and locked.");
                    logger.Info($"Recipient from mailItem: {recipientEmailAddress}");
                    ValidPlaceholdersLog(message);
                    return false;
                }
            }

            // Example with two recipients: a Signature placeholder whose signer matches neither
            // address, ignoring case, fails the first rule. A TextBox that is required and not
            // editable passes the second rule, while one that is optional or editable fails it.
            if (recipientCount > 1)
            {
                //Document Signers assignment state: set to multiple signers and document signer/s who is/are assigned is not in the recipients list anymore so it is not applicable.
                if (message.ESignatureDocuments.Any(esigDocument => esigDocument.InPlaceSignatures?
                                                                        .Any(signature =>
                                                                                 signature.Placeholders.Any(placeholder => 
                                                                                     signPlaceholders.Contains(placeholder.Type)
                                                                                     && recipientsList.FirstOrDefault(r => r.ToLower() == signature.EmailAddress?.ToLower()) == null)) == true))
                {
                    logger.Warn("Some Esignature document is invalid. The current State: multiple recipient and there is some placeholder/s which has/have Signature or Initials placeholder assigned to any recipient which no longer exists.");
                    logger.Info("Multiple recipients in mailItem");
                    recipientsList.ForEach(r =>
                    {
                        logger.Info($"Recipient from mailItem: {r}");
                    });
                    ValidPlaceholdersLog(message);
                    return false;
                }
                //Document fields state: set to multiple signers and document field ( textbox, checkbox or datebox ) which is not required, not locked: this kind of document would may have unpredictable issues for multiple signers.
                if (message.ESignatureDocuments.Any(esigDocument => esigDocument.InPlaceSignatures?
                                                                        .Any(signature =>
                                                                            signature.Placeholders.Any(placeholder => 
                                                                                documentPlaceholders.Contains(placeholder.Type)
                                                                                && (placeholder.IsRequired == false || placeholder.IsEditable == true))) == true))
                {
                    logger.Warn("Some Esignature document is invalid. The current State: multiple recipient and there is some placeholder/s which has/have some document fields placeholder ( textbox, checkbox or datebox ) not set to required on and locked");
                    logger.Info("Multiple recipients in mailItem");
                    recipientsList.ForEach(r =>
                    {
                        logger.Info($"Recipient from mailItem: {r}");
                    });
                    ValidPlaceholdersLog(message);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Logs each document name, each signer address and every placeholder serialized, so a
        /// rejected send can be diagnosed from the log; a document without signatures only logs its
        /// name.
        /// </summary>
        static void ValidPlaceholdersLog(SecureMessageViewModel message)
        {
            foreach (var esigDocument in message.ESignatureDocuments)
            {
                logger.Info($"Esig document: {esigDocument.DisplayName}");
                if (esigDocument.InPlaceSignatures == null) continue;
                foreach (var signature in esigDocument.InPlaceSignatures)
                {
                    logger.Info($"Recipient from esignature document: {signature.EmailAddress}");
                    signature.Placeholders?.ForEach(p => {
                        logger.Info(Serializer.Serialize(p));
                    });
                }
            }
        }

        /// <summary>
        /// Pushes a password confirmation page onto the dialog and waits, without holding the
        /// worker thread, until the user confirms or cancels. Confirm requires a non-empty password
        /// that matches its confirmation; otherwise an error flag is set and the wait goes on.
        /// Cancel leaves ConfirmedPassword unset, which SendMessage reads as a cancel. The page is
        /// popped before returning the view model.
        /// </summary>
        static async Task<FyeoConfirmPasswordVm> ConfirmFyeoPasswordIfNeeded(IContentViewPage pageDialog, CancellationToken token)
        {
            FyeoConfirmPasswordVm fyeoConfirmVm = null;
            FrameworkElement fyeoPage = null;
            var evt = new System.Threading.ManualResetEventSlim();
            // The view model and page are UI objects, so they are created inside Invoke on the
            // dialog's thread.
            pageDialog.Invoke(() =>
            {
                try
                {
                    fyeoConfirmVm = new FyeoConfirmPasswordVm();
                    fyeoConfirmVm.Password = "";
                    fyeoConfirmVm.ConfirmPassword = "";
                    fyeoConfirmVm.ConfirmCommand = new ActionCommand(() =>
                    {
                        var vm = fyeoConfirmVm;
                        // Validation failures return without setting the event, so the page stays
                        // open and the user can correct the entry.
                        if (vm.Password.Length <= 0)
                        {
                            vm.ShowEmptyError = true;
                            return;
                        }
                        if (!vm.IsMatch)
                        {
                            vm.ShowError = true;
                            return;
                        }
                        vm.ConfirmedPassword = vm.Password;
                        evt.Set();
                    });
                    fyeoConfirmVm.CancelCommand = new ActionCommand(() =>
                    {
                        try
                        {
                            // Clearing ConfirmPassword leaves ConfirmedPassword untouched;
                            // SendMessage then finds it empty and cancels the send.
                            fyeoConfirmVm.ConfirmPassword = null;
                            evt.Set();
                        }
                        catch (Exception exception)
                        {
                            logger.Error(exception);
                        }
                    });
                    fyeoPage = new FyeoPasswordConfirmPage();
                    fyeoPage.DataContext = fyeoConfirmVm;
                    pageDialog.Push(fyeoPage, true);
                }
                catch (Exception exception)
                {
                    logger.Error(exception);
                }
            });
            // AsTask turns the wait handle into an awaitable, so the worker thread is not blocked
            // while the user types.
            await evt.WaitHandle.AsTask();
            if (fyeoPage != null)
            {
                // Pop is marshalled back to the dialog thread, and it runs only if the page was
                // created.
                pageDialog.Invoke(() => pageDialog.Pop(ref fyeoPage));
            }
            return fyeoConfirmVm;
        }

        /// <summary>
        /// Prepares the send and hands the service work to SendMessageIsolated. It resolves the
        /// FYEO password, shows the authenticating step, applies the force-send-secure check and
        /// the e-signature confirmation, then records the sender extensions. A result with Cancel
        /// set sends the user back to composing; on such a result CloseMailNow is true only when
        /// the force-send check asked for it.
        /// </summary>
        static async Task<SendMessageIsoResult> SendMessage(SecureMessageViewModel message, _MailItem mailItem, IContentViewPage progressDialog,
                                                            ProgressPage progressPage, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            #region <Set up FYEO>
            // A unique password is needed for FYEO messages and also for confidential messages
            // that have a parent, recognised by a non-empty parent message guid.
            if (message.Options.IsFYEO ||
                (message.Options.IsConfidential && message.NewMessageDetails.ParentMessageGuid != Guid.Empty))
            {
                if (!string.IsNullOrEmpty(message.Options.FyeoUnlockPassword))
                {
                    // A stored unlock password is decrypted into the unique password, so the
                    // prompt below appears only when neither value is set.
                    message.Options.FYEOUniquePassword = CCryptoEngine.Decrypt(message.Options.FyeoUnlockPassword);
                }
                // Confirm FYEO password

#pragma warning disable CS0612 // Type or member is obsolete
                if (string.IsNullOrEmpty(message.Options.FYEOUniquePassword))
#pragma warning restore CS0612 // Type or member is obsolete
                {
                    var result = await ConfirmFyeoPasswordIfNeeded(progressDialog, token);

#pragma warning disable CS0612 // Type or member is obsolete
                    message.Options.FYEOUniquePassword = result.ConfirmedPassword;
#pragma warning restore CS0612 // Type or member is obsolete

                    // An empty confirmed password, which is what cancelling the prompt leaves,
                    // ends the send with the item kept open.
                    if (string.IsNullOrEmpty(result.ConfirmedPassword))
                    {
                        return new SendMessageIsoResult { Cancel = true, CloseMailNow = false };
                    }
                }
            }
            #endregion

            if (message == null)
            {
                logger.Warn("SecureMessageViewModel is null. There is no secure message. Sending will continue not secure.");
                return new SendMessageIsoResult { Cancel = false };
            }

            var sender = message.PenInfo;

            ProgressViewModel.ProgressMessage logingInMsg = null;
            // Dispatcher.Invoke blocks the worker until the progress message is added, so
            // logingInMsg is set before it is marked done further down.
            progressPage.Dispatcher.Invoke((Action)(() =>
            {
                var vm = progressPage.DataContext as ProgressViewModel;
                logingInMsg = vm.AddProgressMessage(SecMsgResources.Instance[SecMsgResourceKey.ViewLogin.AUTHENTICATING]);
            }));

            // check if the unit is has sendSecure disabled and the portal indicates force sending secure.
            var forceSendCloseMailNow = false;
            // The check can ask to close the item even when it stops the send; the ref flag
            // carries that choice into the returned result.
            if (!ForceSendSecure.CheckForceSendSecure(message, ref forceSendCloseMailNow))
            {
                return new SendMessageIsoResult { Cancel = true, CloseMailNow = forceSendCloseMailNow };
            }

            Session session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(message.Binding);
            var smtpRecipients = COlUtils.CSmtpRecipients.ResolveRecipients(mailItem, false);
            // The confirmation uses the recipients of the copied item; declining returns a cancel
            // with the mail kept open.
            if (!await ESignatureDocumentSending.ConfirmSend(message, progressDialog, smtpRecipients))
            {
                logger.Info("User did not confirm send. Will cancel and user will go back to composing the message.");
                return new SendMessageIsoResult { Cancel = true, CloseMailNow = false };
            }

            token.ThrowIfCancellationRequested();

            progressPage.Dispatcher.Invoke(() => logingInMsg.IsDone = true);

            var wrapper = await SendMessageIsolated(message, mailItem, progressDialog, progressPage, session, token);

            // Runs after the send with CancellationToken.None and swallows any exception, so a
            // service without the extensions call does not turn a completed send into a failure.
            try
            {
                await SetRecipientExtensions(session, message, mailItem, CancellationToken.None);
            }
            catch
            {
                logger.Warn("API doesn't support SetExtensions");
            }
            
            // When the server already sent the notification, MustSendNotification is false, so
            // DeleteMessage becomes true and SendFromProgressPage flags the item for deletion.
            wrapper.DeleteMessage = !wrapper.MustSendNotification;

            return wrapper;
        }

        /// <summary>
        /// Reads the sender address and address type from the Outlook item through the add-in
        /// runner, then PUTs them as two public extensions on the new message. Null values are sent
        /// as empty strings, so the request carries both names.
        /// </summary>
        private static async Task SetRecipientExtensions(Session session, SecureMessageViewModel message, _MailItem mailItem, CancellationToken token)
        {
            var client = await session.GetClient(true, false);

            string senderEmail = null;
            string senderType = null;
            string senderName = null;
            token.ThrowIfCancellationRequested();
            await AddinModule.CurrentInstance.Runner.Run(() =>
            {
                using (var container = new CComContainer())
                {
                    senderEmail = mailItem.SenderEmailAddress;
                    senderType = mailItem.SenderEmailType;
                    senderName = mailItem.SenderName;
                }
            });

            await client.ExecuteTaskAsync(new SetMessageExtensions
            {
                MessageGuid = message.NewMessageDetails.MessageGuid,
                Extensions =
                {
                    new Extension {IsPublic = true, Name = "OlSenderEmail", Value = senderEmail ?? ""},
                    new Extension {IsPublic = true, Name = "OlSenderType", Value = senderType ?? ""},
                }
            }, Method.PUT, token);
        }

        /// <summary>
        /// Performs the service-side steps in order: pre-create or reuse the message id, save the
        /// message, drop Outlook placeholders of linked items, save and upload Outlook attachments,
        /// link existing server items, then send. The order matters because the uploads and link
        /// calls use the NewMessageDetails.MessageGuid that PreCreate writes, and the send has to
        /// come after every attachment is in place. The token is checked between steps; once the
        /// cancel button is hidden, the send runs with CancellationToken.None.
        /// </summary>
        static async Task<SendMessageIsoResult> SendMessageIsolated(SecureMessageViewModel message, _MailItem mailItem, IContentViewPage progressDialog, ProgressPage progressPage, Session session, CancellationToken token)
        {
            ProgressViewModel progressVm = null;

            token.ThrowIfCancellationRequested();
            // A cancellable two-second pause before any service call; cancelling during it throws
            // OperationCanceledException, which SendFromProgressPage handles as a silent stop.
            await Task.Delay(TimeSpan.FromSeconds(2), token);
            token.ThrowIfCancellationRequested();

            var wrapper = new SendMessageIsoResult();
            // Starts as true, so the send request below asks the service for notification bodies,
            // because sendNotification is passed as its negation; only a response with
            // NotificationSent turns it off.
            wrapper.MustSendNotification = true;
            wrapper.SendResponse = null;

            var client = await session.GetClient(true, false);
            AccountAuthentication.SetupAutoAuthenticationUi(message, client, token);

            token.ThrowIfCancellationRequested();
            ProgressViewModel.ProgressMessage progMsg = null;
            progressPage.Dispatcher.Invoke((Action)(() =>
            {
                progressVm = progressPage.DataContext as ProgressViewModel;
                progressVm.Session = session;
                progMsg = progressVm.AddProgressMessage(SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.COMPOSE_NEW_SECURE_MESSAGE]);
            }));

            token.ThrowIfCancellationRequested();
            var preCreateResponse = await PreCreate(client, message, token);
            // Service errors carried in the response throw; a missing response or an empty guid
            // instead cancels quietly with the item left open.
            SecureMessagingRestClient.ThrowIfErrors(preCreateResponse?.ResponseStatus);
            if ((preCreateResponse?.MessageGuid ?? default(Guid)) == default(Guid))
            {
                logger.Info("PreCreateMessage returned an empty message guid.");
                wrapper.Cancel = true;
                return wrapper;
            }

            token.ThrowIfCancellationRequested();
            // Same pattern as the pre-create: errors throw, while a null response becomes a quiet
            // cancel.
            var saveMessageResponse = await client.SaveMessage(message, token);
            if (saveMessageResponse != null)
            {
                SecureMessagingRestClient.ThrowIfErrors(saveMessageResponse?.ResponseStatus);
            }
            else
            {
                logger.Info("SaveMessage returned null.");
                wrapper.Cancel = true;
                return wrapper;
            }

            token.ThrowIfCancellationRequested();
            progressPage.Dispatcher.Invoke(() => progMsg.IsDone = true);
            
            CountAttachments(message, mailItem);

            // Display names are reduced to file names so they match the names that placeholder
            // .txt attachments carry once RemoveOutlookPlaceholders strips their suffix.
            var localLinkedAttachs = message.Attachments.Where(e => e.IsLinked).Select(a => Path.GetFileName(a.DisplayName)).ToList();
            var localLinkedEsigAttachs = message.ESignatureDocuments.Where(e => e.IsLinked).Select(a => Path.GetFileName(a.DisplayName)).ToList();
            var localLinkedFolderAttachs = message.Folders.Where(e => e.IsLinked).Select(a => Path.GetFileName(a.DisplayName)).ToList();
            token.ThrowIfCancellationRequested();
            // Runs before PrepareAttachments, so OLE items and the placeholder files of linked
            // items are deleted from the Outlook item and are not uploaded as new attachments.
            RemoveOutlookPlaceholders (mailItem, localLinkedAttachs.Concat(localLinkedEsigAttachs).Concat(localLinkedFolderAttachs));

            // ToList forces the lazy PrepareOutlookAttachments here, which creates the temp folder
            // and saves each remaining Outlook attachment to disk.
            var newAttachs = PrepareAttachments(message, mailItem).ToList();

            var newEsigDocumentCount = CountEsigDocuments(message);
            logger.Debug($"Preparing {newEsigDocumentCount} E-Signature documents.");
            var newFoldersCount = CountFolders(message);

            // The attach step appears in the progress list only when there is something to attach,
            // and the same test guards marking it done later, so progMsg is the attach message
            // whenever that happens.
            if (newEsigDocumentCount > 0 || newAttachs.Count > 0 || newFoldersCount > 0)
            {
                progressPage.Dispatcher.Invoke(() =>
                {
                    progMsg = progressVm.AddProgressMessage(
                          SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.ATTACH_SECURE_FILE_MESSAGE]);
                });
            }

            #region Attachment handling
            // Collects the names later written as placeholder attachments: local items that are
            // unlinked or included, plus the Outlook attachments just saved, each typed by
            // GetAttachmentType.
            wrapper.AllAttachmentFileNames.AddRange(GetAllLocalFileNames(message));
            wrapper.AllAttachmentFileNames.AddRange(newAttachs.Select(a =>
                new KeyValuePair<AttachmentTypeEnum, string>(GetAttachmentType(a),
                                                             Path.GetFileName(a.FullPath))));

            var allAttachments = newAttachs;

            var pen = CConfig.GetActivationByPENGuid(session.Email, session.PortalGuid.ToString("D"));

            // When the profile data is missing, async upload defaults to on with a threshold of 0.
            var asyncEnabled = pen?.pen?.penProfile?.useAsyncUpload ?? true;
            var asyncThreshold = pen?.pen?.penProfile?.useAsyncUploadThreshold ?? 0;

            var handler = new AttachmentHandler(asyncEnabled, asyncThreshold);

            token.ThrowIfCancellationRequested();
            // Sync waits for the upload to finish on this worker thread before linking and sending
            // go on.
            SecMsg.ClientLib.Extensions.TaskExtensions.Sync(() => handler.UploadAttachments(
                client,
                message.Binding,
                message.NewMessageDetails.MessageGuid,
                allAttachments,
                progressPage,
                false,
                false,
                null));
            #endregion

            // These methods are lazy iterators, so nothing is linked until they are enumerated.
            // The Count() calls in the log line below are what run the link PUTs, once for each
            // sequence, so changing or removing that log line changes whether linking happens.
            var localLinkedAttachResults = AddLinkedAttachments(client, message);
            var eSigDocumentLinkedResults = AddLinkedESigDocuments(client, message);
            var folderLinkResults = AddLinkedFolders(client, message);

            logger.Info($"Linked {localLinkedAttachResults.Count()} attachments and {eSigDocumentLinkedResults.Count()} e-sig docs and {folderLinkResults.Count()} folders.");
            logger.Info("Adding linked documents. If any.");

            if (newEsigDocumentCount > 0 || newAttachs.Count > 0 || newFoldersCount > 0)
            {
                progressPage.Dispatcher.Invoke(() => { progMsg.IsDone = true; });
            }

            logger.Info("Calling SendMessage");

            if (message.Options.ForYourEyesOnlyType == "uniquePass")
            {
                var unqPass = message.Options.FYEOUniquePassword;
            }

            var evtHide = new TaskCompletionSource<bool>();
            // Hidden before the send because the request below runs with CancellationToken.None
            // and cannot be stopped by the token; awaiting the completion source makes sure the
            // button is gone first.
            progressPage.Dispatcher.Invoke((Action)(() =>
            {
                progressVm.CancelVisibility = Visibility.Collapsed;
                evtHide.SetResult(true);
            }));
            await evtHide.Task;
            token.ThrowIfCancellationRequested();

            // MustSendNotification is still true here, so sendNotification is false and the
            // request asks for notification bodies instead of having the service email them.
            wrapper.SendResponse = await CallSendMessage(
                    client,
                    message,
                    progressDialog,
                    progressPage,
                    !wrapper.MustSendNotification,
                    CancellationToken.None);
            #region <Handle CSendCL_E112>
            // Null means CallSendMessage already handled the error with a message, a page or a
            // declined retry, so the result is a plain cancel.
            if (wrapper.SendResponse == null)
            {
                logger.Info("SendMessage returned null. This usually means there was an error reported by the service that either cannot be resolved now, or the user clicked No/Cancel.");
                wrapper.CloseMailNow = false;
                wrapper.Cancel = true;
                return wrapper;
            }
            #endregion

            // Clearing MustSendNotification makes SendMessage mark the item for deletion and
            // routes SendFromProgressPage into its sent-folder branch.
            if (wrapper.SendResponse.NotificationSent)
            {
                wrapper.MustSendNotification = false;
            }
            SecureMessagingRestClient.ThrowIfErrors(wrapper?.SendResponse?.ResponseStatus);

            wrapper.CloseMailNow = false;
            wrapper.Cancel = false;
            return wrapper;
        }

        /// <summary>
        /// The e-signature flag is checked first, so an item marked as both e-signature and folder
        /// counts as e-signature; anything else gets default(AttachmentTypeEnum).
        /// </summary>
        private static AttachmentTypeEnum GetAttachmentType(MailAttachment attachment)
        {
            if (attachment.IsEsign)
            {
                return AttachmentTypeEnum.ESignatures;
            }
            else if (attachment.IsFolder)
            {
                return AttachmentTypeEnum.Folders;
            }
            return default(AttachmentTypeEnum);
        }

        /// <summary>
        /// Keeps an item when it is not linked, or when it is linked and included; an unlinked item
        /// is listed even if IsIncluded is false. The name comes from FullPath, or from DisplayName
        /// when the path is null, reduced to its file name.
        /// </summary>
        static IEnumerable<KeyValuePair<AttachmentTypeEnum, string>> GetAllLocalFileNames(SecureMessageViewModel message)
        {
            return message.Attachments.Where(a => !a.IsLinked || a.IsIncluded)
                .Concat(message.ESignatureDocuments.Where(e => !e.IsLinked || e.IsIncluded).Cast<MailAttachment>()
                    .Concat(message.Folders.Where(f => !f.IsLinked || f.IsIncluded).Cast<MailAttachment>()))
                .Select(m => new KeyValuePair<AttachmentTypeEnum, string>(GetAttachmentType(m), Path.GetFileName(m.FullPath ?? m.DisplayName)));
        }

        /// <summary>
        /// Deletes every OLE attachment, and every .txt attachment whose name without the suffix
        /// matches a linked item. Example: 'Report.PDF-temp.txt' lower-cases to
        /// 'report.pdf-temp.txt', is cut to 'report.pdf', and is deleted if a linked item is named
        /// 'report.pdf' in any case; an attachment whose name does not end in .txt is kept.
        /// </summary>
        private static void RemoveOutlookPlaceholders(_MailItem mailItem, IEnumerable<string> linkedAttachsNames)
        {
            // Lower-casing both sides makes the match case-insensitive; the projection is lazy and
            // runs again for each attachment checked.
            linkedAttachsNames = linkedAttachsNames.Select(lan => lan.ToLower());
            using (var cc = new CComContainer())
            {
                foreach (var mailAttachment in cc.AddRange<Attachment>(mailItem.Attachments))
                {
                    if (mailAttachment.Type == OlAttachmentType.olOLE)
                    {
                        mailAttachment.Delete();
                    }
                    else
                    {
                        var filename = mailAttachment.FileName.ToLower();
                        if (filename.EndsWith("-temp.txt"))
                        {
                            filename = filename.Substring(0, filename.IndexOf("-temp.txt"));
                        }
                        else if (filename.EndsWith(".txt"))
                        {
                            filename = filename.Substring(0, filename.IndexOf(".txt"));
                        }
                        else continue;

                        if (linkedAttachsNames.Contains(filename))
                        {
                            mailAttachment.Delete();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Lazy iterator: each included, linked attachment is linked to the new message by a PUT
        /// only as the sequence is enumerated, and a service error throws during enumeration.
        /// Nothing is yielded when NewMessageDetails is null.
        /// </summary>
        static IEnumerable<string> AddLinkedAttachments(SecureMessagingClient client, SecureMessageViewModel message)
        {
            if (message.NewMessageDetails != null)
            {
                var action = message.NewMessageDetails.Action;

                foreach (var mailAttachment in message.Attachments.Where(e => e.IsLinked))
                {
                    if (!mailAttachment.IsIncluded)
                        continue;

                    logger.Info($"Linking SecMsgAttachment {mailAttachment.AttachmentGuid} to message {message.MessageGuid}.");
                    var response = client.Put(new LinkAttachment
                    {
                        AttachmentGuid = mailAttachment.AttachmentGuid,
                        MessageGuid = message.NewMessageDetails.MessageGuid,
                    });

                    SecureMessagingRestClient.ThrowIfErrors(response.ResponseStatus);

                    yield return mailAttachment.DisplayName;
                }
            }
        }

        /// <summary>
        /// Clears the read receipt and the delivery report requests when the
        /// AutomaticallyRemoveReadReceipt preference is on; the same preference governs both flags,
        /// and with it off only warnings are logged.
        /// </summary>
        static void DisableReadReceipt(_MailItem e1MItem)
        {
            var preferences = AddinModule.Preferences;
            // check for ReadReceipt stuff
            if (e1MItem.ReadReceiptRequested)
            {
                // we remove this ReadReceiptRequested for e2m messages
                logger.Info("Info. Detected Read Receipt Request option. Attempting removal");
                if (preferences.AutomaticallyRemoveReadReceipt)
                {
                    e1MItem.ReadReceiptRequested = false;
                }
                else
                {
                    logger.Info("Warning. Outgoing galvadex message includes Read Receipt Request option (setting disabled by user)");
                }
            }

            if (e1MItem.OriginatorDeliveryReportRequested)
            {
                logger.Info("Info. Detected Delivery Receipt Request option. Attempting removal");
                if (preferences.AutomaticallyRemoveReadReceipt)
                {
                    e1MItem.OriginatorDeliveryReportRequested = false;
                }
                else
                {
                    logger.Info("Warning. Outgoing galvadex message includes Delivery Receipt Request option (setting disabled by user)");
                }
            }
        }

        /// <summary>
        /// Turns the Outlook item into the notification mail. It uses the service's HTML body,
        /// formatted by the shared utils, when there is one, otherwise the plain text body with the
        /// HTML body cleared first. It then stamps the message and portal ids as X-headers, strips
        /// draft tracking and the action header, and marks the view model as notified. Any
        /// exception is logged and returned as false so the caller can cancel.
        /// </summary>
        private static bool PrepareNotification(_MailItem e1mItem, SecureMessageViewModel message,
                                                SendMessageResponse sendResponse)
        {
            try
            {
                logger.Info("Preparing notifcation.");

                // A null or empty HTML body selects the plain text branch, even if the text body
                // is null as well.
                if (!String.IsNullOrEmpty(sendResponse.NotificationBodyHtml))
                {
                    COlUtils.SetMailFormat(e1mItem, OlBodyFormat.olFormatHTML);
                    e1mItem.HTMLBody = _notificationMessageUtils.GetFormatedNotificationMessageBody(sendResponse.NotificationBodyHtml);
                }
                else
                {
                    e1mItem.HTMLBody = "";
                    e1mItem.Body = sendResponse.NotificationBodyText;
                    COlUtils.SetMailFormat(e1mItem, OlBodyFormat.olFormatPlain);
                }
                message.IsNotificationSent = true;

                message.SetXHeader(e1mItem, "X-Secure-Message-Id", message.NewMessageDetails.MessageGuid.ToString("D"));
                // Parsing and formatting with 'D' gives the 36-character, lower-case, hyphenated
                // form of the portal guid; a value that is not a guid throws and makes the method
                // return false.
                message.SetXHeader(e1mItem, "X-Secure-Message-PortalId",
                                   Guid.Parse(message.PenInfo.PenGuid).ToString("D"));

                logger.Info("Removing DraftIDs/InspectorInfo.");

                // Prepare a notification to send
                COlUtils.RemoveDraftInspectorInfo(e1mItem);
                COlUtils.RemoveDraftIdFromUserProp(e1mItem);

                // The header is removed from the item only when the view model's own header map
                // contains it.
                if (message.XHeaders.ContainsKey("X-Secure-Message-Action".ToString()))
                {
                    e1mItem.RemoveXHeader("X-Secure-Message-Action");
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Couldn't prepare notification. It failed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the helper's result and discards whether Outlook itself was updated.
        /// </summary>
        private static bool PrepareReplyTo(_MailItem mailItem, string replyToAddress)
        {
            bool outlookWasUpdated;
            return COlUtils.AddReplyToEmail2Field(mailItem, replyToAddress, out outlookWasUpdated);
        }

        /// <summary>
        /// Sum of the Outlook attachment count and the included local, e-signature and folder
        /// items; for example, 2 Outlook attachments, 1 included file and 1 included folder give 4.
        /// </summary>
        private static int CountAttachments(SecureMessageViewModel info, _MailItem item)
        {
            return CountOutlookAttachments(item)
                   + CountLocalAttachments(info)
                   + CountEsigDocuments(info)
                   + CountFolders(info);
        }

        static int CountEsigDocuments(SecureMessageViewModel info)
        {
            return info.ESignatureDocuments.Count(e => e.IsIncluded);
        }

        static int CountLocalAttachments(SecureMessageViewModel info)
        {
            return info.Attachments.Count(a => a.IsIncluded);
        }

        static int CountFolders(SecureMessageViewModel info)
        {
            return info.Folders.Count(a => a.IsIncluded);
        }

        /// <summary>
        /// The attachments collection is added to the container, so the COM object belongs to this
        /// scope.
        /// </summary>
        private static int CountOutlookAttachments(_MailItem item)
        {
            using (var cc = new CComContainer())
            {
                return cc.Add(item.Attachments).Count;
            }
        }

        /// <summary>
        /// Issues the send PUT and, when the service answers with a numbered error, shows the
        /// matching dialog or page. Only two outcomes retry: confirming invitations sets
        /// InviteNewUsers, and completing the challenge-response form sets CraCode. Every other
        /// handled error returns null, which callers treat as a cancel, and an exception with no
        /// service error inside is rethrown.
        /// </summary>
        private static async Task<SendMessageResponse> CallSendMessage(SecureMessagingClient client, SecureMessageViewModel message, IContentViewPage pageDialog, ProgressPage progressPage,
                                                       bool sendNotification, CancellationToken token)
        {
            var messageGuid = message.NewMessageDetails.MessageGuid;

            var composeHtml = message.NewMessageDetails.Format == NewMessageBodyFormat.HTML;

            var fyeoPassword = message.Options.FYEOUniquePassword;

            // With sendNotification the service is asked to send the notification itself. Without
            // it, the request names the single body format wanted: HTML when the message was
            // composed in HTML, TEXT otherwise.
            var request = sendNotification
                              ? new SendMessage
                              {
                                  InviteNewUsers = false,
                                  MessageGuid = messageGuid,
                                  SendNotification = true,
                                  SendEmailNotification = true,
                              }
                              : new SendMessage
                              {
                                  InviteNewUsers = false,
                                  MessageGuid = messageGuid,
                                  SendNotification = false,
                                  SendEmailNotification = false,
                                  NotificationFormats = new List<string> { composeHtml ? "HTML" : "TEXT" },
                              };

            // An empty FYEO password is left out of the request rather than sent as an empty
            // value.
            if (!string.IsNullOrEmpty(fyeoPassword))
                request.Password = fyeoPassword;

            bool keepGoing = true;
            // keepGoing is reset at the top of each pass, so the loop repeats only when a handler
            // sets it again; the request object is reused, so flags set for a retry stay set.
            while (keepGoing)
            {
                keepGoing = false;
                int errorNumber = 0;
                try
                {
                    var response = await client.ExecuteTaskAsync(request, Method.PUT, token);
                    if (response?.Response?.ResponseStatus != null)
                    {
                        // Errors carried inside a successful response are thrown here, so they
                        // reach the same catch as service exceptions raised by the call.
                        SecureMessagingRestClient.ThrowIfErrors(response.Response.ResponseStatus);
                    }

                    return response.Response;
                }
                catch (Exception originalException)
                {
                    // Only a SecureMessagingServicesException found in the inner exception chain
                    // is handled; any other exception is rethrown unchanged.
                    var innerException = originalException.GetInnerExceptions().ToList().TakeFirst<SecureMessagingServicesException>();

                    if (innerException == null) throw;
                    if (innerException.Response == null)
                    {
                        logger.Info($"Unknown error - no ResponseStatus.");
                        return null;
                    }

                    // Builds an HTML version of the service message for the dialogs: 'A\nB'
                    // becomes '<html><body><p>A</p><p>B</p></body></html>'.
                    var errMsg = "<html><body><p>"+innerException.Response.Message.Replace("\n", "</p><p>")+"</p></body></html>";

                    // A non-numeric error code is logged and ends the send without a dialog.
                    if (!int.TryParse(innerException.Response.ErrorCode, out errorNumber))
                    {
                        logger.Info($"Unknown error - err code: {innerException.Response.ErrorCode}, message: {innerException.Response.Message}");
                        return null;
                    }

                    bool? pageDialogResult = null;

                    switch (errorNumber)
                    {
                        case 17:
                            // Shown through the progress page's dispatcher rather than through the
                            // page dialog, and then the send ends.
                            progressPage.Dispatcher.Invoke(() =>
                                ToolbarMessage.ShowMessage(errMsg, SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultNotificationDialogTitle], EMail2MsgBoxType.e2mOK));
                            return null;

                        case 28: //No messages remaining
                            {
                                #region <Code>

                                // The page's command releases the wait and pops the page, so the
                                // worker blocks on Wait until the user dismisses it; only the
                                // worker thread is blocked.
                                var evt = new System.Threading.ManualResetEventSlim();
                                FrameworkElement page = null;
                                pageDialog.Invoke(() =>
                                 {
                                     page = new NoMessagesRemainingPage(
                                         new SimpleCommand(() =>
                                         {
                                             evt.Set();
                                             pageDialog.Pop(ref page);
                                         }));
                                     pageDialog.Push(page, true);
                                 });
                                evt.Wait();

                                return null;

                                #endregion
                            }

                        case 30:
                            {
                                #region <Code>
                                // Invitees come from the structured error list when it has
                                // entries. Otherwise the fallback regex takes the text after each
                                // dash up to the trailing whitespace, so a line '- X' followed by
                                // a newline yields 'X'.
                                var bodyText = innerException.Response.Message;
                                List<string> newUsers = null;
                                if (innerException.Response.Errors != null &&
                                    innerException.Response.Errors.Any())
                                {
                                    newUsers = innerException.Response.Errors.Select(err => err.Message).ToList();
                                }
                                else
                                {
                                    // fallback regex old method
                                    newUsers = Regex.Matches(innerException.Message, @"[-]\s*(.+)\s+")
                                    .Cast<Match>()
                                    .Select(m => m.Groups[1].Value.Trim()).ToList();
                                }

                                // One invitee is used as it is; several are joined with paragraph
                                // breaks, so X and Y become 'X</p><p>Y'.
                                var nus = newUsers.Last();
                                if (newUsers.Count > 1)
                                {
                                    nus = string.Join("</p><p>", newUsers);
                                }
                                
                                ConfirmInviteNewUsersPage invitePg = null;

                                var inviteTcs = new TaskCompletionSource<bool>();
                                FrameworkElement fwe;
                                
                                // The invite page and its view model are built through the add-in
                                // runner. Both commands complete the same TaskCompletionSource,
                                // and TrySetResult ignores any click after the first.
                                await AddinModule.CurrentInstance.Runner.Run(() =>
                                {
                                    invitePg = new ConfirmInviteNewUsersPage();
                                    var inviteVm = new InviteNewUsersViewModel();
                                    inviteVm.Invitees.AddRange(newUsers);
                                    inviteVm.CancelCommand = new SimpleCommand (() => inviteTcs.TrySetResult(false));
                                    inviteVm.ConfirmCommand = new SimpleCommand(() => inviteTcs.TrySetResult(true));
                                    invitePg.DataContext = inviteVm;
                                });
                                fwe = (FrameworkElement) invitePg;
                                var infoText = string.Format(SecMsgResources.Instance.GetString("*" + SecMsgAddinResourceKey.Sending.InviteNewUsers.Body), SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.InviteNewUsers.Title], (object)nus);
                                await AddinModule.CurrentInstance.Runner.Run(() => {
                                    pageDialog.Push((FrameworkElement)invitePg, false);
                                });
                                // The worker awaits the user's choice, then pops the page before
                                // acting on it.
                                await inviteTcs.Task;
                                await AddinModule.CurrentInstance.Runner.Run(() => { pageDialog.Pop(ref fwe); });
                                if (!inviteTcs.Task.Result)
                                {
                                    return null;
                                }
                                else
                                {
                                    // The same request is sent again with InviteNewUsers set:
                                    // break leaves the switch and keepGoing restarts the loop.
                                    request.InviteNewUsers = true;
                                    logger.Info("Trying again, user inviting new users.");
                                    keepGoing = true;
                                }

                                break;
                                #endregion
                            }

                        // Codes 38, 49, 51, 74, 915, 929 and 8871 act like the default case: the
                        // HTML error text is shown in the page dialog and the send ends, some with
                        // an extra log line.
                        case 38:
                            ToolbarMessage.ShowMessage(pageDialog, errMsg, SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultNotificationDialogTitle], EMail2MsgBoxType.e2mOK);
                            logger.Info("Bad FYEO Password. Exiting.");
                            return null;

                        case 44:
                        case 45:
                            {
                                #region <Code>
                                // Each match is a whole ' - token ' span; Trim and removing '- '
                                // leave the bare token, so ' - X ' yields 'X'.
                                var emailAddrFull = Regex.Matches(innerException.Message, @"\s-\s(\S+)\s")
                                    .Cast<Match>()
                                    .Select(m => m.Captures[0].Value.Trim().Replace("- ", ""));

                                // The addresses appear one per line, between a leading and a
                                // trailing line break, and the separator puts a space before each
                                // one after the first.
                                string sCRAEmailAddress = "\n" + string.Join("\n ", emailAddrFull) + "\n";

                                // The lines after the first two lines of the exception message
                                // become the additional text, joined with spaces.
                                var detailLines = innerException.Message.Split(new[] { "\r\n" }, StringSplitOptions.None).Skip(2);
                                var additionaltext = string.Join(" ", detailLines).Trim();

                                string memberId = "";

                                // Without any matched address the challenge-response form is not
                                // offered; a fixed message is shown and the send ends.
                                if (emailAddrFull.Any())
                                {
                                    progressPage.Dispatcher.Invoke(() =>
                                    {
                                        var vm = new ChallengeResponseAuthViewModel
                                        {
                                            NewUserEmail = sCRAEmailAddress
                                        };
                                        var form = new ChallengeResponseAuthForm();
                                        ((BasicCommand)vm.InviteCommand).CloseRequested += BasicCommand.CreateCloseHandler(form);
                                        ((BasicCommand)vm.CloseCommand).CloseRequested += BasicCommand.CreateCloseHandler(form);
                                        // Runs each view-model action directly, because the form
                                        // is already being driven on the progress page's
                                        // dispatcher thread.
                                        vm.CustomUiThreadRunner = (b, a) => a();

                                        string caption = (message.PenInfo?.Binding ?? message.Binding).ServiceSettings?.CRA?.CRACaption;
                                        vm.Caption = caption;
                                        // Drops the final character of the additional text before
                                        // showing it.
                                        vm.InvitationAdditionalLblText = additionaltext.Remove(additionaltext.Length - 1);

                                        ProgressForm.SetAsOwner(form);
                                        form.DataContext = vm;

                                        // ShowDialog blocks inside the dispatcher call; its result
                                        // and the member id entered are read back after the form
                                        // closes.
                                        pageDialogResult = form.ShowDialog();
                                        memberId = vm.MemberId;
                                    });
                                }
                                else
                                {
                                    logger.Info("Received this: {0}.", innerException.Response.Message);
                                    progressPage.Dispatcher.Invoke(() =>
                                        ToolbarMessage.ShowOk(
                                            SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.CRA.NO_MULTIPLE_INVITES],
                                            SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.CRA.TITLE]));
                                    return null;
                                }

                                // Only an explicit true result retries; false, or null when the
                                // form closed without a result, ends the send.
                                if (pageDialogResult != true)
                                {
                                    logger.Debug($"New galvadex Members with CRA detected and user didn't want to invite them.");
                                    return null;
                                }
                                else
                                {
                                    keepGoing = true;
                                    logger.Info($"Got CRA code, trying again.");
                                    // The member id from the form is sent back as the
                                    // challenge-response code on the retry.
                                    request.CraCode = memberId;
                                }

                                break;
                                #endregion
                            }

                        case 49:
                            ToolbarMessage.ShowMessage(pageDialog, errMsg, SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultNotificationDialogTitle], EMail2MsgBoxType.e2mOK);
                            logger.Info("Got error 49, not continuing.");
                            return null;

                        case 51:
                            logger.Info("No FYEO password. Not continuing.");
                            ToolbarMessage.ShowMessage(pageDialog, errMsg, SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultNotificationDialogTitle], EMail2MsgBoxType.e2mOK);
                            return null;

                        case 74:
                            logger.Info("Reached limit. Not continuing.");
                            ToolbarMessage.ShowMessage(pageDialog, errMsg, SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultNotificationDialogTitle], EMail2MsgBoxType.e2mOK);
                            return null;

                        case 27: //Out of invitations
                        case 800: //Out of invitations, with -sent_direct suffix
                            {
                                #region <Code>

                                // Get invitations remaining from parsed response
                                var regexMatch = Regex.Match(innerException.Response.Message, @"([0-9]+) invitations{0,1} remaining.");
                                // Example: a message containing '3 invitations remaining.' and '5
                                // new recipients' gives remaining '3' and newRecipients '5' for
                                // the out-of-invitations page; the page's command releases the
                                // wait.
                                if (regexMatch.Success)
                                {
                                    var remaining = regexMatch.Groups[1].Value;
                                    regexMatch = Regex.Match(innerException.Response.Message, @"([0-9]+) new recipients{0,1}");
                                    var newRecipients = regexMatch.Groups[1].Value;
                                    var evt = new System.Threading.ManualResetEventSlim();
                                    logger.Info($"Out of invitations.");
                                    FrameworkElement page = null;
                                    pageDialog.Invoke(
                                        () =>
                                        {
                                            page = new OutOfInvitationsPage(
                                                new SimpleCommand(() => evt.Set()))
                                            {
                                                InvitesRemaining = int.Parse(remaining),
                                                InvitesRequested = int.Parse(newRecipients)
                                            };
                                            pageDialog.Push(page, true);
                                        });
                                    // The only caller passes CancellationToken.None here, so only
                                    // the page's command ends this wait.
                                    evt.Wait(token);
                                    pageDialog.Invoke(() => pageDialog.Pop(ref page));
                                }
                                else
                                {
                                    // A message without the pattern falls back to the generic HTML
                                    // dialog; both paths end the send.
                                    logger.Info($"800 error but message didn't match regex. Message:\n\n{innerException.Response.Message}");
                                    ToolbarMessage.ShowMessage(pageDialog, errMsg, SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultNotificationDialogTitle], EMail2MsgBoxType.e2mOK);
                                }
                                return null;
                                #endregion
                            }

                        // Ends the send without showing any dialog.
                        case 811:
                            return null;

                        case 915:
                            ToolbarMessage.ShowMessage(pageDialog, errMsg, SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultNotificationDialogTitle], EMail2MsgBoxType.e2mOK);
                            return null;

                        case 929: //Inactivity invite
                            ToolbarMessage.ShowMessage(pageDialog, errMsg, SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultNotificationDialogTitle], EMail2MsgBoxType.e2mOK);
                            return null;

                        case 8871:
                            ToolbarMessage.ShowMessage(pageDialog, errMsg, SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultNotificationDialogTitle], EMail2MsgBoxType.e2mOK);
                            return null;

                        default:
                            ToolbarMessage.ShowMessage(pageDialog, errMsg, SecMsgResources.Instance[SecMsgAddinResourceKey.Sending.DefaultNotificationDialogTitle], EMail2MsgBoxType.e2mOK);
                            return null;
                    } //switch
                } // catch
            } // while

            return null;
        }

        /// <summary>
        /// Selects the included e-signature documents that are not linked to an existing server
        /// item.
        /// </summary>
        static IEnumerable<MailAttachment> PrepareNewESigDocuments(SecureMessageViewModel message)
        {
            return message.ESignatureDocuments.Where(e => !e.IsLinked && e.IsIncluded);
        }

        /// <summary>
        /// Same lazy linking as AddLinkedAttachments, for included and linked e-signature
        /// documents, but without the check on NewMessageDetails.
        /// </summary>
        static IEnumerable<string> AddLinkedESigDocuments(SecureMessagingClient client, SecureMessageViewModel message)
        {
            foreach (var esigDoc in message.ESignatureDocuments.Where(e => e.IsLinked && e.IsIncluded))
            {
                logger.Debug("Linking SecMsgAttachment {0} to message {1}.", esigDoc.AttachmentGuid, message.NewMessageDetails.MessageGuid);

                var response = client.Put(new LinkAttachment
                {
                    AttachmentGuid = esigDoc.AttachmentGuid,
                    MessageGuid = message.NewMessageDetails.MessageGuid,
                });

                SecureMessagingRestClient.ThrowIfErrors(response.ResponseStatus);

                yield return esigDoc.DisplayName;
            }
        }

        /// <summary>
        /// Same lazy linking for included and linked folders; each PUT runs only as the sequence is
        /// enumerated.
        /// </summary>
        static IEnumerable<string> AddLinkedFolders(SecureMessagingClient client, SecureMessageViewModel message)
        {
            foreach (var esigDoc in message.Folders.Where(e => e.IsLinked && e.IsIncluded))
            {
                logger.Debug("Linking SecMsgAttachment {0} to message {1}.", esigDoc.AttachmentGuid, message.NewMessageDetails.MessageGuid);

                var response = client.Put(new LinkAttachment
                {
                    AttachmentGuid = esigDoc.AttachmentGuid,
                    MessageGuid = message.NewMessageDetails.MessageGuid,
                });

                SecureMessagingRestClient.ThrowIfErrors(response.ResponseStatus);

                yield return esigDoc.DisplayName;
            }
        }

        /// <summary>
        /// Auto-retrieve of sent items comes from the account binding's settings, falling back to
        /// the message binding, and is switched off for FYEO messages; it decides how the temporary
        /// attachment folder is named.
        /// </summary>
        private static IEnumerable<MailAttachment> PrepareAttachments(SecureMessageViewModel message, _MailItem item)
        {
            bool autoRetrieveSentItems =
                (message.PenInfo?.Binding ?? message.Binding)?.ServiceSettings?.AutoRetrieveSentItems?.Enabled == true;
            if (message.Options.IsFYEO)
            {
                autoRetrieveSentItems = false;
            }
            return PrepareOutlookAttachments(item, message.NewMessageDetails.Action, autoRetrieveSentItems);
        }

        /// <summary>
        /// Lazy iterator: the temp folders are created and each attachment is saved to disk only
        /// when the result is enumerated. OLE attachments are skipped, and on a forward any
        /// attachment whose hash matches one on the parent item is left out. Each yielded item
        /// points at its saved copy and has the default attachment status.
        /// </summary>
        private static IEnumerable<MailAttachment> PrepareOutlookAttachments(_MailItem mailItem,
                                                                             NewMessageDetailsViewModel.MessageAction action, bool autoRetrieveSentItems)
        {
            string draftCachePath;
            string tempAttachPath;
            PrepareTempFolders(autoRetrieveSentItems, mailItem, out draftCachePath, out tempAttachPath);

            var parentHashes = GetParentAttachmentHashes(mailItem, action);
            var attachmentHashing = new AttachmentHashing();

            using (var cc = new CComContainer())
            {
                // An empty attachments collection yields nothing and takes no attachments into the
                // container.
                if (mailItem.Attachments.Count > 0)
                    foreach (Attachment mailAttachment in
                        cc.AddRange<Attachment>(cc.Add(mailItem.Attachments))
                                   .Where(a => a.Type != OlAttachmentType.olOLE)
                                   .Where(a => action != NewMessageDetailsViewModel.MessageAction.Forward || !parentHashes.Contains(attachmentHashing.GetAttachmentHash(a))))
                    {
                        var tempPath = FileUtils.GetTempAttachmentPath(tempAttachPath, mailAttachment.FileName);
                        mailAttachment.SaveAsFile(tempPath);
                        yield return new MailAttachment { FullPath = tempPath, AttachmentStatus = default(AttachmentStatusEnum) };
                    }
            }
        }

        /// <summary>
        /// Returns the parent item's attachment hashes for a forward whose parent can be found, and
        /// an empty set in every other case.
        /// </summary>
        private static ISet<string> GetParentAttachmentHashes(_MailItem item,
            NewMessageDetailsViewModel.MessageAction action)
        {
            var attachmentHashing = new AttachmentHashing();
            ISet<string> parentHashes = null;
            using (var cc = new CComContainer())
            {

                _MailItem parentItem = null;
                // The assignment inside the condition stores the parent and registers it with the
                // container in one step; a null parent selects the empty set.
                if (action == NewMessageDetailsViewModel.MessageAction.Forward &&
                    cc.Add(parentItem = item.FindParent()) != null)
                {
                    parentHashes = attachmentHashing.GetAttachmentHashes(parentItem);
                }
                else
                {
                    parentHashes = new HashSet<string>();
                }

                logger.Info(parentHashes.Count.ToString() + " parent SecMsgAttachment hashes.");
            }
            return parentHashes;
        }

        /// <summary>
        /// Selects the included local attachments that are not linked; an empty attachment list
        /// returns an empty array instead of the lazy filter.
        /// </summary>
        static IEnumerable<MailAttachment> PrepareLocalAttachments(SecureMessageViewModel message)
        {
            if (message.Attachments.Count > 0)
            {
                return message.Attachments.Where(a => !a.IsLinked && a.IsIncluded);
            }

            return new MailAttachment[] { };
        }

        /// <summary>
        /// With auto-retrieve on, both paths are keyed by the item's sent-item id, so the same item
        /// maps to the same folders. Otherwise a new guid in 'N' form (32 hex digits, no hyphens)
        /// names a fresh attachment folder and there is no draft cache path. Missing folders are
        /// created in either case.
        /// </summary>
        private static void PrepareTempFolders(bool isAutoRetrieveSentItem, _MailItem mailItem, out string draftCachePath, out string tempAttachPath)
        {
            draftCachePath = null;

            if (isAutoRetrieveSentItem)
            {
                logger.Info("DoItemSend :: AutoRetrieveSentItem is on.");

                var sentItemID = SentItemsCache.GetOrSetSentItemID(mailItem);
                draftCachePath = Path.Combine(CConfig.draftsCacheFolder, sentItemID);
                tempAttachPath = Path.Combine(CConfig.attachmentsFolder, sentItemID);
            }
            else
            {
                tempAttachPath = Path.Combine(CConfig.attachmentsFolder, Guid.NewGuid().ToString("N"));
                if (!Directory.Exists(tempAttachPath))
                {
                    Directory.CreateDirectory(tempAttachPath);
                }
                logger.Info("DoItemSend :: AutoRetrieveSentItem is off. We won't create a sentItemId and use it in the temporary file path for the SecMsgAttachment.");
            }

            if (!Directory.Exists(tempAttachPath))
            {
                Directory.CreateDirectory(tempAttachPath);
            }

            if (!String.IsNullOrEmpty(draftCachePath) && !Directory.Exists(draftCachePath))
            {
                Directory.CreateDirectory(draftCachePath);
            }
        }

        /// <summary>
        /// Returns the pre-created message for this compose, sharing one request through
        /// NewMessageDetails.PreCreateTask. A stored task that is still running, or that finished
        /// with a guid recorded, is awaited again; with no task but a known guid, a response is
        /// built from that guid without any request. Otherwise a new POST is started and stored
        /// with its token source. The awaited response's guid is written back, so a null response
        /// resets MessageGuid to empty.
        /// </summary>
        static async Task<PreCreateMessageResponse> PreCreate(SecureMessagingClient client, SecureMessageViewModel message, CancellationToken token)
        {
            var newMessageDetails = message.NewMessageDetails;

            var tokenSource = new CancellationTokenSource();
            char[] fyeoPasswordChars = null;

#pragma warning disable CS0612 // Type or member is obsolete
            // The unique password takes precedence; otherwise a stored unlock password is
            // decrypted, so either FYEO source reaches the pre-create request.
            if (!string.IsNullOrEmpty(message.Options.FYEOUniquePassword))
#pragma warning restore CS0612 // Type or member is obsolete
            {
#pragma warning disable CS0612 // Type or member is obsolete
                fyeoPasswordChars = message.Options.FYEOUniquePassword.ToCharArray();
#pragma warning restore CS0612 // Type or member is obsolete
            }
            else if (!string.IsNullOrEmpty(message.Options.FyeoUnlockPassword))
            {
                fyeoPasswordChars = CCryptoEngine.Decrypt(message.Options.FyeoUnlockPassword).ToCharArray();
            }


            var preMessageTask = newMessageDetails.PreCreateTask;
            // A pre-create that ended without a message is not reused: the message is created again.
            if (preMessageTask == null || (preMessageTask.IsCompleted && newMessageDetails.MessageGuid == default(Guid)))
            {
                if (newMessageDetails.MessageGuid != default(Guid))
                {
                    return new PreCreateMessageResponse
                    {
                        MessageGuid = newMessageDetails.MessageGuid
                    };
                }

                // The request runs on its own token source, not on the send token, so cancelling
                // the progress dialog does not cancel a stored pre-create that a later send may
                // reuse. ParentGuid is sent only when the parent guid is non-empty.
                preMessageTask = client.ExecuteTaskAsync(new PreCreateMessage
                {
                    ActionCode = newMessageDetails.Action.ToString(),
                    ParentGuid = newMessageDetails.ParentMessageGuid != Guid.Empty ? newMessageDetails.ParentMessageGuid : (Guid?)null,
                    Password = fyeoPasswordChars != null ? new string(fyeoPasswordChars) : null
                }, Method.POST, tokenSource.Token)
                .ContinueWith(t => t.Result.Response);

                newMessageDetails.PreCreateCancellationTokenSource = tokenSource;
                newMessageDetails.PreCreateTask = preMessageTask;
            }

            var response = await preMessageTask;

            newMessageDetails.MessageGuid = response?.MessageGuid ?? default(Guid);

            logger.Info(
              $"SecureMessageSendUsingRest :: PreCreate :: MessageGuid: '{newMessageDetails.MessageGuid}'");

            return response;
        }

        /// <summary>
        /// Writes a UTF-8 text file into the folder, overwriting any file of that name. The first
        /// line is a resource text chosen by attachment type (documents for approval, folders, or
        /// the generic text), and the second is the manifest. Returns the file's full path.
        /// </summary>
        public static string CreateAttachmentPlaceholder(string sAttachmentsManifest, string sFolderName, string sFileName, AttachmentTypeEnum attachmentType = default(AttachmentTypeEnum))
        {
            CfsHelper.CreateFolder(sFolderName, false);
            string sNewAttachment = Path.Combine(sFolderName, sFileName);
            string attType = "";
            switch (attachmentType)
            {
                case AttachmentTypeEnum.ESignatures:
                    attType = SecMsgResources.Instance.GetString(SecMsgAddinResourceKey.Sending.PlaceholderTextDocsForApproval);
                    break;
                case AttachmentTypeEnum.Folders:
                    attType = SecMsgResources.Instance.GetString(SecMsgAddinResourceKey.Sending.PlaceholderTextFolders);
                    break;
                default:
                    attType = SecMsgResources.Instance.GetString(SecMsgAddinResourceKey.Sending.PlaceholderText);
                    break;
            }
            var comment = attType;

            using (var writer = new StreamWriter(sNewAttachment, false, Encoding.UTF8))
            {
                writer.WriteLine(comment);
                // Write the Manifest
                writer.WriteLine(sAttachmentsManifest);
                writer.Flush();
            }
            return sNewAttachment;
        }

        /// <summary>
        /// Creates one placeholder text file per non-empty name and attaches it by value at
        /// position 1. Example: a folder named 'Docs' becomes 'Docs.zip.txt', and with fileFreeze
        /// 'Plan.docx' becomes 'Plan.pdf.txt'. These .txt names are what RemoveOutlookPlaceholders
        /// strips back to match linked items.
        /// </summary>
        public static void AddPlaceholderAttachments(bool fileFreeze, List<KeyValuePair<AttachmentTypeEnum, string>> oTxtFilenamesToBeAdded, string sTempFolder,
                                                     Attachments olAttachmentsList)
        {
            List<string> oAttachList = new List<string>();
            foreach (KeyValuePair<AttachmentTypeEnum, string> item in oTxtFilenamesToBeAdded)
            {
                if (!String.IsNullOrEmpty(item.Value))
                {
                    string fn = item.Value;
                    if (item.Key == AttachmentTypeEnum.Folders)
                    {
                        fn += ".zip";
                    }

                    // Only .docx and .doc endings are replaced; the .docx test runs first, and
                    // since 'a.docx' then ends in .pdf, the .doc test leaves it alone.
                    if (fileFreeze)
                    {
                        if (fn.EndsWith(".docx")) fn = fn.Remove(fn.Length - 5) + ".pdf";
                        if (fn.EndsWith(".doc")) fn = fn.Remove(fn.Length - 4) + ".pdf";

                    }

                    var sAttachList = CreateAttachmentPlaceholder(String.Empty, sTempFolder, fn + ".txt", item.Key);
                    oAttachList.Add(sAttachList);
                    try
                    {
                        // An attach failure is logged and the loop moves on to the next name,
                        // leaving the file in the temp folder.
                        olAttachmentsList.Add(sAttachList, OlAttachmentType.olByValue, 1, String.Empty);
                    }
                    catch (Exception ex1)
                    {
                        logger.Info(ex1, "DoItemSend", "Attach placeholders failed. Retrying.");
                    }
                }
            }
        }

        /// <summary>
        /// Worker-task body started by Send. It waits for the message to be ready, runs
        /// SendMessage, then rewrites the Outlook item through the add-in runner as the
        /// notification or as the sent-folder copy. Each outcome is written to the
        /// ProgressViewModel flags, and the outer finally closes the form, which releases Send from
        /// ShowDialog. Cancellation ends quietly; other exceptions go to the shared
        /// SendingErrorHandler and leave the item open.
        /// </summary>
        private static async Task SendFromProgressPage(SecureMessageViewModel message, _MailItem mailItem, _MailItem copyOfMailItem, PageDialog progressForm,
                                                       ProgressPage progressPage, ProgressViewModel progressVm, CloseCommand closeCmd, CancellationToken token)
        {
            try
            {
                try
                {
                    if (message.ReadyToSend)
                    {
                        logger.Info("Message is ready to send.");
                    }
                    else
                    {
                        logger.Info("Message is not ready to send. Waiting.");
                    }

                    // Polls every 100 ms until the message is ready; the token makes both the
                    // check and the delay throw once the dialog is closed.
                    while (!message.ReadyToSend)
                    {
                        token.ThrowIfCancellationRequested();
                        await Task.Delay(TimeSpan.FromMilliseconds(100), token);
                    }
                    logger.Info("Message is now ready to send.");

                    // The copied item is sent; the original is used below for removing attachments
                    // and in error reports.
                    var wrapper = await SendMessage(message, copyOfMailItem, progressForm, progressPage, token);

                    if (wrapper.Cancel)
                    {
                        logger.Info("SendMessage resulted in cancel.");

                        progressVm.Cancel = true;
                        // the delete/close mail behaviour may be changed depending on options of ui so give it the option to close too.
                        // e.g disable-sendsecure or some combination thereof
                        progressVm.ShouldCloseMailItem = wrapper.CloseMailNow;
                        return;
                    }

                    logger.Info("Sent secure message. Now onto the notification.");

                    // Taken from SendMessage's result, so it is true when the server sent the
                    // notification itself.
                    progressVm.ShouldDeleteMailItem = wrapper.DeleteMessage;

                    // The runner's work sets this event in its finally block, so the worker gets
                    // past the wait even when that work throws.
                    var evt = new System.Threading.ManualResetEventSlim();
                    await AddinModule.CurrentInstance.Runner.Run(() =>
                    {
                        using (var container = new CComContainer())
                        {
                            _MailItem previewMailItem = message.GetMailItem(container);
                            try
                            {
                                var ab = message.PenInfo.Binding ?? message.Binding;

                                // True when the server sent the notification itself, which is when
                                // MustSendNotification was cleared.
                                var createMessageInSentFolder = !wrapper.MustSendNotification;
                                // Auto-retrieve needs the setting on and the Outlook store of the
                                // portal user's account allowed; FYEO messages turn it off just
                                // below.
                                var autoretrieveSent = ab?.ServiceSettings?.AutoRetrieveSentItems?.Enabled == true &&
                                                       MessageRules.IsOlStoreAllowed(ab,
                                                                                     COlState.GetOlAccountFromEmailAddress(
                                                                                         ab.PortalUser));
                                if (message.Options.IsFYEO && autoretrieveSent)
                                {
                                    logger.Info("AutoRetrieveSentItem is on but message is FYEO. Not auto-retrieving this message.");
                                    autoretrieveSent = false;
                                }
                                logger.Info($"MustSendNotification: {wrapper.MustSendNotification}; createMessageInSentFolder: {createMessageInSentFolder}.");

                                // Entered when the client must send the notification and the
                                // response has a body, or when the server already sent it. When
                                // the client is responsible and both bodies are null, control
                                // falls through to the close-only path below.
                                if ((wrapper.MustSendNotification && (wrapper.SendResponse.NotificationBodyHtml != null || wrapper.SendResponse.NotificationBodyText != null)) | createMessageInSentFolder)
                                {
                                    logger.Info("Response contains body or createMessageInSentFolder is true.");

                                    logger.Info("Removing all attachments before sending.");
                                    // All attachments are removed from the original item before
                                    // the notification or copy is built.
                                    COlUtils.RemoveAllAttachments(mailItem);
                                    DisableReadReceipt(previewMailItem);

                                    // Body and headers are filled in only when the server did not
                                    // send the notification; a failure marks the send cancelled,
                                    // but the branch continues.
                                    if (!wrapper.SendResponse.NotificationSent)
                                    {
                                        if (!PrepareNotification(previewMailItem, message, wrapper.SendResponse))
                                        {
                                            progressVm.Cancel = true;
                                            logger.Error("Can't prepare notification. Not sending.");
                                        }
                                    }

                                    // Placeholders are added unless the setting is explicitly
                                    // false; a missing setting or a null Enabled counts as on.
                                    if ((ab?.ServiceSettings?.EnableAttachmentPlaceholders?.Enabled == false) == false)
                                    {
                                        using (var placeholderContainer = new CComContainer())
                                        {
                                            var tempFolder = CfsHelper.CreateTempFolder();

                                            // AttachmentPlaceholder
                                            var attachments = placeholderContainer.Add(previewMailItem.Attachments);

                                            // Placeholders are skipped only when the portal-link
                                            // setting is exactly true; null counts as not linked.
                                            if ((ab?.ServiceSettings?.IsLinkedToBellalioPortPortal == true) == false)
                                                AddPlaceholderAttachments(false, wrapper.AllAttachmentFileNames, tempFolder, attachments);
                                            else
                                                logger.Trace("Portal is linked to a ZixPort portal, skipping attachment placeholders.");

                                            // Set ReplyTo
                                            string dne = ab?.ServiceSettings?.DoNotReplyEmail;
                                            // Points replies at the service's do-not-reply
                                            // address, which is null when the setting is missing.
                                            PrepareReplyTo(previewMailItem, dne);

                                            // Records the resulting Outlook body format on the
                                            // message details for the stored copy.
                                            message.Details.BodyFormat =
                                                previewMailItem.BodyFormat == OlBodyFormat.olFormatPlain
                                                    ? MessageBodyFormatEnum.Text
                                                    : MessageBodyFormatEnum.Html;
                                        }
                                    }
                                    else
                                    {
                                        logger.Trace("EnableAttachmentPlacholders is false so not adding placeholders.");
                                    }

                                    // Saves a draft snapshot under a key built from the message
                                    // and account ids, writes that key onto the preview item,
                                    // caches the item as a sent item and registers its folder with
                                    // the sent-items events.
                                    if (createMessageInSentFolder || autoretrieveSent)
                                    {
                                        message.Details.Body = message.NewMessageDetails.Body;
                                        DraftKey.RemoveDraft(message, false);

                                        var info = new SecureMessageDraftInfo(message.NewMessageDetails.ParentMessageGuid);
                                        info.Extract(message);

                                        var key = new DraftKey(message.MessageGuid, message.PenInfo.PenGuid, message.PenInfo.AccountEmailAddress);
                                        progressVm.Session.Store(key, info);

                                        key.ToMailItem(previewMailItem, true, true);

                                        // save SecMsg.Message state and props on into sentitems
                                        string savedKey = SentItemsCache.SaveMessage(previewMailItem, message, "autosaveSentItem");
                                        AddinModule.CurrentInstance.sentItemsEvents.RegisterSentItemFolder(previewMailItem);

                                        if (createMessageInSentFolder)
                                        {
                                            var helper = new EmailAddressConcealer(_notificationMessageUtils);
                                            // The continuation is not awaited; a successful
                                            // non-null result is aliased to the saved cache key,
                                            // and a fault is only logged.
                                            helper.SendItem(previewMailItem, message, wrapper.SendResponse)
                                                  .ContinueWith(t =>
                                                  {
                                                      // A faulted task is logged; its Result would rethrow.
                                                      if (t.IsFaulted)
                                                      {
                                                          logger.Error(t.Exception);
                                                      }
                                                      // add alias to sentitems cache so that we can delete it later and 
                                                      // so the ui properly shows the email in its complete state.
                                                      else if (t.Result != null && savedKey != null)
                                                      {
                                                          SentItemsCache.AddAlias(t.Result, savedKey);
                                                      }
                                                  });
                                            logger.Info("Message sent from server: cancelling send, closing inspector.");
                                            // Cancel, close and delete are set together, matching
                                            // the log text: the Outlook send is cancelled and the
                                            // inspector closed.
                                            wrapper.Cancel = true;
                                            wrapper.CloseMailNow = true;
                                            wrapper.DeleteMessage = true;
                                        }
                                    }
                                    else
                                    {
                                        logger.Trace("Not an auto-retrieve sent item.");
                                    }

                                    // Every path through this branch removes the draft and hands
                                    // the wrapper's cancel and close flags to the view model
                                    // before returning.
                                    DraftKey.RemoveDraft(message, false);
                                    progressVm.Cancel = wrapper.Cancel;
                                    progressVm.ShouldCloseMailItem = wrapper.CloseMailNow;
                                    return;
                                }

                                if (wrapper.MustSendNotification)
                                {
                                    logger.Info("Attempted to send directly but server returned null notification bodies indicating that it sent the notification itself.");
                                }
                                else if (wrapper.SendResponse.NotificationSent)
                                {
                                    logger.Info("Server sent notification.");

                                    DraftKey.RemoveDraft(message, false);

                                    progressVm.Cancel = true;
                                    progressVm.ShouldCloseMailItem = true;
                                    return;
                                }

                                // Reached when the client was to send the notification but both
                                // bodies were null: the item is closed and the send is not counted
                                // as cancelled.
                                progressVm.ShouldCloseMailItem = true;
                                progressVm.Cancel = false;
                            }
                            finally
                            {
                                evt.Set();
                            }
                        }
                    });
                    // Waits for the event that the runner's work sets in its finally block, then
                    // logs the send.
                    await evt.WaitHandle.AsTask();
                    logger.Info($"Sent message {message.Subject} [{message.NewMessageDetails.MessageGuid}]");

                    // remove from drafts cache
                    await AddinModule.CurrentInstance.Runner.Run(() =>
                    {
                        using (var container = new CComContainer())
                        {
                            // The id read from the message's mail item is used to drop its drafts
                            // cache entry.
                            var sentItemId = message.GetMailItem(container).GetTorveliaItemId();
                            AddinModule.CurrentInstance.DraftCache.Remove(sentItemId);
                        }
                    });
                }
                catch (OperationCanceledException)
                {
                    // A cancelled dialog needs no error report; the outer finally still closes the
                    // form.
                    return;
                }
                catch (Exception ex)
                {
                    var innerEx = ex.GetInnerExceptions().ToList();
                    logger.Info(ex, "DoItemSend", "Stopping send due to exception.");

                    // From here on the item is kept open, whatever the error.
                    progressVm.ShouldCloseMailItem = false;

                    // A service error in the chain wins over a timeout; with neither, the handler
                    // receives code 0 and the original exception.
                    var sx = innerEx.TakeFirst<SecureMessagingServicesException>();

                    var x = innerEx.TakeFirst<TimeoutException>();

                    if (sx != null)
                    {
                        // A non-numeric error code is handled as code 0, like other unknown errors.
                        int sxErrorCode;
                        int.TryParse(sx.Response.ErrorCode, out sxErrorCode);
                        errorHandler.HandleError(sxErrorCode,
                          new SendingErrorHandler.ErrorData
                          {
                              dialog = progressForm,
                              CurrentItem = mailItem,
                              E2MItem = null,
                              Message = message,
                              Error = sx
                          });
                        progressVm.Cancel = true;
                        progressVm.ShouldCloseMailItem = false;
                        return;
                    }

                    if (x != null)
                    {
                        errorHandler.HandleError(ToolbarErrorCodes.TimedOut,
                        new SendingErrorHandler.ErrorData
                        {
                            dialog = progressForm,
                            CurrentItem = mailItem,
                            E2MItem = null,
                            Message = message,
                            Error = ex
                        });
                    }
                    else errorHandler.HandleError(
                       0,
                       new SendingErrorHandler.ErrorData
                       {
                           dialog = progressForm,
                           CurrentItem = mailItem,
                           E2MItem = null,
                           Message = message,
                           Error = ex
                       });

                    progressVm.Cancel = true;
                    progressVm.ShouldCloseMailItem = false;
                }
            }
            finally
            {
                // remove the form, timing is sensitive, so do this in the UI thread
                progressForm.Dispatcher.Invoke(() =>
                {
                    // Executing the shared close command closes the dialog whatever the outcome,
                    // which is what lets Send return from ShowDialog.
                    closeCmd.Execute(null);
                });
            }
        }
    }
}
