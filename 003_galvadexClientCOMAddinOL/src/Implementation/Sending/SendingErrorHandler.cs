/*
 * Turns the error code from a failed send into a reaction the user sees. Depending on the code,
 * that can be a log entry, an OK dialog on the sending dialog, edits to the message view model, or
 * a page that blocks until the user confirms. HandleError passes the code to a keyed collection of
 * lambdas on a thread-pool task, and each lambda receives one ErrorData bundle. The lambda given
 * to the collection's constructor, marked as the default, covers codes without their own entry.
 * The handlers that push pages block that task with a ManualResetEventSlim until the page's
 * command fires.
 */
namespace galvadex.Client.COMAddin.OL.Implementation.Sending
{
    using torvelia.Client.ToolbarUi;
    using torvelia.Client.ToolbarUi.Dialogs.Pages;
    using torvelia.Client.ToolbarUi.Resources;
    using torvelia.Client.ToolbarUi.ViewModels;
    using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
    using galvadex.client.OL.OutlookToolbar.Wpf;
    using galvadex.Client.COMAddin.OL.Dialogs;
    using galvadex.Client.COMAddin.OL.Implementation.Utilities;
    using galvadex.Client.COMAddin.OL.Legacy;
    using Microsoft.Office.Interop.Outlook;
    using NLog;
    using SecMsg.ClientLib;
    using SecMsg.Common.ErrorCodes;
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// Describes a class that handles a sending error.
    /// </summary>
    internal class SendingErrorHandler
    {
        /// <summary>
        /// Sets each module state on the view model to Enabled or Disabled from its flag. Calling
        /// it with only the message enables header and overview and disables the other five; every
        /// state is written on each call.
        /// </summary>
        private static void SetStates(
            SecureMessageViewModel message,
            bool header = true,
            bool overview = true,
            bool securePolicies = false,
            bool files = false,
            bool esigs = false,
            bool tracking = false,
            bool folders = false)
        {
            var enable = SecureMessageModuleState.Enabled;
            var disable = SecureMessageModuleState.Disabled;

            message.HeaderState = header ? enable : disable;
            message.OverviewState = overview ? enable : disable;
            message.SecurePoliciesState = securePolicies ? enable : disable;
            message.SecureFilesState = files ? enable : disable;
            message.EsigDocumentsState = esigs ? enable : disable;
            message.FoldersState = folders ? enable : disable;
            message.TrackingState = tracking ? enable : disable;
        }

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Captures each single-quoted run in an exception message, and Match.Value keeps the
        /// quotes. For "Blocked 'a.exe' and 'b.js'" it yields 'a.exe' and 'b.js'.
        /// </summary>
        private static readonly Regex rgxFiles = new Regex(@"'([^']+)'", RegexOptions.Compiled);

        /// <summary>
        /// Handlers keyed by server or toolbar error code, each taking the ErrorData of the failed
        /// send.
        /// </summary>
        private readonly ErrorHandlerCollection< int, ErrorData > handlers
            = new ErrorHandlerCollection< int, ErrorData >(
                // Default.
                e =>
                {
                    // The generic server-error dialog is shown before the warning is logged, so
                    // the log entry follows the user's dismissal only if ShowOk waits for it.
                    ToolbarMessage.ShowOk( e.dialog,
                        SecMsgResources.Instance[ SecMsgResourceKey.Lists.SERVER_ERROR ],
                        SecMsgResources.Instance[ SecMsgResourceKey.ViewCompose.GENERAL_ERROR.TITLE ]);

                    logger.Warn( e.Error, "Unexpected error while sending. Displaying error message." );
                })
            {
                {
                    // Same dialog as the default handler, but logged first and with the code named
                    // in the text.
                    800,
                    e =>
                    {
                        logger.Warn( e.Error, "Unspecified error: 800 while sending. Displaying error message." );

                        ToolbarMessage.ShowOk( e.dialog,
                            SecMsgResources.Instance[ SecMsgResourceKey.Lists.SERVER_ERROR ],
                            SecMsgResources.Instance[ SecMsgResourceKey.ViewCompose.GENERAL_ERROR.TITLE ]);
                    }
                },
                {
                    59,
                    e =>
                    {
                        logger.Warn( "Unsupported file attachment. Cancel send, show dialog." );

                        var exception = e.Error;
                        // The file names are taken from the exception's message text, because
                        // ErrorData carries no separate list of rejected files.
                        var matches = rgxFiles.Matches( exception.Message );

                        var badFiles = matches.Cast< Match >().Select( m => m.Value );
                        // Builds "prefix, names, suffix". With the example above this gives
                        // "<prefix> 'a.exe', 'b.js' <suffix>"; if nothing matches, the middle part
                        // is empty.
                        var msg = string.Format( "{0} {1} {2}",
                            SecMsgResources.Instance[ SecMsgResourceKey.Pellemex.RESTRICTED_FILE_CONTENT_PREFIX ],
                            string.Join( ", ", badFiles ),
                            SecMsgResources.Instance[ SecMsgResourceKey.Pellemex.RESTRICTED_FILE_CONTENT_SUFFIX ] );

                        ToolbarMessage.ShowOk( e.dialog,
                            msg,
                            SecMsgResources.Instance[ SecMsgResourceKey.Pellemex.RESTRICTED_FILE_TITLE ]);
                    }
                },
                {
                    // Incorrect unlock password: both password fields on the message options are
                    // cleared before the user is told.
                    38,
                    e =>
                    {
                        logger.Error("Failed because password incorrect...");

                        // Password did not work; clear it out.
                        e.Message.Options.FyeoUnlockPassword = null;
                        e.Message.Options.FYEOUniquePassword = null;

                        ToolbarMessage.ShowOk(e.dialog,
                            SecMsgResources.Instance[SecMsgResourceKey.Message.PASSWORD_INCORRECT],
                            SecMsgResources.Instance[SecMsgResourceKey.Message.UNLOCK_INCORRECT_TITLE]);
                    }
                },
                {
                    915,
                    e =>
                    {
                        // This is a direct cast, so an Error of any other type throws
                        // InvalidCastException here. HandleError's catch then logs it and rethrows
                        // it.
                        var exception = (SecureMessagingServicesException) e.Error;

                        // Modify the view model: set the subject to "Message Recalled".
                        e.Message.Subject = SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.TrkSummTooltipRecalled];

                        // RecallReason takes the server's text even when it is null; only
                        // ErrorMessage changes with the null check below.
                        e.Message.RecallReason = exception.Response.Message;

                        if (exception.Response.Message != null)
                        {
                            // Set ErrorMessage to be the reason text in the response.
                            e.Message.ErrorMessage = string.Format( SecMsgResources.Instance[ SecMsgAddinResourceKey.Template.MsgRecalled ],
                                exception.Response.Message );
                        }
                        else
                        {
                            // Set ErrorMessage to be the generic recall message.
                            e.Message.ErrorMessage = SecMsgResources.Instance[SecMsgAddinResourceKey.Template.MsgRecalledNoReason];
                        }

                        // The retrieval status is stored as the enum's name string, not its
                        // numeric value.
                        e.Message.RetrievalStatus = Ee2mRetrievalStatus.rsHidden.ToString();
                        e.Message.IsRecalled = true;
                        // The body is replaced only after subject, reason and ErrorMessage are set
                        // on the view model, so ReplaceBody sees the recalled values. SetError
                        // follows it.
                        RecalledMessageHandler.ReplaceBody(e.CurrentItem, e.Message);
                        e.Message.SetError();

                        logger.Warn( e.Error, "Unspecified error: 800 while sending. Displaying error message." );

                        ToolbarMessage.ShowOk(e.dialog,
                            SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.RECALLED.TEXT],
                            SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.RECALLED.TITLE]);
                    }
                },
                {
                    // No messages remaining. This handler pushes a page and waits for the user
                    // instead of showing a simple OK box.
                    28,
                    e =>
                    {
                        // Special case. The following flow must be followed:
                        //
                        // 1. User (authenticated sender) composes message to contacts.
                        // 2. Message is sent via activation.
                        // 3. Server returns error that sender has 0 remaining messages.
                        // 4. Client displays modal window asking sender to contact or to
                        //    remove external contacts from the "to'
                        // 5. User takes action.

                        var evt = new ManualResetEventSlim();

                        // The page is pushed through the dialog's Invoke, while this lambda runs
                        // on the pool thread started by HandleError.
                        var form = e.dialog;
                        form.Invoke(() =>
                        {
                            // The page's command is the only thing that sets evt. If it never
                            // runs, the Wait below never returns.
                            var page = new NoMessagesRemainingPage(new SimpleCommand(() =>
                            {
                                evt.Set();
                            }));

                            form.Push(page, false);
                        });

                        // Blocks the pool thread until the user acts on the page, so HandleError's
                        // task does not finish before then.
                        evt.Wait();
                    }
                },
                {
                    // No invitations remaining. This uses the same push-and-wait sequence as code
                    // 28, with OutOfInvitationsPage.
                    27,
                    e =>
                    {
                        // Special case. The following flow must be followed:
                        //
                        // 1. User (authenticated sender) composes message to contacts.
                        // 2. Message must be sent with in-line invitations.
                        // 3. Server returns error that sender has 0 remaining invitations.
                        // 4. Client displays modal window asking sender to contact or
                        //    remove internal, inline contacts from the "to'
                        // 5. User takes action.

                        var evt = new ManualResetEventSlim();

                        var form = e.dialog;
                        form.Invoke(() =>
                        {
                            var page = new OutOfInvitationsPage(new SimpleCommand(() =>
                            {
                                evt.Set();
                            }));

                            form.Push(page, false);
                        });

                        evt.Wait();
                    }
                },
                {
                    // A guest sender without invite privileges hit new recipients. This shows a
                    // generic MessagePage and waits for the user to confirm.
                    921,
                    e =>
                    {
                        logger.Error("Guest user prevented from sending message to new members because they do not have invite privileges.");

                        var evt = new ManualResetEventSlim();

                        var form = e.dialog;
                        form.Invoke(() =>
                        {
                            // The page gets its text and confirm command from this model.
                            // ConfirmCommand sets evt, which releases the Wait below.
                            var model = new torvelia.Client.ToolbarUi.Message()
                            {
                                Title = SecMsgResources.Instance[ SecMsgResourceKey.WhatsNew.NewButtonTips.Invite_New_User.headerText_guest],
                                Body = SecMsgResources.Instance[ SecMsgResourceKey.WhatsNew.NewButtonTips.Invite_New_User.desc_guest],
                                IsConfirmVisible = true,
                                ConfirmButtonText = SecMsgResources.Instance[ SecMsgResourceKey.WhatsNew.NewButtonTips.Invite_New_User.desc_guest],
                                ConfirmCommand = new SimpleCommand(() => evt.Set())
                            };

                            // MessagePage binds to the model through DataContext instead of taking
                            // it in a constructor.
                            var page = new MessagePage() { DataContext = model };

                            form.Push(page, false);
                        });

                        evt.Wait();
                    }
                },
                {
                    // The key comes from ToolbarErrorCodes, not a literal number, and it shares
                    // the same int key space as the server codes.
                    ToolbarErrorCodes.TimedOut,
                    e =>
                    {
                        logger.Error("Connection timed out while sending. User being asked to try again.");

                        // The "*" prefix is part of the lookup key passed to the resource indexer.
                        ToolbarMessage.ShowOk(e.dialog,
                            SecMsgResources.Instance[ "*" + SecMsgResourceKey.InternetConnectionCheck.discovery ],
                            SecMsgResources.Instance[ SecMsgResourceKey.InternetConnectionCheck.title]);
                    }
                }
            };

        /// <summary>
        /// Describes an error-handling category for sending.
        /// </summary>
        public class ErrorData
        {
            /// <summary>
            /// The message being handled.
            /// </summary>
            public SecureMessageViewModel Message;

            /// <summary>
            /// The current, displayed item.
            /// </summary>
            public _MailItem CurrentItem;

            /// <summary>
            /// The error being handled.
            /// </summary>
            public Exception Error;

            /// <summary>
            /// The E2M version of the sent item.
            /// May be null.
            /// </summary>
            public CE2mItem E2MItem;

            /// <summary>
            /// The dialog or page host that every handler uses for ShowOk, Invoke and Push. The
            /// handlers dereference it without a null check.
            /// </summary>
            public IContentViewPage dialog;
        }

        /// <summary>
        /// Handles a sending error by deferring to the pre-handler collection.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="data">The error context.</param>
        public void HandleError(int errorCode, ErrorData data)
        {
            // Runs the handler on the thread pool and returns at once. The Task is not returned,
            // so callers cannot await it, and an exception rethrown below faults only this task.
            Task.Run(() =>
            {
                try
                {
                    // With no entry for errorCode, the collection's default lambda is expected to
                    // run.
                    this.handlers.HandleError(errorCode, data);
                }

                catch (Exception ex)
                {
                    // Both the handler's failure and the original send error are logged before
                    // rethrowing, so neither is lost from the log.
                    logger.Error(ex, "SendingErrorHandler: Failed handling error code {0}.", errorCode);
                    // data?.Error guards against a null data argument, which would otherwise throw
                    // again inside this catch.
                    logger.Error(data?.Error, "This was the exception the error handler was processing when it failed.");
                    throw;
                }
            });
        }
    }
}
