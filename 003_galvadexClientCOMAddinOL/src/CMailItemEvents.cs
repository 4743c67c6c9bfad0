/*
 * Hooks an Outlook mail item's events for one explorer, inspector, inline response or context
 * menu, and decides whether reply, reply all, forward, save and close may go ahead for secure
 * messages. The outer class owns at most one MailItemEventsHandlers at a time: AttachHandlers
 * detaches any previous one, and Detach raises BeforeMailItemDetach before disposing it. Each
 * reply or forward handler sets Cancel first and asks TestMessage about the matching
 * SecureMessageViewModel. On a null answer it runs RetrieveAndRestartAction2, which shows a
 * progress dialog, retrieves the message in the background, may ask for a password, and then
 * recreates the action through DoAction. DoAction works inside DisableReplyForward, so the events
 * raised by its own Reply, ReplyAll or Forward calls return early. Write and Close route to
 * SaveDraft, which stores editing secure messages through SaveToWeb.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using galvadex.Client.COMAddin.OL;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.Client.COMAddin.OL.Implementation.Bindings;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.client.OL.OutlookToolbar;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Messaging;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using NLog;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Dialogs.Pages;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using Microsoft.Office.Interop.Outlook;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecureMessaging.Messaging.API.ServiceModel.Entities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using Exception = System.Exception;

namespace galvadex.Client.COMAddin.OL
{
    public abstract partial class CMailItemEvents : IDisposable
    {
        private readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Tells which Outlook surface this instance is hooked to. ShouldHandleEvent lets an
        /// Explorer owner handle every event, while other owners defer to a handler holding the
        /// same item. The value's name is also passed to ComposeActionRegistry.Push and written to
        /// the logs.
        /// </summary>
        public abstract EAttachedTo AttachedTo { get; }

        /// <summary>
        /// The single set of hooked item events for this owner. It is null when nothing is
        /// attached, which makes GetCurrentItem return null and Dispose skip Detach.
        /// </summary>
        protected MailItemEventsHandlers handlers;

        /// <summary>
        /// Passes disposing as false, so Detach, which raises events and disposes the handlers, is
        /// not run from finalization.
        /// </summary>
        ~CMailItemEvents()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Builds a FlagResetter on the static disableSaveDraft property, with no instance because
        /// the flag is static. SaveDraft returns at once while that flag is true.
        /// </summary>
        public static IDisposable DisableSaveDraft()
        {
            return new FlagResetter<CMailItemEvents>(obj: null, nameof(disableSaveDraft));
        }

        /// <summary>
        /// Works like DisableSaveDraft, but for disableReplyForward. DoAction wraps its own
        /// Forward, Reply and ReplyAll calls in this scope. While the flag is true, the three
        /// response handlers return without touching Cancel, so Outlook goes ahead with no second
        /// check or retrieval.
        /// </summary>
        public static IDisposable DisableReplyForward()
        {
            return new FlagResetter<CMailItemEvents>(obj: null, nameof(disableReplyForward));
        }

        /// <summary>
        /// Get a copy of the item that gets create by a given container.
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        public _MailItem GetCurrentItem(CComContainer cc)
        {
            if (handlers == null)
                return null;

            try
            {
                return handlers.GetCurrentItem(cc);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Delege helper for the event that is fired whenver the displayed mail item is closed.
        /// </summary>
        protected void OnWindowClosed()
        {
            WindowClosed?.Invoke(this);
        }

        /// <summary>
        /// Raises Activate for listeners and then reports user interaction to the add-in;
        /// OnDeactivate only reports the interaction.
        /// </summary>
        protected void OnActivate()
        {
            Activate?.Invoke(this);
            AddinModule.CurrentInstance.RaiseUserInteraction();
        }

        protected void OnDeactivate()
        {
            AddinModule.CurrentInstance.RaiseUserInteraction();
        }

        /// <summary>
        /// Returns null for a null item, and also when Outlook throws while reading EntryID,
        /// instead of passing the exception on.
        /// </summary>
        private string GetEntryID(_MailItem item)
        {
            if (item == null)
                return null;

            try
            {
                return item.EntryID;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces any existing handlers with new ones for the given item, so one owner never
        /// keeps two sets of event hooks alive at once.
        /// </summary>
        protected void AttachHandlers(MailItem item)
        {
            try
            {
                // Detach raises BeforeMailItemDetach and disposes the old handlers before the new
                // ones are built.
                if (this.handlers != null)
                    Detach();

                if (item == null)
                    logger.Info("Selected header (item is null).");
                else if (item == null)
                    logger.Info("Selected an item that's not a mail item.");
                // A handler object is built even for a null item, after the log lines above. Each
                // property change reported by the item is wrapped in
                // MailItemPropertyChangeEventArgs and raised on this owner's
                // MailItemPropertyChange event.
                this.handlers = new MailItemEventsHandlers(this, item, onPropChange: (propName) => MailItemPropertyChange.RaiseEvent(this, new MailItemPropertyChangeEventArgs(propName)));
            }
            catch (Exception ex)
            {
                // A failure here is only logged at Info level. If it happened after Detach,
                // handlers stays null until the next successful attach.
                this.logger.Info(ex, "CMailItemEvents.AttachHandlers");
            }
        }

        /// <summary>
        /// Listeners of the static BeforeMailItemDetach hear about the detach while MessageGuid and
        /// the handlers are still in place. Only after that is MessageGuid cleared and the handlers
        /// disposed.
        /// </summary>
        protected void Detach()
        {
            if (this.handlers != null)
            {
                try
                {
                    BeforeMailItemDetach.RaiseEvent(this, new OnMailItemDetachEventArgs(this));
                    this.MessageGuid = null;
                    this.handlers.Dispose();
                }
                catch (Exception ex)
                {
                    // A moved-or-deleted error is expected when the item no longer exists, so it
                    // is not logged. Any other failure is logged as an error.
                    if (ex.Message != "The item has been moved or deleted.")
                        this.logger.Error(ex, "Cannot dispose of current MailItem. Setting to null anyways.");
                }
                // Set to null even when disposing threw, so a later Detach or Dispose does not try
                // again on a broken object.
                this.handlers = null;

            }
        }

        /// <summary>
        /// Static, so it applies to every instance at once. DisableSaveDraft reaches it by name
        /// through FlagResetter, and SaveDraft returns at once while it is true.
        /// </summary>
        private static bool disableSaveDraft { get; set; }

        /// <summary>
        /// Static and shared by all instances. The Forward, Reply and ReplyAll handlers read it
        /// before anything else and leave Cancel untouched while it is true.
        /// </summary>
        private static bool disableReplyForward { get; set; }

        /// <summary>
        /// Compares the active explorer's current folder with the session's default Drafts folder.
        /// Every COM object read along the way (explorer, folder, session, Drafts folder) is added
        /// to the same container.
        /// </summary>
        public bool IsCurrentFolderDrafts()
        {
            using (var cc = new CComContainer())
            {
                var exp = cc.Add(AddinModule.CurrentInstance.outlookApp.ActiveExplorer());

                var folder = cc.Add(exp.CurrentFolder);
                var nameSpace = cc.Add(exp.Session);

                var draftsFolder = cc.Add(nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));

                // The name test comes first, so two separate folders with the same name also count
                // as a match; reference equality is the second test.
                return folder.Name == draftsFolder.Name || folder == draftsFolder;
            }
        }

        /// <summary>
        /// Carries the name of the changed property from the item's PropertyChange event to
        /// listeners of MailItemPropertyChange.
        /// </summary>
        public class MailItemPropertyChangeEventArgs : EventArgs
        {
            public string PropertyName { get; private set; }

            public MailItemPropertyChangeEventArgs(string n)
            {
                PropertyName = n;
            }
        }

        /// <summary>
        /// Raised by OnWindowClosed with this instance as the argument.
        /// </summary>
        public event Action<CMailItemEvents> WindowClosed;

        /// <summary>
        /// Raised by OnActivate with this instance as the argument, before user interaction is
        /// reported.
        /// </summary>
        public event Action<CMailItemEvents> Activate;

        /// <summary>
        /// Static, so one subscription hears detaches from every instance. It is raised from Detach
        /// before MessageGuid is cleared and the handlers are disposed.
        /// </summary>
        internal static event EventHandler<OnMailItemDetachEventArgs> BeforeMailItemDetach;

        /// <summary>
        /// Raised once for each PropertyChange of the hooked item, through the callback given to
        /// MailItemEventsHandlers.
        /// </summary>
        public event EventHandler<MailItemPropertyChangeEventArgs> MailItemPropertyChange;

        /// <summary>
        /// GetCurrentViewModel reads this first; only when it is null is the view model looked up
        /// by the item's torvelia id.
        /// </summary>
        public SecureMessageViewModel CurrentViewModel { get; set; }

        /// <summary>
        /// Cleared by Detach, after BeforeMailItemDetach has been raised.
        /// </summary>
        public string MessageGuid { get; set; }

        /// <summary>
        /// Where the handlers are attached. Only Explorer is treated differently in the shown code,
        /// in ShouldHandleEvent.
        /// </summary>
        public enum EAttachedTo
        {
            Explorer,
            Inspector,
            InlineResponse,
            ItemContextMenu
        }

        private delegate void BeforeAutoSaveHandler(ref bool cancel);

        protected partial class MailItemEventsHandlers : IDisposable
        {
            // ReSharper disable once InconsistentNaming
            private readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

            /// <summary>
            /// Holds the hooked item. GetCurrentItem and the Close handler work on copies obtained
            /// through a container, not on the held value directly.
            /// </summary>
            private readonly RcwHolder<MailItem> _currentItem = RcwHolderFactory.Create<MailItem>();

            private readonly HashSet<Guid> savingMessages = new HashSet<Guid>();

            /// <summary>
            /// Guids of messages whose first Close was cancelled and replaced by a discard close.
            /// The next Close for the same guid removes the entry and goes on to SaveDraft.
            /// </summary>
            private HashSet<Guid> ClosingMessages = new HashSet<Guid>();

            /// <summary>
            /// Callback from the owner that raises MailItemPropertyChange. It may be null, and
            /// MailItemEvts_PropertyChange allows for that.
            /// </summary>
            private readonly Action<string> onPropChange;

            private readonly CMailItemEvents owner;

            /// <summary>
            /// Subject of the hooked item, read on first use by LogEvent and then kept. Later log
            /// lines therefore show the subject as it was at that first read, as the original
            /// subject.
            /// </summary>
            private readonly Lazy<string> itemSubject;

            private bool _disposed;

            /// <summary>
            /// The fields are set before AttachHandlers is called, because the event handlers here
            /// read owner, the item and onPropChange as soon as they can fire.
            /// </summary>
            public MailItemEventsHandlers(CMailItemEvents owner, MailItem item, Action<string> onPropChange)
            {
                this.onPropChange = onPropChange;

                this.owner = owner;
                _currentItem.SetValue(item);
                itemSubject = new Lazy<string>(() => _currentItem?.Value?.Subject);
                AttachHandlers();
            }

            /// <summary>
            /// Get current item copy based on given comcontainer.
            /// </summary>
            /// <param name="cc"></param>
            /// <returns></returns>
            public _MailItem GetCurrentItem(CComContainer cc)
            {
                return _currentItem.GetCopy(cc);
            }

            /// <summary>
            /// Entry id recorded by BeforeDelete. The Close handler compares against it so a delete
            /// can pass, then clears it.
            /// </summary>
            private string DeletingEntryId { get; set; }

            /// <summary>
            /// Records the entry id of the item being deleted. Cancel is never changed here, so the
            /// delete goes ahead, and a failure to read the id is only logged.
            /// </summary>
            private void MailItemEvents_BeforeDelete(object Item, ref bool Cancel)
            {
                OutlookTransaction.Start("BFD", "MailItem:BeforeDelete");
                try
                {
                    DeletingEntryId = ((MailItem)Item).EntryID;

                    logger.Info("User is deleting mailitem with entry id=" + DeletingEntryId);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }

            /// <summary>
            /// Only opens a transaction record; custom property changes are not passed on to the
            /// owner.
            /// </summary>
            private void MailItemEvts_CustomPropertyChange(string Name)
            {
                OutlookTransaction.Start("CPC", "MailItem:CustomPropertyChange");
            }

            /// <summary>
            /// Opens a transaction record and then forwards the property name to the owner's
            /// callback, if one was given.
            /// </summary>
            private void MailItemEvts_PropertyChange(string name)
            {
                OutlookTransaction.Start("PCH", "MailItem:PropertyChange");
                onPropChange?.Invoke(name);
            }

            /// <summary>
            /// Logs the event with the owner's runtime class name, the original subject from
            /// itemSubject and the new item's subject. Either subject is printed as N/A when
            /// missing.
            /// </summary>
            private void LogEvent(string eventName, _MailItem eventItem)
            {
                var className = this.owner.GetType().Name;
                this.logger.Info(
                    "Event {0} occurred. Class name: {1}\r\n" +
                    "Original Message Subject: {2}\r\n" +
                    "New Message Subject: {3}\r\n",
                    eventName,
                    className,
                    itemSubject.Value == null ? "N/A" : itemSubject.Value,
                    eventItem == null ? "N/A" : eventItem.Subject
                );
            }

            /// <summary>
            /// Decides whether this owner should act on an item event. An Explorer owner always
            /// does. Any other owner steps aside when another registered owner's handlers hold an
            /// item with the same EntryID, unless the active explorer is in inline response mode.
            /// An owner whose item cannot be read is logged and counted as no match.
            /// </summary>
            private bool ShouldHandleEvent()
            {
                _MailItem thisItem;
                using (var cc = new CComContainer())
                {
                    // thisItem is read once and compared, inside the same container, with the item
                    // of every other owner.
                    thisItem = GetCurrentItem(cc);

                    // This keeps the inspector handler from handling methods when items are opened from the explorer since the explorer
                    // already covers that.
                    if (this.owner.AttachedTo != EAttachedTo.Explorer)
                        return !CMailItemEventHandlerCollection.Instance.Any(other =>
                        {
                            // This owner itself, and owners with nothing attached, can never claim
                            // the event.
                            if (other == this.owner) return false;
                            if (other.handlers == null) return false;

                            try
                            {
                                var otherItem = other.handlers.GetCurrentItem(cc);
                                // Example: an inspector opened from the explorer on the same
                                // message finds the explorer's item with an equal EntryID. The
                                // lambda returns true, Any is true, and the inspector's
                                // ShouldHandleEvent returns false.
                                if (otherItem != null && otherItem.EntryID == thisItem.EntryID)
                                {
                                    if (CMailItemEventHandlerCollection.Instance.ActiveExplorer.IsInlineResponse)
                                    {
                                        logger.Trace("Explorer has the same message open but it's in inline response mode. OL would open up another new message in compose so we'll do the same.");
                                        return false;
                                    }
                                    logger.Trace("Inspector handler skipping event for Explorer handler to handle instead.");
                                    return true;
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex, "Can't get other handlers current item. It's messed up so ignoring it.");
                            }

                            return false;
                        });
                }
                return true;
            }

            /// <summary>
            /// Used when TestMessage returns null. Builds a fresh SecureMessageViewModel from the
            /// item's stored E2M state, shows a modal progress dialog and retrieves the message in
            /// the background. If that works and the options allow it, it recreates the reply,
            /// reply all or forward through DoAction. It throws BindingException before any dialog
            /// opens when the account binding is not activated or is blocked; the calling handlers
            /// show that exception's message and keep the action cancelled.
            /// </summary>
            private void RetrieveAndRestartAction2(MailItem parent, EMail2MsgType action)
            {
                var message = new SecureMessageViewModel();

                var mailE2M = COlState.GetE2MItem(parent);

                // penGuid from the item's E2M data must be a valid Guid. Guid.Parse throws
                // otherwise, and the calling handler then cancels the action and logs a warning.
                var penGuid = Guid.Parse(mailE2M.e2K.penGuid);
                var binding = SecureAccountBinding.FromMailItem(parent, penGuid);

                if (!binding.IsActivated || binding.IsBlocked)
                {
                    this.logger.Info($"Can't activate/register while retrieving and restarting action: {action}. User must retrieve it first.");
                    throw new BindingException(binding, ToolbarErrorCodes.BindingNotActivated, SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.NoAccountForMessageBody], SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.NoAccountForMessageTitle]);
                }

                // The session found for this binding is used only by the background PenInfo lookup
                // below.
                var session = SessionExtensions.GetSessionFromBinding(AddinModule.CurrentInstance.Sessions, binding);

                message.Binding = binding;
                message.PenInfo = new PenInformation
                {
                    AccountEmailAddress = binding.PortalUser,
                    PenGuid = penGuid.ToString("D")
                };
                // Portal information is fetched on a thread-pool task that is not awaited. The
                // dialog and the retrieval go ahead without it, and any failure is only logged.
                Task.Run(async () =>
                {
                    try
                    {
                        var tempClient = await session.GetClient();
                        await PortalInformationRetriever.RetrievePortalInfo(message.PenInfo, tempClient, binding, session, message.Token);
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex, "Couldn't get PenInfo.");
                    }
                });

                // These assignments copy the parent item and its E2M data into the view model. The
                // body format is PlainText only for mfText and Html for every other format, and
                // the notification body counts as HTML only for mfHtml.
                message.Subject = parent.Subject;
                message.Details.Sender = mailE2M.e2K.sender;
                message.IsInbox = true;
                message.EntryId = parent.EntryID;
                message.OutlookId = parent.GetTorveliaItemId();
                message.Details.ContainsImBody = mailE2M.containsIMBody;
                message.Details.ImBody = mailE2M.imBody;
                message.Details.ImBodyFormat = mailE2M.imBodyFormat.ToString();
                message.Details.BodyFormat = mailE2M.msgFormat == EMail2Format.mfText ? MessageBodyFormatEnum.PlainText : MessageBodyFormatEnum.Html;
                message.NotificationBody = mailE2M.imBody;
                message.IsNotificationHtml = mailE2M.imBodyFormat == EMail2Format.mfHtml;

                // When no participants are present, the sender is added as the single FR:
                // participant.
                if (!message.Participants.Any())
                {
                    message.Participants.Add(new PelleMexParticipant { RecipientType = "FR:", EmailAddress = mailE2M.e2K.sender });
                }
                message.E2k = message.MakeE2k(mailE2M.retrievalStatus);
                message.RetrievalStatus = mailE2M.retrievalStatus.ToString();
                message.IsRetrieved = false;
                // The message guid comes from msgGUID first, then from e2K.mailGUID. TryParse
                // leaves Guid.Empty on failure, so a msgGUID that does not parse falls through to
                // mailGUID, and if both fail the guid stays default.
                if (message.MessageGuid == default(Guid))
                {
                    Guid.TryParse(mailE2M.msgGUID, out var msgGuid);
                    message.MessageGuid = msgGuid;
                }
                if (message.MessageGuid == default(Guid) && mailE2M.e2K != null)
                {
                    Guid.TryParse(mailE2M.e2K.mailGUID, out var msgGuid);
                    message.MessageGuid = msgGuid;
                }

                // Binds the view model to the parent item; RetrieveOnly and DoAction read the item
                // back later through GetMailItem.
                message.SetMailItem(parent);
                var cts = new CancellationTokenSource();
                var retriever = new MessageRetriever();

                // The progress page is pushed into the dialog, and the view model's close command
                // closes that dialog through the handler from BasicCommand.
                var progressForm = new PageDialog(message);
                var progressPage = new ProgressPage();
                var progressVm = new ProgressViewModel();
                var cs = new CancellationTokenSource();
                var token = cs.Token;
                progressPage.DataContext = progressVm;
                var closeCmd = new CloseCommand(true);
                closeCmd.CloseRequested += BasicCommand.CreateCloseHandler(progressForm);
                progressVm.CloseCommand = closeCmd;
                progressForm.SetOwnerToMainWindow();
                progressForm.ViewPanel.Push(progressPage, false);
                // We create delegate first so we can remove it once it's run.
                RoutedEventHandler loadedHandler = null;
                // The handler removes itself on the first Loaded. Pushing the progress page again
                // after a password prompt therefore does not start a second retrieval.
                loadedHandler = (s, e) =>
                {
                    progressPage.Loaded -= loadedHandler;

                    var progMsg = default(ProgressViewModel.ProgressMessage);

                    // Retrieval runs off the UI thread. Every change to the dialog goes back
                    // through the dialog's Dispatcher or the add-in Runner.
                    Task.Run(async () =>
                    {
                        try
                        {
                            progressForm.Dispatcher.Invoke(() =>
                            {
                                progMsg = progressVm.AddProgressMessage(SecMsgResources.Instance[SecMsgResourceKey.Pellemex.LOADING_MESSAGE]);
                            });

                            // A password already stored, encrypted, in the options is decrypted
                            // and used on the first try, so a known password is not asked for
                            // again.
                            char[] fyeoValue = null;
                            if (!string.IsNullOrEmpty(message.Options.FyeoUnlockPassword))
                            {
                                fyeoValue = CCryptoEngine.Decrypt(message.Options.FyeoUnlockPassword).ToCharArray();
                            }
                            var passwordRequired = false;
                            // passwordRequired is never set, so the loop ends only through a break
                            // or an exception. The breaks cover success, a cancelled password
                            // prompt, and a failure that needs no password.
                            while (!passwordRequired)
                            {
                                // On success the progress message is marked done and left visible
                                // for 200 ms before the dialog closes.
                                if (await RetrieveOnly(action, message, token, retriever, fyeoValue == null ? null : new string(fyeoValue)))
                                {
                                    progressForm.Dispatcher.Invoke(() => progMsg.IsDone = true);
                                    await Task.Delay(TimeSpan.FromMilliseconds(200));
                                    progressForm.Dispatcher.Invoke(() => progressForm.Close());
                                    // The reply and forward permissions are read again after
                                    // retrieval, from the options it filled in. A forbidden action
                                    // shows the disabled notice and calls HideMessageIfNeeded
                                    // instead of DoAction.
                                    if (!message.Options.AllowReply && (action == EMail2MsgType.reply || action == EMail2MsgType.replyAll))
                                    {
                                        ToolbarMessage.ShowOk(
                                            SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.REPLY_DISABLED.TEXT],
                                            SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.REPLY_DISABLED.TITLE]);
                                        MessageHiding.HideMessageIfNeeded(owner, message, null, false, false);
                                    }
                                    else
                                    {
                                        if (!message.Options.AllowForward && action == EMail2MsgType.forward)
                                        {
                                            ToolbarMessage.ShowOk(
                                                SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.FORWARD_DISABLED.TEXT],
                                                SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.FORWARD_DISABLED.TITLE]);
                                            MessageHiding.HideMessageIfNeeded(owner, message, null, false, false);
                                        }
                                        else
                                        {
                                            await DoAction(action, message);
                                        }
                                    }

                                    break;
                                }
                                // RetrieveOnly sets IsFYEO or IsConfidential when the server
                                // reports a restriction. Only then does the loop prompt for a
                                // password and try again; otherwise the dialog closes and nothing
                                // more happens.
                                if (message.Options.IsFYEO || message.Options.IsConfidential)
                                {
                                    // The password page is shown in the same dialog. The entered
                                    // password is stored encrypted in the options for the next
                                    // try.
                                    var confirmPasswordVm = await ConfirmFyeoPasswordIfNeeded(progressForm, token);
                                    message.Options.FyeoUnlockPassword = CCryptoEngine.Encrypt(confirmPasswordVm.ConfirmedPassword);
                                    // Cancel on the password page never sets ConfirmedPassword, so
                                    // an empty or missing value closes the dialog and ends the
                                    // loop.
                                    if (string.IsNullOrEmpty(confirmPasswordVm.ConfirmedPassword))
                                    {
                                        progressForm.Dispatcher.Invoke(() => progressForm.Close());
                                        break;
                                    }
                                    // The next pass retries with the new password, after the
                                    // progress page has been pushed back through the Runner.
                                    fyeoValue = confirmPasswordVm.ConfirmedPassword.ToCharArray();

                                    AddinModule.CurrentInstance.Runner.Run(() =>
                                    {
                                        progressForm.ViewPanel.Push(progressPage, false);
                                    });
                                }
                                else
                                {
                                    progressForm.Dispatcher.Invoke(() => progressForm.Close());
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception, including the server codes that RetrieveOnly
                            // rethrows, closes the dialog on the UI thread and shows a notice
                            // chosen from the server's error code.
                            this.logger.Error(ex);
                            progressForm.Dispatcher.Invoke(new System.Action(() =>
                            {
                                progressForm.Close();
                                // statusCode stays -1 when the exception is not a
                                // SecureMessagingServicesException or carries no code. A code that
                                // does not parse becomes 0. Both cases fall to the default problem
                                // notice.
                                var statusCode = -1;
                                if (ex is SecureMessagingServicesException servicesException)
                                {
                                    if (servicesException.Response != null && !string.IsNullOrEmpty(servicesException.Response.ErrorCode))
                                    {
                                        int.TryParse(servicesException.Response.ErrorCode, out statusCode);
                                    }
                                }
                                switch (statusCode)
                                {
                                    // Code 915 is handled as a recall: the message is marked
                                    // hidden and recalled, the parent item's body is replaced, and
                                    // the recall notice is shown.
                                    case 915:
                                        message.RetrievalStatus = Ee2mRetrievalStatus.rsHidden.ToString();
                                        message.IsRecalled = true;
                                        RecalledMessageHandler.ReplaceBody(parent, message);
                                        ToolbarMessage.ShowOk(
                                            SecMsgResources.Instance[SecMsgResourceKey.Message.MESSAGE_RECALLED_CONTENT],
                                            SecMsgResources.Instance[SecMsgResourceKey.Message.MESSAGE_RECALLED]);
                                        break;

                                    default:
                                        ToolbarMessage.ShowOk(
                                            SecMsgResources.Instance[SecMsgResourceKey.ViewMessage.PROBLEM.TEXT],
                                            SecMsgResources.Instance[SecMsgResourceKey.ViewMessage.PROBLEM.TITLE]);
                                        break;
                                }
                            }));
                        }
                    });

                };
                ((FrameworkElement)progressPage).Loaded += loadedHandler;
                // ShowDialog returns only when the dialog closes. The retrieval started from
                // Loaded runs while it is open, and the original action stays cancelled in the
                // caller.
                progressForm.ShowDialog();
            }

            /// <summary>
            /// Pushes a password page onto the dialog. It completes when the user confirms a
            /// matching, non-empty password or cancels. The page is built on the dialog's
            /// dispatcher, and the calling task waits on a ManualResetEventSlim that either command
            /// sets.
            /// </summary>
            private static async Task<FyeoConfirmPasswordVm> ConfirmFyeoPasswordIfNeeded(PageDialog pageDialog, CancellationToken token)
            {
                var fyeoConfirmVm = default(FyeoConfirmPasswordVm);
                var evt = new ManualResetEventSlim();
                pageDialog.Dispatcher.Invoke(() =>
                {
                    fyeoConfirmVm = new FyeoConfirmPasswordVm
                    {
                        ConfirmationMessage = SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.PASSWORD_REQUIRED.TEXT],
                        ConfirmationTitle = SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.PASSWORD_REQUIRED.TITLE],
                        ConfirmButtonCaption = SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.PASSWORD_REQUIRED.CONFIRM],
                        Password = "",
                        ConfirmPassword = ""
                    };
                    // Confirm keeps the page open on an empty password or a mismatch, setting the
                    // matching error flag. Only a valid entry copies Password into
                    // ConfirmedPassword, pops the page and releases the waiter.
                    fyeoConfirmVm.ConfirmCommand = new ActionCommand(() =>
                    {
                        FyeoConfirmPasswordVm x = fyeoConfirmVm;
                        if (x.Password.Length == 0)
                        {
                            x.ShowEmptyError = true;
                        }
                        else if (!x.IsMatch)
                        {
                            x.ShowError = true;
                        }
                        else
                        {
                            x.ConfirmedPassword = x.Password;
                            pageDialog.ViewPanel.Pop();
                            evt.Set();
                        }
                    });
                    // Cancel releases the waiter without setting ConfirmedPassword and without
                    // popping the page. The caller then closes the whole dialog.
                    fyeoConfirmVm.CancelCommand = new ActionCommand(() =>
                    {
                        fyeoConfirmVm.ConfirmPassword = null;
                        evt.Set();
                    });

                    var fyeoPage = new FyeoPasswordConfirmPage { DataContext = fyeoConfirmVm };

                    pageDialog.ViewPanel.Push(fyeoPage, false);
                });
                await evt.WaitHandle.AsTask();
                return fyeoConfirmVm;
            }

            /// <summary>
            /// Runs MessageRetriever for the message with the given password, then records the
            /// compose action and marks the item as replied or forwarded. It returns the
            /// retriever's result, or false when the server reports a restriction, and leaves it to
            /// the caller to decide whether to prompt for a password.
            /// </summary>
            private static async Task<bool> RetrieveOnly(EMail2MsgType action, SecureMessageViewModel message, CancellationToken token, MessageRetriever retriever, string password)
            {
                var success = false;
                try
                {
                    success = await retriever.RetrieveMessage(
                     message,
                     password,
                     token,
                     true,
                     true,
                     null);

                    // ComposeAction and the reply/forward mark are set whatever the retriever
                    // returned. ComposeActionRegistry turns the EMail2MsgType into the registry's
                    // compose action.
                    using (var cc = new CComContainer())
                    {
                        message.ComposeAction = action;
                        AddinModule.CurrentInstance.RetrievedMessages.MarkAsForwardReply(
                            message.GetMailItem(cc),
                            ComposeActionRegistry.ToComposeAction(action));
                    }
                }
                catch (SecureMessagingServicesException ex)
                {
                    // Codes 36, 37 and 38 mark the message as restricted and return false so that
                    // the caller asks for a password. Any other code, numeric or not, is rethrown to
                    // the caller.
                    switch (int.TryParse(ex.Response.ErrorCode, out var errorCode) ? errorCode : 0)
                    {
                        // A status that is already FYEO becomes RestrictedConfidential, and any
                        // other status becomes RestrictedOnly. Codes 38 and 37 then set IsFYEO,
                        // and 36 sets IsConfidential; either flag makes the caller prompt.
                        case 38:
                            if (message.Options.FYEOStatus == FyeoStatus.FYEO)
                            {
                                message.Options.FYEOStatus = FyeoStatus.RestrictedConfidential;
                            }
                            else
                            {
                                message.Options.FYEOStatus = FyeoStatus.RestrictedOnly;
                            }
                            message.Options.IsFYEO = true;
                            break;
                        case 36:
                            if (message.Options.FYEOStatus == FyeoStatus.FYEO)
                            {
                                message.Options.FYEOStatus = FyeoStatus.RestrictedConfidential;
                            }
                            else
                            {
                                message.Options.FYEOStatus = FyeoStatus.RestrictedOnly;
                            }
                            message.Options.IsConfidential = true;
                            break;
                        case 37:
                            if (message.Options.FYEOStatus == FyeoStatus.FYEO)
                            {
                                message.Options.FYEOStatus = FyeoStatus.RestrictedConfidential;
                            }
                            else
                            {
                                message.Options.FYEOStatus = FyeoStatus.RestrictedOnly;
                            }
                            message.Options.IsFYEO = true;
                            break;
                        default:
                            throw;
                    }
                    // Reached only from the three restriction codes, since every other code is
                    // rethrown.
                    return false;
                }
                return success;
            }

            /// <summary>
            /// Runs DoAction only when RetrieveOnly reports success, and returns that result in
            /// both cases.
            /// </summary>
            private static async Task<bool> RetrieveThenDoAction(EMail2MsgType action, SecureMessageViewModel message, CancellationToken token, MessageRetriever retriever, string password)
            {
                var success = await RetrieveOnly(action, message, token, retriever, password);

                if (success)
                {
                    await DoAction(action, message);
                }

                return success;
            }

            /// <summary>
            /// Recreates the user's reply, reply all or forward on the parent item through the
            /// add-in Runner, then displays it. The DisableReplyForward scope makes the events
            /// raised by Forward, Reply and ReplyAll return early, so the handlers neither cancel
            /// nor retrieve a second time.
            /// </summary>
            private static async Task DoAction(EMail2MsgType action, SecureMessageViewModel message)
            {
                await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    using (DisableReplyForward())
                    {
                        using (var cc = new CComContainer())
                        {
                            var parent = message.GetMailItem(cc);
                            MailItem item = null;
                            switch (action)
                            {
                                case EMail2MsgType.forward:
                                    item = cc.Add(parent.Forward());
                                    break;
                                case EMail2MsgType.reply:
                                    item = cc.Add(parent.Reply());
                                    break;
                                case EMail2MsgType.replyAll:
                                    item = cc.Add(parent.ReplyAll());
                                    break;
                                default:
                                    // For any other action type, nothing is created or displayed.
                                    return;
                            }

                            item.Display(Type.Missing);
                            // When HideMessageIfNeeded reports true, the parent item is saved
                            // after the new item has been displayed.
                            if (MessageHiding.HideMessageIfNeeded(null, message, null, false, false))
                            {
                                message.GetMailItem(cc).Save();
                            }
                        }
                    }
                });
            }

            /// <summary>
            /// Cancel is set to true just after the disable check, so every early return blocks
            /// Outlook's forward unless a later step clears it. The steps are, in order:
            /// TestMessage; retrieval and restart when the message is not loaded; a check that
            /// forwarding is enabled for the account; then Cancel false and, for the handling
            /// owner, MailItemReplyForwardHandler.
            /// </summary>
            private void MailItemEvents_Forward(object Forward, ref bool Cancel)
            {
                try
                {
                    OutlookTransaction.Start("FWD", "Mail:Forward");
                    AddinModule.CurrentInstance.RaiseUserInteraction();
                    // While DoAction's scope is active, the event is left uncancelled and
                    // unchecked.
                    if (disableReplyForward)
                    {
                        return;
                    }
                    Cancel = true;
                    if (Forward is MailItem)
                    {
                        this.LogEvent("Forward", (MailItem)Forward);
                    }
                    using (var cc = new CComContainer())
                    {
                        var item = GetCurrentItem(cc);
                        var testFirst = TestMessage(item,
                            msg => msg.Options.AllowForward
                                   && msg.IsRecalled == false
                                   && msg.IsExpired == false
                                   && msg.IsHidden() == false,
                            SecMsgResourceKey.ViewCompose.FORWARD_DISABLED.TITLE,
                            SecMsgResourceKey.ViewCompose.FORWARD_DISABLED.TEXT);

                        if (testFirst == false)
                        {
                            // Failed testing on message, may be supressing alert notifications
                            return;
                        }

                        // The message is secure but not loaded. The forward stays cancelled, and
                        // RetrieveAndRestartAction2 creates it again after retrieval.
                        if (testFirst == null)
                        {
                            try
                            {
                                RetrieveAndRestartAction2((MailItem)item, EMail2MsgType.forward);
                            }
                            catch (BindingException ex)
                            {
                                ToolbarMessage.ShowMessage(ex.Message, ex.Title, EMail2MsgBoxType.e2mOK);
                                Cancel = true;
                                return;
                            }
                            catch (Exception ex)
                            {
                                Cancel = true;
                                this.logger.Warn(ex, "Cancelling forward. Possibly clicking too soon.");
                                return;
                            }
                            return;
                        }

                        var mailItem = GetCurrentItem(cc);

                        // Items without E2M data or without e2K skip the account check and go
                        // straight on.
                        var currentItemE2M = COlState.GetE2MItem(mailItem);

                        if (currentItemE2M?.e2K != null)
                        {
                            var binding = SecureAccountBinding.FromMailItem(mailItem, Guid.Parse(currentItemE2M.e2K.penGuid));

                            // Forwarding needs ServiceSettings with ForwardMessage.Enabled set to
                            // true. A missing setting blocks the forward just as a false one does.
                            if (binding.ServiceSettings == null || binding.ServiceSettings.ForwardMessage?.Enabled != true)
                            {
                                ToolbarMessage.ShowOk(
                                    SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Permission.GuestsCantForward],
                                    SecMsgResources.Instance[SecMsgAddinResourceKey.Message.Permission.GuestsCantForward]
                                    );
                                Cancel = true;
                                return;
                            }
                        }

                        Cancel = false;

                        // The numeric id is handed unchanged to ComposeActionRegistry. The forward
                        // item from Outlook is passed as well, so its own secure state is checked.
                        if (_currentItem.Value != null && ShouldHandleEvent())
                            MailItemReplyForwardHandler(mailItem, 356, ref Cancel, Forward as _MailItem);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Event handler threw exception. Cannot allow action.");
                    EventError(ex);
                    Cancel = true;
                }
            }

            /// <summary>
            /// Follows the same steps as the Forward handler, but tests AllowReply and has no
            /// account check. The response item is logged only after TestMessage has passed.
            /// </summary>
            private void MailItemEvents_ReplyAll(object Response, ref bool Cancel)
            {
                try
                {
                    OutlookTransaction.Start("RPA", "MailItem:ReplyAll");
                    AddinModule.CurrentInstance.RaiseUserInteraction();
                    if (disableReplyForward)
                    {
                        return;
                    }
                    Cancel = true;

                    using (var cc = new CComContainer())
                    {

                        var item = GetCurrentItem(cc);
                        var testFirst = TestMessage(item,
                            msg => msg.Options.AllowReply
                                   && msg.IsRecalled == false
                                   && msg.IsExpired == false
                                   && msg.IsHidden() == false,
                            SecMsgResourceKey.ViewCompose.REPLY_DISABLED.TITLE,
                            SecMsgResourceKey.ViewCompose.REPLY_DISABLED.TEXT);

                        if (testFirst == false)
                        {
                            // Failed testing on message, may be supressing alert notifications
                            return;
                        }

                        if (testFirst == null)
                        {
                            try
                            {
                                RetrieveAndRestartAction2((MailItem)item, EMail2MsgType.replyAll);
                            }
                            catch (BindingException ex)
                            {
                                ToolbarMessage.ShowMessage(ex.Message, ex.Title, EMail2MsgBoxType.e2mOK);
                                Cancel = true;
                                return;
                            }
                            catch (Exception ex)
                            {
                                Cancel = true;
                                this.logger.Warn(ex, "Cancelling reply all. Possibly clicking too soon.");
                                return;
                            }
                            return;
                        }

                        Cancel = false;

                        var responseItem = Response as MailItem;
                        if (responseItem != null)
                            this.LogEvent("ReplyAll", responseItem);

                        this.logger.Info("MailItemEvents_ReplyAll ::: Reply All action occuring.");

                        // Unlike Forward, the handler is called without the response item; the
                        // numeric id goes unchanged to ComposeActionRegistry.
                        if (_currentItem.Value != null && ShouldHandleEvent())
                            MailItemReplyForwardHandler(item, 355, ref Cancel);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Event handler threw exception. Cannot allow action.");
                    EventError(ex);
                    Cancel = true;
                }
            }

            /// <summary>
            /// Returns true to let Outlook go ahead, and false to block, after showing a notice
            /// where one applies. It returns null when the item is secure but its message is not
            /// loaded, which tells the caller to retrieve first. condition holds the
            /// action-specific rule; titleKey and msgKey pick the notice shown when only that rule
            /// fails.
            /// </summary>
            private bool? TestMessage(_MailItem currentItem, Func<SecureMessageViewModel, bool> condition, string titleKey, string msgKey)
            {
                var currentKey = currentItem.GetTorveliaItemId();

                SecureMessageViewModel parentMsg = null;
                if (!string.IsNullOrEmpty(currentKey))
                {
                    // Among non-editing view models with this torvelia id that have a mail item,
                    // the first one is kept unless one connected to a view appears, which then
                    // wins. Example: matches A, B and C, with only B connected, give B; if C is
                    // connected too, C wins as the last one.
                    foreach (var msg in SecureMessageViewModel.All.Where(msg => msg.OutlookId == currentKey && msg.IsEditing == false))
                    {
                        if (msg.HasMailItem())
                        {
                            if (parentMsg == null)
                            {
                                parentMsg = msg;
                            }

                            if (msg.IsConnectedToView)
                            {
                                parentMsg = msg;
                            }
                        }
                    }
                }

                if (parentMsg == null)
                {
                    // Without a match on torvelia id, the add-in's retrieved messages are searched
                    // by entry id.
                    parentMsg = AddinModule.CurrentInstance.RetrievedMessages.GetMessageByEntryId(currentItem);

                    if (parentMsg != null)
                    {
                        logger.Info("Found parent message using entry id " + currentItem.EntryID + ", subject: " + parentMsg.Subject);
                    }
                    else
                    {
                        logger.Info("Didn't find parent message view model. Entry ID: " + currentItem?.EntryID + ", Torvelia ID: "
                                    + currentKey + ".");
                    }
                }
                else
                {
                    logger.Info("Found parent message with torvelia item id: " + currentKey + ", subject: " + parentMsg.Subject);
                }

                if (parentMsg != null)
                {
                    // The server cache can only add a recall here. A cached status other than
                    // Recalled leaves parentMsg as it was.
                    var cachedMsg = CheckCacheForRecallStatus(currentItem, parentMsg);
                    if (cachedMsg != null && cachedMsg.IsRecalled)
                    {
                        parentMsg.IsRecalled = true;
                    }
                }

                if (parentMsg != null)
                {
                    // A message that is not yet ready means the user acted before it loaded. The
                    // action is blocked, with the FYEO warning shown only for FYEO messages.
                    if (!parentMsg.IsReady)
                    {
                        if (parentMsg.Options.IsFYEO)
                        {
                            ToolbarMessage.ShowOk(
                                SecMsgResources.Instance["*" + SecMsgResourceKey.Pellemex.FYEO_WARNING],
                                SecMsgResources.Instance[SecMsgResourceKey.Pellemex.FYEO_LONG]);
                        }
                        // The parent indicates that user tried to act before the message was loaded, therefore we skip this event.
                        return false;
                    }
                    if (parentMsg.IsReady && parentMsg.IsSecure == false && parentMsg.IsGalvadex == false)
                    {
                        // The parent was not a secure message, so we can fire as usual
                        return true;
                    }

                    var binding = parentMsg?.Binding;
                    if (binding != null && binding.IsBlocked)
                    {
                        // We need to block any action when the activationStatus isn't allowed
                        logger.Info("Blocking action because activation.status != allowed.");
                        ToolbarMessage.ShowOk(
                            SecMsgResources.Instance[SecMsgAddinResourceKey.Composing.ProhibitedAction.Body],
                            SecMsgResources.Instance[SecMsgAddinResourceKey.Composing.ProhibitedAction.Title]);

                        return false;
                    }

                    // This lets the specific event handlers set some conditions for an action
                    if (!condition(parentMsg))
                    {
                        // The notices are tried in order: expired, recalled, then hidden, which
                        // returns null to start retrieval, and finally the generic notice from
                        // titleKey and msgKey. The expiry date fills {date} as abbreviated month,
                        // two-digit day, year and 12-hour time.
                        if (parentMsg.IsExpired)
                        {
                            logger.Info("Blocking action because message is expired.");
                            ToolbarMessage.ShowOk(
                                SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Message.MESSAGE_EXPIRED_CONTENT)
                                    .Replace("{date}", parentMsg.TrackingInfo.ExpiryDate.Value.ToString("MMM dd yyyy\\, h:mm tt")),
                                SecMsgResources.Instance[SecMsgResourceKey.Message.MESSAGE_EXPIRED]);
                        }
                        else if (parentMsg.IsRecalled)
                        {
                            logger.Info("Blocking action because message is recalled.");
                            ToolbarMessage.ShowOk(
                                SecMsgResources.Instance.GetString("*" + SecMsgResourceKey.Message.MESSAGE_RECALLED_CONTENT),
                                SecMsgResources.Instance[SecMsgResourceKey.Message.MESSAGE_RECALLED]);
                        }
                        else
                        {
                            var test = parentMsg.IsHidden();
                            if (test)
                            {
                                logger.Info("Mesage is hidden. Needs to be loaded.");
                                return null;
                            }
                            // It's not expired and it's not blocked due to invalid user status
                            logger.Info("Blocking action because message did not match action specific condition.");
                            ToolbarMessage.ShowOk(
                                SecMsgResources.Instance[msgKey],
                                SecMsgResources.Instance[titleKey]);
                        }

                        return false;
                    }
                }
                else if (currentItem.IsSecureMessage())
                {
                    logger.Debug("No parent view model found. Message contains signature. Message not retrieved.");
                    return null;
                }

                // Reached for items with no view model and no secure signature, and for matched
                // messages that pass every test.
                return true;
            }

            /// <summary>
            /// Looks up the message in the session client's cache by msgGUID, or by e2K.mailGUID
            /// when msgGUID does not parse. It returns a new view model marked recalled when the
            /// cached status is Recalled, and null when a cached entry has any other status. It
            /// returns the parentMsg passed in when there is no E2M data, no binding, no session,
            /// no parsable guid or no cached entry.
            /// </summary>
            private static SecureMessageViewModel CheckCacheForRecallStatus(_MailItem currentItem, SecureMessageViewModel parentMsg)
            {
                var e2mItem = COlState.GetE2MItem(currentItem);
                if (e2mItem != null)
                {
                    var binding = SecureAccountBinding.FromMailItem(currentItem, Guid.Parse(e2mItem.e2K.penGuid));
                    if (binding != null)
                    {
                        var session = SessionExtensions.GetSessionFromBinding(AddinModule.CurrentInstance.Sessions, binding);
                        if (session != null)
                        {
                            var client = session.GetClientSync();
                            // The || stops at the first guid that parses, so mailGUID is only
                            // tried when msgGUID fails.
                            if (Guid.TryParse(e2mItem.msgGUID, out var msgGuid) || Guid.TryParse(e2mItem.e2K.mailGUID, out msgGuid))
                            {
                                var msgCached = client.LookInCache(new GetMessage
                                {
                                    MessageGuid = msgGuid
                                });
                                if (msgCached != null)
                                {
                                    var status = MessageStatusEnum.Unknown;
                                    msgCached.Status.EnumTryParse(out status);
                                    parentMsg = new SecureMessageViewModel();
                                    parentMsg.TrackingInfo.StatusEnum = status;
                                    parentMsg.MessageGuid = msgCached.Guid;
                                    parentMsg.IsRecalled = status == MessageStatusEnum.Recalled;
                                    if (!parentMsg.IsRecalled)
                                    {
                                        parentMsg = null;
                                    }
                                }
                            }
                        }
                    }
                }

                return parentMsg;
            }

            /// <summary>
            /// Same steps as the ReplyAll handler, except that the response item is logged before
            /// the not-loaded check rather than after it.
            /// </summary>
            private void MailItemEvents_Reply(object Response, ref bool Cancel)
            {
                try
                {
                    OutlookTransaction.Start("RP", "MailItem:Reply");
                    AddinModule.CurrentInstance.RaiseUserInteraction();
                    if (disableReplyForward)
                    {
                        return;
                    }
                    Cancel = true;

                    using (var cc = new CComContainer())
                    {
                        var item = GetCurrentItem(cc);
                        var testFirst = TestMessage(item,
                            msg => msg.Options.AllowReply
                                   && msg.IsRecalled == false
                                   && msg.IsExpired == false
                                   && msg.IsHidden() == false,
                            SecMsgResourceKey.ViewCompose.REPLY_DISABLED.TITLE,
                            SecMsgResourceKey.ViewCompose.REPLY_DISABLED.TEXT);

                        if (testFirst == false)
                        {
                            // Failed testing on message, may be supressing alert notifications
                            return;
                        }

                        var responseItem = Response as MailItem;
                        if (responseItem != null)
                            this.LogEvent("Reply", responseItem);

                        if (testFirst == null)
                        {
                            try
                            {
                                RetrieveAndRestartAction2((MailItem)item, EMail2MsgType.reply);
                            }
                            catch (BindingException ex)
                            {
                                ToolbarMessage.ShowMessage(ex.Message, ex.Title, EMail2MsgBoxType.e2mOK);
                                Cancel = true;
                                return;
                            }
                            catch (Exception ex)
                            {
                                Cancel = true;
                                this.logger.Warn(ex, "Cancelling reply. Possibly clicking too soon.");
                                return;
                            }
                            return;
                        }

                        Cancel = false;

                        logger.Info("MailItemEvents_Reply ::: Reply action occuring.");

                        if (_currentItem.Value != null && ShouldHandleEvent())
                            MailItemReplyForwardHandler(item, 354, ref Cancel);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Event handler threw exception. Cannot allow action.");
                    EventError(ex);
                    Cancel = true;
                }
            }

            /// <summary>
            /// Shows the contact-support dialog with the full exception text. The handlers call it
            /// after logging, and then cancel the action.
            /// </summary>
            private static void EventError(Exception ex)
            {
                ToolbarErrors.ShowContactSupportDialog(
                           SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.GENERAL_ERROR.TITLE],
                           SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.GENERAL_ERROR.CONFIRM],
                           SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.GENERAL_ERROR.TEXT],
                           -1, "Error during mail item event.", ex.ToString());
            }

            /// <summary>
            /// Prefers the owner's CurrentViewModel. Otherwise it takes the first view model whose
            /// OutlookId equals the item's torvelia id, or null when none matches.
            /// </summary>
            private SecureMessageViewModel GetCurrentViewModel()
            {
                var currentViewModel = owner.CurrentViewModel;
                if (currentViewModel == null)
                {
                    using (var cc = new CComContainer())
                    {
                        var item = GetCurrentItem(cc);
                        var id = item.GetTorveliaItemId();
                        currentViewModel = SecureMessageViewModel.All.FirstOrDefault((v) => v.OutlookId == id);
                    }
                }
                return currentViewModel;
            }

            /// <summary>
            /// A save goes to SaveDraft only when the view model is editing, its mail item exists
            /// and ShouldHandleEvent agrees. In every other case Cancel is left as Outlook set it,
            /// and the reason is traced.
            /// </summary>
            private void MailItemEvents_Write(ref bool Cancel)
            {
                OutlookTransaction.Start("WR", "MailItem:Write");
                using (var cc = new CComContainer())
                {
                    var currentViewModel = GetCurrentViewModel();
                    var currentItem = (currentViewModel?.GetMailItem(cc) as MailItem);
                    if (currentItem != null && ShouldHandleEvent() && currentViewModel != null && currentViewModel.IsEditing)
                    {
                        SaveDraft(currentItem, currentViewModel, ref Cancel);
                    }
                    else
                    {
                        logger.Trace(
                            $"Not saving draft. (mailitem != null) = {currentItem != null}, (message != null) = {currentViewModel != null}, message.IsEditing {currentViewModel?.IsEditing}.");
                    }
                }
            }

            /// <summary>
            /// Uploads an editing secure message through SaveToWeb. Cancel is set to false first,
            /// so each check that returns early lets Outlook save. Only an exception sets it to
            /// true, which stops Outlook's save.
            /// </summary>
            private void SaveDraft(MailItem mailItem, SecureMessageViewModel message, ref bool cancel)
            {
                if (disableSaveDraft == true)
                    return;

                this.logger.Trace("ItemEvents.SaveDraft :: called!");

                try
                {
                    var currentItem = mailItem;
                    cancel = false;
                    if (!COlState.email2Loaded)
                        return;
                    using (new CComContainer())
                    {
                        // Outlook reports an unset SentOn or ReceivedTime as a date in the year
                        // 4501, beyond a hundred years from now. When both dates are earlier than
                        // that, the item has been sent or received and is not a draft.
                        if (currentItem.SentOn < DateTime.Now.AddYears(100))
                            if (currentItem.ReceivedTime < DateTime.Now.AddYears(100))
                                return;

                        if (message.IsNotificationSent)
                        {
                            this.logger.Debug("Ignoring message for SaveDraft becuase it has already been sent.");
                            return;
                        }
                        // Messages that are not secure are left to Outlook's own save.
                        if (!message.IsSecure)
                            return;

                        message.SaveToWeb(currentItem);
                    }

                }
                catch (Exception ex)
                {
                    cancel = true;
                    this.logger.Info(ex, "OlItemEvents.SaveDraft");
                }
            }

            /// <summary>
            /// A Close on an item that is being deleted is let through and clears DeletingEntryId.
            /// For a Galvadex message, the first Close is cancelled and replaced by
            /// Close(olDiscard), with its guid recorded in ClosingMessages. When Close comes again
            /// for that guid, the entry is removed and the message goes to SaveDraft like any other
            /// matched message.
            /// </summary>
            private void MailItemEvents_Close(ref bool Cancel)
            {
                OutlookTransaction.Start("CLS", "MailItem:Close");
                AddinModule.CurrentInstance.RaiseUserInteraction();
                if (_currentItem.Value != null)
                {
                    using (var cc = new CComContainer())
                    {
                        try
                        {
                            var item = _currentItem.GetCopy(cc);

                            if (item.EntryID == DeletingEntryId)
                            {
                                logger.Info("Message being closed is being deleted. Ignoring event so delete will work. EntryID=" + DeletingEntryId + ".");
                                DeletingEntryId = null;

                                SecureMessagingClient.RemovePreCreateMessageTaskIfIsRunning();
                                return;
                            }

                            SecureMessageViewModel e2mmsg = null;

                            string searchKey = item.GetTorveliaItemId();

                            e2mmsg = SecureMessageViewModel.All.Where(m => m.OutlookId == searchKey).FirstOrDefault();

                            if (e2mmsg != null && e2mmsg.IsGalvadex)
                            {
                                // Example: the first Close for guid G adds G, cancels and
                                // discards. A second Close for G finds it, removes it and falls
                                // through to SaveDraft, so a third Close would start the cycle
                                // over.
                                if (ClosingMessages.Contains(e2mmsg.MessageGuid) == false)
                                {
                                    ClosingMessages.Add(e2mmsg.MessageGuid);

                                    Cancel = true;
                                    item.Close(OlInspectorClose.olDiscard);
                                    return;
                                }
                                else
                                {
                                    ClosingMessages.Remove(e2mmsg.MessageGuid);
                                }
                            }

                            if (e2mmsg != null)
                                SaveDraft(item, e2mmsg, ref Cancel);
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged, and Cancel keeps whatever value it had at the
                            // moment of the failure.
                            logger.Error(ex, "Close handler didn't work. Skipping.");
                        }
                    }
                }
            }

            /// <summary>
            /// For a mail item where the parent or the response item is secure, marks a secure
            /// parent as replied or forwarded. It then starts the add-in's own compose flow through
            /// Composing.DoAction, with the action pushed onto ComposeActionRegistry under this
            /// owner's attach point. Cancel is forced to false when the email2 state is not loaded
            /// or the item is not a mail item, and set to true on any exception.
            /// </summary>
            private void MailItemReplyForwardHandler(object olItem, int iButtonId, ref bool Cancel, _MailItem olForward = null)
            {
                var name = this.owner.AttachedTo.ToString();

                this.logger.Info($"MailItemReplyForwardHandler called :: btnID '{iButtonId}', attachedTo '{name}'");
                try
                {

                    if (!COlState.email2Loaded)
                    {
                        Cancel = false;
                        return;
                    }

                    // Security warnings are off for the rest of the method. The finally block
                    // turns them back on along every path, including the early returns.
                    COlState.DisableSecWarning();

                    if (olItem == null || !(olItem is _MailItem))
                    {
                        logger.Info("olItem is null so exiting.");
                        Cancel = false;
                        return;
                    }

                    var parentIsSecure = ((_MailItem)olItem).IsSecureMessage();
                    var forwardIsSecure = olForward.IsSecureMessage();

                    if (forwardIsSecure || parentIsSecure)
                    {
                        logger.Info("Creating new E2M because either parent item, or forward/reply item contain an E2K signature. "
                                    + ((forwardIsSecure && parentIsSecure) ? "Both parent and forward/reply item are secure." :
                                   forwardIsSecure ? "Only Forward/Reply is secure." : "Only parent is secure."));
                        if (parentIsSecure)
                        {
                            AddinModule.CurrentInstance.RetrievedMessages.MarkAsForwardReply((_MailItem)olItem, ComposeActionRegistry.ButtonIdToComposeAction(iButtonId));
                        }

                        Composing.DoAction(
                            ComposeActionRegistry.Push(iButtonId, name), null, null, null);
                    }
                }
                catch (Exception ex)
                {
                    Cancel = true;
                    this.logger.Info(ex, "MailItemReplyForwardHandler::" + name);
                }
                finally
                {
                    COlState.EnableSecWarning();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Detaches the handlers on explicit disposal. A second call finds handlers null and does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Handlers are released only when disposing is true; a call from the finalizer touches
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.handlers != null)
            {
                if (disposing)
                    Detach();
            }
        }

        /// <summary>
        /// Passes isFinal on to the handlers. Handlers must be attached, since a null handlers
        /// field makes this call throw.
        /// </summary>
        public void DisposeMailItem(bool isFinal)
        {
            this.handlers.DisposeMailItem(isFinal);
        }
    }
}
