/*
 * Turns failures from loading a secure message into visible state on its SecureMessageViewModel:
 * the subject and error text, which buttons show, which modules are visible, or a dialog or
 * registration page pushed onto the message's content pane. HandleError is the entry point and
 * passes the numeric code and an ErrorData to the handlers collection. That collection's entries
 * are keyed by secure-messaging and toolbar error codes, while the delegate given to its
 * constructor picks a branch by exception type instead. Handlers that touch the Outlook item get
 * it through a CComContainer scoped to a using block, and pane or dialog work goes through
 * AddinModule.CurrentInstance.Runner. Shared helpers set module visibility and the common login
 * and portal error texts, and several of them write a performance log entry before returning.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Bindings;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using galvadex.Client.COMAddin.OL.Implementation.PelleMex;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using Microsoft.Office.Interop.Outlook;
using NLog;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Models;
using SecureMessaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using Exception = System.Exception;
using OlExchangeConnectionMode = Microsoft.Office.Interop.Outlook.OlExchangeConnectionMode;
using MessageSummary = SecureMessaging.Messaging.API.ServiceModel.Entities.MessageSummary;
using MessageStatusEnum = SecureMessaging.Messaging.API.ServiceModel.Enumerations.MessageStatusEnum;
using DirectoryClient = SecMsg.ClientLib.DirectoryClient;
using PerformanceLogging = SecMsg.ClientLib.Utilities.PerformanceLogging;
using IAccountBinding = SecMsg.ClientLib.Utilities.IAccountBinding;

namespace galvadex.Client.COMAddin.OL.Panes
{
    internal class WpfPelleMexControlErrorHandler
    {
        /// <summary>
        /// Bundle handed to every handler: the view model to update, the exception being handled
        /// and the activation in use. Handlers that read Activation test it for null first.
        /// </summary>
        public class ErrorData
        {
            public SecureMessageViewModel Message;
            /// <summary>
            /// Handlers read this as specific types (SecureMessagingServicesException,
            /// MessageRetrieverException, BindingException). A direct cast, as in the recall
            /// handler, throws if the type differs; an 'as' cast yields null instead.
            /// </summary>
            public Exception Error;
            /// <summary>
            /// Only its pen is read in this class; when a pen is present, the connection error text
            /// names it.
            /// </summary>
            public CActivation Activation;
        }

        /// <summary>
        /// Code-to-handler table. The lambda passed to the constructor never looks at a code. It
        /// classifies by exception type: a timeout only gets a log line, a portal suspension gets
        /// the same handling as the PORTAL_SUSPENDED code, a SecureMessagingClientException gets
        /// the connection-check message, and anything else gets the general error text with its
        /// stack trace logged.
        /// </summary>
        private ErrorHandlerCollection<int, ErrorData> handlers = new ErrorHandlerCollection<int, ErrorData>(e =>
        {
            // A timeout changes nothing on the message; only the log records it, so the pane keeps
            // whatever state it had.
            if (e.Error is TimeoutException timeoutException)
            {
                logger.Error(e.Error, "Timed out...");
            }
            else if (e.Error is PortalSuspendedException)
            {
                HandlePortalSuspension(e);
            }
            else if (e.Error is SecureMessagingClientException)
            {
                // A connection failure reuses the connection-check title as the message subject.
                e.Message.Subject = SecMsgResources.Instance
                    .GetString(SecMsgResourceKey.InternetConnectionCheck.title);

                string message = null;

                // The body depends on whether an activation with a pen is known. With one, the
                // '{penName}' placeholder in the template is replaced, so a pen named Sales gives
                // text naming Sales; with none, the discovery variant is used.
                if (e.Activation?.pen != null)
                {
                    message = SecMsgResources.Instance["*" + SecMsgResourceKey.InternetConnectionCheck.message];
                    message = message.Replace("{penName}", e.Activation.pen.penName);
                }
                else
                {
                    message = SecMsgResources.Instance["*" + SecMsgResourceKey.InternetConnectionCheck.discovery];
                }

                e.Message.ErrorMessage = message;
                // As in the other text handlers, SetError is called only after Subject and
                // ErrorMessage hold their new values.
                e.Message.SetError();
                logger.Error(e.Error, $"Connection error.");
            }
            else
            {
                // Fallback for exception types not matched above: the general error title and
                // body, with the stack trace appended to the log entry.
                e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.GeneralErrorTitle];
                e.Message.ErrorMessage = SecMsgResources.Instance["*" + SecMsgAddinResourceKey.PelleMex.Errors.GeneralErrorBody];
                e.Message.SetError();
                logger.Error(e.Error, $"Unexpected error. Displaying 'General Error' in pellemex. Stack trace: {e.Error.StackTrace}.");
            }
        })
        {
            // Same method as the PortalSuspendedException branch, so a suspension reported by code
            // and one reported by exception type lead to the same dialog and the same binding
            // block.
            [(int)SecureMessagingErrorCodes.PORTAL_SUSPENDED] = HandlePortalSuspension,

            [(int)SecureMessagingErrorCodes.RetrievalManualDownloadNeeded] = e =>
            {
                // The mail item comes from a container scoped to this using block and is used only
                // inside it.
                using (var container = new CComContainer())
                {
                    MailItem mailItem = (MailItem)e.Message
                        .GetMailItem(container);

                    // With shared sent-items read rights disabled, the unable-to-retrieve error is
                    // shown with the sender's SMTP address formatted into its body. Otherwise the
                    // load is retried through the refresh command, which must be a
                    // RefreshPelleMexCommand or the cast throws.
                    if (e.Message.DisableSharedSentItemsReadRights)
                    {
                        string foreignInboxOwnerEmail = COlUtils.GetSenderSMTPEmailAddress(mailItem);
                        e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.UnableToRetrieveTitle];
                        e.Message.ErrorMessage = string.Format(
                            SecMsgResources.Instance["*" + SecMsgAddinResourceKey.PelleMex.Errors.UnableToRetrieveBody],
                            foreignInboxOwnerEmail);
                        e.Message.SetError();
                    }
                    else
                    {
                        ((RefreshPelleMexCommand)e.Message.RefreshCommand).RetryLoad(e.Message);
                    }
                }
            },

            [(int)ToolbarErrorCodes.AlreadySent] = async e =>
            {
                // The pane lookup runs through the add-in Runner and is awaited, so panel is
                // assigned before the null test below.
                IContentViewPage panel = null;

                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    panel = AddinModule.FindContentPane(e.Message);
                });

                // It is possible that the mail is not front-most so we can't find it. In that case don't show the message.
                if (panel != null)
                {
                    // State and code are recorded before the dialog is awaited, so both are
                    // already in place while it is open.
                    e.Message.State = PelleMexState.ErrorHidden;
                    e.Message.ErrorCode = ToolbarErrorCodes.AlreadySent;

                    // The dialog offers one button, labelled Send, which sends the outbox item
                    // again; the secondary and tertiary buttons are collapsed and the message's
                    // Token is passed to ShowDialog.
                    await panel.ShowDialog((vm, closeAction) =>
                    {
                        vm.Title = SecMsgResources.Instance[SecMsgAddinResourceKey.Composing.AlreadySent.Title];
                        vm.Message = SecMsgResources.Instance["*" + SecMsgAddinResourceKey.Composing.AlreadySent.Body];
                        vm.AcceptVisibility = Visibility.Visible;
                        vm.AcceptCaption = SecMsgResources.Instance[SecMsgResourceKey.View.SEND];
                        vm.AcceptCommand = new SimpleCommand(() =>
                        {
                            ContinueSendingOutboxEmail(e.Message);
                        });
                        vm.SecondaryVisibility = Visibility.Collapsed;
                        vm.TertiaryVisibility = Visibility.Collapsed;
                    }, e.Message.Token);
                }
            },

            [33] = e =>
            {
                // 'unknown' marks a failed sender lookup. Any exception while opening the mail
                // item or reading its address is swallowed, key stays 'unknown' and the
                // notify-sender button is hidden, but the button text and body are still formatted
                // with that value.
                var key = "unknown";

                try
                {
                    using (var container = new CComContainer())
                    {
                        MailItem mailItem = (MailItem)e.Message
                            .GetMailItem(container);

                        key = COlUtils.GetSenderSMTPEmailAddress(mailItem);
                    }
                }
                catch (Exception)
                {
                }

                e.Message.ShowNotifySenderButton = key != "unknown";
                e.Message.NotifySenderButtonText = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.NotifySenderButton], key);
                e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.Err33NotificationReplyTitle];
                e.Message.ErrorMessage = string.Format(SecMsgResources.Instance["*" + SecMsgAddinResourceKey.PelleMex.Errors.Err33NotificationReplyBody], key);
                e.Message.SetError();
            },

            [(int)SecureMessagingErrorCodes.MessageHasBeenRecalled] = e =>
            {
                // Requires Error to be a SecureMessagingServicesException, or the direct cast
                // throws. The server's response message is the recall reason: a non-null reason is
                // formatted into the recalled template, and a null one selects the no-reason
                // template.
                var ex = (SecureMessagingServicesException)e.Error;
                e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.TrkSummTooltipRecalled];
                e.Message.RecallReason = ex.Response.Message;
                if (ex.Response.Message != null)
                {
                    e.Message.ErrorMessage =
                        string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.Template.MsgRecalled],
                            ex.Response.Message);
                }
                else
                {
                    e.Message.ErrorMessage = SecMsgResources.Instance[SecMsgAddinResourceKey.Template.MsgRecalledNoReason];
                }

                // With an activation present, the retrieval status is set to the hidden value, the
                // message is flagged as recalled and RecalledMessageHandler replaces the Outlook
                // item's body. Without one, only the texts above change before SetError.
                if ((e.Activation != null) && (e.Activation != null))
                {
                    e.Message.RetrievalStatus = Ee2mRetrievalStatus.rsHidden.ToString();
                    e.Message.IsRecalled = true;

                    using (var container = new CComContainer())
                    {
                        RecalledMessageHandler.ReplaceBody(e.Message
                            .GetMailItem(container), e.Message);
                    }
                }

                e.Message.SetError();
            },

            [(int)SecureMessagingErrorCodes.MessageRecipientAliasCannotBeFound] = e =>
            {
                // The alias error names the real intended recipient, whose SMTP address is read
                // from the Outlook item.
                using (var container = new CComContainer())
                {
                    MailItem mailItem = (MailItem)e.Message
                        .GetMailItem(container);


                    // Find the intended recipient
                    string recipientEmailAddress = COlUtils.GetRealRecipientSMTPEmailAddress(mailItem);

                    e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.HeaderTitleAlias];
                    e.Message.ErrorMessage = string.Format(
                        SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.HeaderMsgAlias], recipientEmailAddress);
                    e.Message.SetError();
                }
            },

            [(int)SecureMessagingErrorCodes.NO_INFORMATION_TRACKING] = e =>
            {
                e.Message.OverviewState = SecureMessageModuleState.Shown;
                // The FYEO status flips on its current value: Disabled becomes
                // FyeoMessageConfident, and any other value, FyeoMessageConfident included,
                // becomes FyeoMessageConfidential. The handlers for 38 and PW_CHECK_FAIL use the
                // same rule.
                e.Message.Options.FYEOStatus = e.Message.Options.FYEOStatus == FyeoStatus.Disabled
                    ? FyeoStatus.FyeoMessageConfident
                    : FyeoStatus.FyeoMessageConfidential;
                e.Message.Options.IsConfidential = true;
                // Header, overview and secure policies are shown; files, e-signatures, tracking
                // and folders are hidden. Both expanders are then collapsed.
                SetStates(e.Message, true, true, true, false, false, false, false);
                e.Message.IsESOExpanded = false;
                e.Message.IsDetailsExpanded = false;

                using (var container = new CComContainer())
                {
                    // MessageHiding decides on hiding using this handler's own code. The Outlook
                    // item is saved only when storing in Outlook is allowed for this message.
                    var mailItem = e.Message.GetMailItem(container);
                    //hide the message for fye(o,d)m if the password is needed to proceed
                    MessageHiding.HideMessageIfFyeoPasswordNeeded(mailItem, e.Message,
                        (int)SecureMessagingErrorCodes.NO_INFORMATION_TRACKING);

                    if (e.Message.IsStoreInOlAllowed)
                    {
                        mailItem.Save();
                    }
                }
            },

            [38] = e =>
            {
                // Null when Error is not a SecureMessagingServicesException or its Data is not a
                // GetMessageResponse. In that case the options and tracking block below is skipped
                // and only the general state changes apply.
                var response = (e.Error as SecureMessagingServicesException)?.Data as GetMessageResponse;

                e.Message.OverviewState = SecureMessageModuleState.Shown;
                // Turned off before anything else, so the mailItem.Save check further down saves
                // only if a call in between turns it back on.
                e.Message.IsStoreInOlAllowed = false;
                e.Message.Options.FYEOStatus = e.Message.Options.FYEOStatus == FyeoStatus.Disabled
                    ? FyeoStatus.FyeoMessageConfident
                    : FyeoStatus.FyeoMessageConfidential;

                if (response != null)
                {
                    MessageSummary summary = response;

                    // An FYEOType starting with 'Unique' marks the message FYEO. Any other value,
                    // a null FYEOType or null options mark it confidential instead, because the
                    // null-conditional chain then compares null to true.
                    if (summary.MessageOptions?.FYEOType?.StartsWith("Unique") == true)
                    {
                        e.Message.Options.IsFYEO = true;
                    }
                    else
                    {
                        e.Message.Options.IsConfidential = true;
                    }

                    if (summary.MessageOptions != null)
                    {
                        MessageStatusEnum status;
                        EnumConverter.EnumTryParse<MessageStatusEnum>(summary.Status, out status);

                        // Forward, reply and tracking permissions, the tracking status and the
                        // creation date are copied from the server summary onto the view model.
                        e.Message.Options.AllowForward = summary.MessageOptions.AllowForward;
                        e.Message.Options.AllowReply = summary.MessageOptions.AllowReply;
                        e.Message.Options.ShareTracking = summary.MessageOptions.ShareTracking;
                        e.Message.Options.AllowTracking = summary.MessageOptions.AllowTracking;
                        e.Message.TrackingInfo.StatusEnum = status;
                        e.Message.TrackingInfo.DateCreated = summary.Date;

                        using (var container = new CComContainer())
                        {
                            MailItem mailItem = (MailItem)e.Message
                                .GetMailItem(container);

                            if (mailItem != null)
                            {
                                // Only when an E2M item exists for the mail item is the account
                                // binding resolved from the pen GUID stored on it. The tracking
                                // method and header title are then set from the product type.
                                // Guid.Parse throws if penGuid is not a valid GUID.
                                CE2mItem e2mItem = COlState.GetE2MItem(mailItem, false);

                                if (e2mItem != null)
                                {
                                    SecureAccountBinding.FromMailItem(mailItem, Guid.Parse(e2mItem.e2K.penGuid), true);
                                    ProductTypeUtils.SetMessageTrackingInfoMethodAndHeaderTitleBasedOnMessageProductType(e.Message);
                                }
                            }
                        }

                        // MessageId is set whenever options were present, even if the mail item or
                        // E2M item was missing.
                        e.Message.TrackingInfo.MessageId = summary.Guid.ToString();
                    }
                }

                // A second container is used for hiding and saving. This step runs whether or not
                // a server response was found.
                using (var container = new CComContainer())
                {
                    var mailItem = e.Message.GetMailItem(container);
                    // HideMessageIfFyeoPasswordNeeded receives 38, this handler's own code, just
                    // as the tracking handler passes its code.
                    MessageHiding.HideMessageIfFyeoPasswordNeeded(mailItem, e.Message, 38);

                    if (e.Message.IsStoreInOlAllowed)
                    {
                        mailItem.Save();
                    }
                }

                // Only the header and overview are shown. Details are expanded and the ESO section
                // is collapsed, the reverse of the PW_CHECK_FAIL handler.
                SetStates(e.Message, true, true, false, false, false, false, false);
                e.Message.IsESOExpanded = false;
                e.Message.IsDetailsExpanded = true;

                // Tracking is refreshed only when the pen info carries an activation GUID that
                // parses; a null or malformed value skips the update.
                var trackingRetriever = new MessageRetriever();

                if (e.Message?.PenInfo?.ActivationGuid != null && Guid.TryParse(e.Message.PenInfo.ActivationGuid, out _))
                {
                    trackingRetriever.UpdateTracking(e.Message, false);
                }
            },

            [(int)SecureMessagingErrorCodes.PW_CHECK_FAIL] = e =>
            {
                // On a failed password check, storing is disabled and FYEO is set, the overview
                // and policies are shown, and the ESO section is expanded with details collapsed,
                // unlike the other confidential handlers.
                e.Message.IsStoreInOlAllowed = false;
                e.Message.OverviewState = SecureMessageModuleState.Shown;

                e.Message.Options.FYEOStatus = (e.Message.Options.FYEOStatus == FyeoStatus.Disabled)
                        ? FyeoStatus.FyeoMessageConfident
                        : FyeoStatus.FyeoMessageConfidential;

                e.Message.Options.IsFYEO = true;

                SetStates(e.Message, true, true, true, false, false, false, false);

                e.Message.IsESOExpanded = true;
                e.Message.IsDetailsExpanded = false;
            },

            [(int)ToolbarErrorCodes.CannotRetrievePendingRegistration] = e =>
            {
                e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.RegistrationPendingTitle];
                e.Message.ErrorMessage =
                    SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.RegistrationPendingBody];
                e.Message.SetError();
            },

            [(int)ToolbarErrorCodes.CannotRetrieveBlockedActivation] = e =>
            {
                e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Blocked.Title];
                e.Message.ErrorMessage =
                    SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Blocked.Body];
                e.Message.SetError();
                // A blocked activation swaps the retry button for an unblock button.
                // BindingBlocked below sets the same texts and buttons.
                e.Message.ShowUnblockActivation = true;
                e.Message.ShowRetryButton = false;
            },

            [(int)ToolbarErrorCodes.CannotRetrievePreActivation] = e =>
            {
                e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.PreActivationTitle];
                e.Message.ErrorMessage =
                    SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.PreActivationBody];
                e.Message.SetError();
            },

            [(int)ToolbarErrorCodes.ServiceOutdated] = e =>
            {
                // Expects Error to be a MessageRetrieverException; the pen's home URL, or null
                // without pen info, is formatted into the body.
                var bindException = e.Error as MessageRetrieverException;
                e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.ServiceOutdatedTitle];
                e.Message.ErrorMessage = string.Format(
                    SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.ServiceOutdatedBody],
                    bindException.PenInfo?.homeUrl);
                e.Message.SetError();
            },

            [(int)ToolbarErrorCodes.BindingBlocked] = e =>
            {
                e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Blocked.Title];
                e.Message.ErrorMessage = SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Blocked.Body];
                e.Message.SetError();
                e.Message.ShowUnblockActivation = true;
                e.Message.ShowRetryButton = false;
            },

            [(int)ToolbarErrorCodes.BindingNotRegistered] = async e =>
            {
                // Register is awaited inside a try block, so a failure during registration is
                // logged here along with the original error and is not rethrown, unlike in
                // HandleError.
                try
                {
                    await Register(e);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "WpfPelleMexControlErrorHandler: Failed handling error code {0}.", (int)ToolbarErrorCodes.BindingNotRegistered);
                    logger.Error(e?.Error, "This was the exception the error handler was processing when it failed.");
                }
            },

            [811] = e =>
            {
                // This code and BindingUserCancelled log the same text and share
                // UserCancelledLogin.
                logger.Error(e.Error, $"BindingUserCancelled: User didn't complete login/activation/registration.");
                UserCancelledLogin(e);
            },

            [(int)ToolbarErrorCodes.BindingUserCancelled] = e =>
            {
                logger.Error(e.Error, $"BindingUserCancelled: User didn't complete login/activation/registration.");
                UserCancelledLogin(e);
            },

            [(int)ToolbarErrorCodes.BindingSessionExpired] = e =>
            {
                // Logged as an error, then shown as the portal settings error.
                logger.Error(e.Error, $"BindingSessionExpired: Old error shouldn't happen.");
                SomethingWentWrongWithPortal(e);
            },

            [(int)SecureMessagingErrorCodes.REST_ERROR] = e =>
            {
                // Classified by message text. Both 'registration' and 'expired' must appear,
                // case-insensitively because of ToLower, so 'Registration code Expired' takes the
                // resend path while 'Session expired' falls through to the portal error.
                var errMessage = e.Error.Message.ToLower();
                var bindingException = e.Error as BindingException;

                if( errMessage.Contains("registration") && errMessage.Contains("expired") )
                {
                    logger.Info($"Registration code timed out.");

                    // The message is hidden before the pane lookup. If no pane or binding is
                    // found, it stays hidden with nothing else shown.
                    e.Message.SetHidden();
                    MessageContentPaneForm contentPane = null;

                    using (var container = new CComContainer())
                    {
                        // The content pane is resolved from Outlook's active window, which is
                        // added to the container with a tag.
                        var emailWindow = container.Add(AddinModule.CurrentInstance.outlookApp.ActiveWindow(), "handlers");

                        contentPane = AddinModule.CurrentInstance.GetContentPane(emailWindow);
                    }

                    if (contentPane != null)
                    {
                        // A binding carried by a BindingException takes precedence over the
                        // message's own binding.
                        var binding = bindingException?.Binding ?? e.Message?.Binding;

                        if( binding == null )
                        {
                            return;
                        }

                        var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                        // Null when Error is not a BindingException; it is passed to
                        // ShowRegistrationResend unchanged.
                        var registration = bindingException?.RegistraionConfirmationKey;

                        SecureAccountRegistration
                            .ShowRegistrationResend( contentPane, session, registration );
                    }
                }
                else
                {
                    // Any other REST error is shown as a portal settings problem.
                    logger.Info($"Possible password change.");

                    SomethingWentWrongWithPortal(e);
                }
            },

            [(int)ToolbarErrorCodes.BindingDeleted] = e =>
            {
                e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.ActivationDeletedTitle];
                e.Message.ErrorMessage =
                    SecMsgResources.Instance["*" + SecMsgAddinResourceKey.PelleMex.Errors.ActivationDeletedBody];
                // A deleted activation sets NeverSend and hides retry alongside the
                // deleted-activation texts.
                e.Message.NeverSend = true;
                e.Message.ShowRetryButton = false;
                e.Message.SetError();
            },

            [(int)SecureMessagingErrorCodes.ERR_INVALID_GUID] = e =>
            {
                // The invalid-message body is formatted with the message's own GUID.
                e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.InvalidMessageTitle];
                e.Message.ErrorMessage =
                    string.Format(SecMsgResources.Instance.GetString($"*{SecMsgAddinResourceKey.PelleMex.Errors.InvalidMessageBody}"),
                    e.Message.MessageGuid);
                e.Message.SetError();
            }
        };

        /// <summary>
        /// NLog logger for this class. Being static, it is shared by the handler lambdas and the
        /// static helpers.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Handles a suspended portal in work passed to the Runner. If the message's content pane
        /// is found, the message is set to ErrorHidden with the PORTAL_SUSPENDED code and a dialog
        /// is shown. Then, whether or not a pane was found, the binding is blocked. The pen info's
        /// binding is preferred over the message's, and nothing is blocked if both are null.
        /// </summary>
        private static void HandlePortalSuspension(ErrorData e)
        {
            var perfLog = new PerformanceLogging();
            logger.Error(e.Error, "Portal is suspended/expired/cancelled. Showing error to user.");
            AddinModule.CurrentInstance.Runner.Run(() =>
            {
                var contentPane = AddinModule.FindContentPane(e.Message);

                if( contentPane != null )
                {
                    e.Message.State = PelleMexState.ErrorHidden;
                    e.Message.ErrorCode = (int)SecureMessagingErrorCodes.PORTAL_SUSPENDED;

                    // Accept, secondary and tertiary buttons are all collapsed, so the dialog
                    // shows only its title and message.
                    contentPane.ShowDialog(
                        (vm, closeAction) =>
                        {
                            vm.Title = SecMsgResources.Instance[SecMsgResourceKey.Login.SUSPENDED_MODE.TITLE];
                            vm.Message = SecMsgResources.Instance["*" + SecMsgResourceKey.Login.SUSPENDED_MODE.MESSAGE];
                            vm.AcceptVisibility = Visibility.Collapsed;
                            vm.SecondaryVisibility = Visibility.Collapsed;
                            vm.TertiaryVisibility = Visibility.Collapsed;
                        },
                        e.Message.Token);
                }

                logger.Info($"Blocking account: {e.Error.Message}");

                // If the activation is blocked, the pen will be suspended so you won't be able to pick up any messages
                // so we block the activation at this point. This will disable the popup alert, retry button, and also
                // stop the activation from being synchronized
                var binding = e.Message?.PenInfo?.Binding ?? e.Message?.Binding;

                if( binding != null )
                {
                    binding.IsBlocked = true;
                    // The block is committed right after the flag is set.
                    binding.CommitChanges(false);
                }
            });
            // Each performance entry records the method and declaring class names, taken by
            // reflection.
            perfLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// On .NET Framework these attributes let the catch below also receive corrupted-state
        /// exceptions, such as access violations raised during the COM Send call.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private static void ContinueSendingOutboxEmail(SecureMessageViewModel msg)
        {
            var perfLog = new PerformanceLogging();
            // The flag is raised before the null check and before Send, so it is set even when no
            // item is found or Send throws.
            COlUIHandler.IgnoreNextSend = true;
            using (var container = new CComContainer())
            {
                MailItem mailItem = (MailItem)msg.GetMailItem(container);
                try
                {
                    if (mailItem != null)
                    {
                        mailItem.Send();
                    }
                }
                catch (Exception e)
                {
                    // Send failures are only logged; the method still writes its performance entry
                    // and returns normally.
                    logger.Error(e, "Failed to send email while recovering from corrupted state exception");
                }
            }
            perfLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Shared by both cancelled-login codes: prompt-for-activation texts, login button shown,
        /// retry hidden, colour mode off.
        /// </summary>
        private static void UserCancelledLogin(ErrorData e)
        {
            var perfLog = new PerformanceLogging();
            var vm = e.Message;
            vm.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.PromptForActivation.Title];
            vm.ErrorMessage = SecMsgResources.Instance["*" + SecMsgAddinResourceKey.Registration.PromptForActivation.Body];

            // The user may have unhidden the message at the portal, and the Register button
            // shouldn't be shown if the message is now visible.
            e.Message.ShowRetryButton = false;
            e.Message.ShowLogInButton = true;
            e.Message.IsColourMode = false;
            e.Message.SetError();
            perfLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Portal settings error: no retry or login button, and colour mode on with a fixed RGB
        /// background brush.
        /// </summary>
        private static void SomethingWentWrongWithPortal(ErrorData e)
        {
            var perfLog = new PerformanceLogging();
            var vm = e.Message;
            vm.Subject = SecMsgResources.Instance[SecMsgResourceKey.Login.PORTAL_SETTINGS_ERROR.TITLE];
            vm.ErrorMessage = SecMsgResources.Instance[SecMsgResourceKey.Login.PORTAL_SETTINGS_ERROR.MESSAGE];

            // The user may have unhidden the message at the portal, and the Register button
            // shouldn't be shown if the message is now visible.
            e.Message.ShowRetryButton = false;
            e.Message.ShowLogInButton = false;
            e.Message.IsColourMode = true;
            e.Message.BackgroundColor = new SolidColorBrush(Color.FromRgb(0xFF, 0x86, 0x00));
            e.Message.SetError();

            perfLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        private static MessageRetriever retriever = new MessageRetriever();

        /// <summary>
        /// Registration flow for an unregistered binding. The message is first switched to the
        /// register prompt, so that text stays even if a later step returns early or throws. The
        /// active window's content pane is then found, the binding is completed with a console base
        /// URL and SSO flags from the directory, and a secure login page is pushed onto the pane
        /// with a register command tied to this message.
        /// </summary>
        private static async Task Register(ErrorData e)
        {
            var perfLog = new PerformanceLogging();
            var capturedException = e.Error as BindingException;

            // The user may have unhidden the message at the portal, and the Register button
            // shouldn't be shown if the message is now visible.
            e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.Register];
            e.Message.ErrorMessage = SecMsgResources.Instance[SecMsgAddinResourceKey.Registration.RegistrationInfoMessage];
            e.Message.ShowRetryButton = false;
            e.Message.ShowLogInButton = false;
            e.Message.IsColourMode = true;
            e.Message.BackgroundColor = new SolidColorBrush(Color.FromRgb(0xFF, 0x86, 0x00));
            e.Message.SetError();

            MessageContentPaneForm contentPane = null;

            // We don't want to show a whole new pane in a new window,
            // so we have to find the current pane, which means focusing
            // on the current message in Outlook.
            using (var container = new CComContainer())
            {
                // Only the active window's pane is used, so the flow applies to the message open
                // in the front window.
                var emailWindow = container.Add(AddinModule.CurrentInstance.outlookApp.ActiveWindow(), "Register");

                contentPane = AddinModule.CurrentInstance.GetContentPane(emailWindow);
            }

            // The Outlook window for the message is called the content pane and
            //  we want to replace it with a window that we call the secure login page.
            //  This window is a bit like the popup window at the windows login, in
            // that it doesn't have an outlook window decoration around it.

            if ( contentPane != null )
            {
                // A binding from the BindingException takes precedence. With no binding, the
                // method returns with the register prompt in place and writes no performance
                // entry.
                IAccountBinding binding = capturedException?.Binding ?? e.Message?.Binding;

                if( binding == null )
                {
                    return;
                }

                var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);

                // Only the console URL in Item2 of the portal information is used, and only when
                // the binding has no base URL. The call cannot be cancelled.
                var processWindow = await DirectoryClient.Instance.GetPortalInformation(session.PortalGuid, CancellationToken.None, true);

                if( binding.BaseUrl == null )
                {
                    binding.BaseUrl = processWindow.Item2.Urls[ServiceUrlType.ConsoleUrl];

                    await AddinModule.CurrentInstance.Runner
                        .Run(() =>
                        {
                            // The save runs through the Runner and is awaited before the SSO
                            // lookup starts.
                            SecureAccountBinding.Save();
                        });
                }

                // A null IsSso means unknown. A null directory reply leaves it unknown without
                // saving. A non-empty result list takes SsoEnabled and the proxy URL from the
                // first entry and saves. An empty list sets false and saves.
                if (binding.IsSso == null)
                {
                    var ssoUser = await DirectoryClient.Instance.GetSsoUser(binding.PortalGuid,
                        binding.PortalUser, CancellationToken.None, false);

                    if (ssoUser == null)
                    {
                        binding.IsSso = null;
                    }
                    else if (ssoUser.Results.Any())
                    {
                        binding.IsSso = ssoUser.Results[0].SsoEnabled;
                        binding.SsoIdProxyUrl = ssoUser.Results[0].SsoProxyUrl;
                        SecureAccountBinding.Save();
                    }
                    else
                    {
                        binding.IsSso = false;
                        SecureAccountBinding.Save();
                    }

                }
                logger.Info("Starting standard secure registration.");
                // Returns an action that fills a registration view model; it is applied below to
                // the login page's view model.
                var action = await PortalInformationRetriever
                        .RetrieveRegistrationViewModel((SecureAccountBinding)binding, true);

                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    var securePage = new SecureLoginPage();

                    securePage.CreateViewModel(false, null, null, null);

                    var vm = securePage.GetVm();

                    // The callback given to the command retrieves all messages for the binding's
                    // portal user and portal GUID in "D" format. It then pushes a
                    // registration-pending HTML page naming the portal and email address onto the
                    // pane.
                    vm.RegisterCommand = new LogInBindingCommand((SecureAccountBinding)binding, vm, e.Message, () =>
                    {
                        AddinModule.CurrentInstance.Runner.Run(() =>
                        {
                            MessageRetriever.RetrieveAll(
                                binding.PortalUser,
                                binding.PortalGuid.ToString("D"));

                            var svm = new SimpleHtmlPageViewModel();

                            svm.Html = string.Format(SecMsgResources.Instance[
                                SecMsgAddinResourceKey.Registration.RegistrationPending], vm.PortalName, vm.EmailAddress);

                            var page = new SimpleHtmlMessagePage();

                            page.DataContext = svm;

                            // The current form is left in place
                            // and the new page is pushed on top of it.
                            contentPane.Push(page);
                        });
                    });

                    // The retrieved action fills the view model after RegisterCommand is assigned
                    // and before the page is pushed.
                    action(vm);

                    // Push the login form in, squishing the pellemex
                    contentPane.Push(securePage);
                });
            }
            perfLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Maps each flag to Shown or Hidden on one module of the message; the defaults show header
        /// and overview and hide the rest. Tracking comes before folders in the parameter list, so
        /// SetStates(m, true, true, false, false, false, true) shows tracking, not folders.
        /// </summary>
        private static void SetStates(SecureMessageViewModel message,
            bool header = true,
            bool overview = true,
            bool securePolicies = false,
            bool files = false,
            bool esigs = false,
            bool tracking = false,
            bool folders = false)
        {
            var perfLog = new PerformanceLogging();
            var show = SecureMessageModuleState.Shown;
            var hidden = SecureMessageModuleState.Hidden;

            message.HeaderState = header ? show : hidden;
            message.OverviewState = overview ? show : hidden;
            message.SecurePoliciesState = securePolicies ? show : hidden;
            message.SecureFilesState = files ? show : hidden;
            message.EsigDocumentsState = esigs ? show : hidden;
            message.FoldersState = folders ? show : hidden;
            message.TrackingState = tracking ? show : hidden;
            perfLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Public entry point that dispatches through the handlers collection. If dispatch throws,
        /// both the failure and the original error are logged and the exception is rethrown with
        /// throw, keeping its stack trace. The performance entry is written only when dispatch
        /// returns normally.
        /// </summary>
        public void HandleError(int errorCode, ErrorData data)
        {
            try
            {
                var perfLog = new PerformanceLogging();
                handlers.HandleError(errorCode, data);
                perfLog.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
            }
            catch (Exception e)
            {
                logger.Error(e, "WpfPelleMexControlErrorHandler: Failed handling error code {0}.", errorCode);
                logger.Error(data?.Error, "This was the exception the error handler was processing when it failed.");
                throw;
            }
        }
    }
}
