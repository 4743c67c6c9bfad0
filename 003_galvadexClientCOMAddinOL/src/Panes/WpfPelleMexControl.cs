/*
 * Hosts a WPF `ReadingPelleMex` element inside a WinForms `UserControl` through an `ElementHost`,
 * and acts as the secure-message side pane of an Outlook explorer or inspector. When the selection
 * changes, `ContinueSelectionChange` builds a fresh `SecureMessageViewModel` through
 * `ResetViewModel` and reads X-headers and stored item data to find the portal and message GUID.
 * It also handles registration confirmation mails and pending compose actions before handing off
 * to the main `ConfigureDS`. That method either sets up a compose view (draft, new, reply,
 * forward) or starts a background retrieval of a received message. Errors from all these paths are
 * passed to `ConfigureDS(Exception)`, which moves to the UI thread and dispatches by exception
 * type to the error handler. The pane width follows the view model's `State` through
 * `UpdateWidth`; `CurrentViewModel` is the shared state that every reset replaces, and the current
 * Outlook item is held in an `RcwHolder`.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using AddinExpress.Extensions;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Commands;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Views.PelleMexViews;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.Client.COMAddin.OL.Implementation.Bindings;
using galvadex.Client.COMAddin.OL.Implementation.PelleMex;
using galvadex.Client.COMAddin.OL.Implementation.Drafts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Messaging;
using galvadex.Client.COMAddin.OL.ViewModels;
using NLog;
using galvadex.client.OL.OutlookToolbar.Wpf;
using static System.Windows.Media.Color;
using Action = System.Action;
using Exception = System.Exception;

namespace galvadex.Client.COMAddin.OL.Panes
{
    /// <summary>
    /// Implements three pane interfaces, so explorer and inspector hosts drive it only through the
    /// public members below: selection changes, inline responses, refresh requests, width updates
    /// and disposal.
    /// </summary>
    public class WpfPelleMexControl : UserControl, IPelleMexFormImpl, IExplorerPelleMexForm, IPelleMexForm
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static counter shared by every instance in the process. It is incremented only when a
        /// selection change arrives while Outlook has no active window and the mail item is not
        /// null. The call that raises it to 1 starts the wait-and-retry loop. Every later call sees
        /// 2 or more and returns. The shown code never decrements it, so only one such wait is ever
        /// scheduled.
        /// </summary>
        private static long loads = 0;

        /// <summary>
        /// The WPF view inside the element host. `DisposeResources` sets it to null before it
        /// unsubscribes and disposes the view.
        /// </summary>
        private ReadingPelleMex readingPelleMexControl;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost WpfPelleMexElementHost;

        /// <summary>
        /// `parentType` is stored in `RightPanelParentType`. It later decides the explorer or
        /// inspector behaviour in `IsInExplorerWindow`, `CustomizeRibbonButtons` and
        /// `CloseExplorerPelleMexIfDraftPopOut`. `parent` is exposed unchanged as
        /// `OutlookHostObject`.
        /// </summary>
        public WpfPelleMexControl(PelleMexParentType parentType, object parent)
        {
            PerformanceLogging pl = new PerformanceLogging();
            OutlookHostObject = parent;
            RightPanelParentType = parentType;
            PerformanceLogging plInitilizeComponent = new PerformanceLogging();
            InitializeComponent();
            plInitilizeComponent.WriteLog(new MethodsPerformanceLogModel { MethodName = "InitializeComponent", MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });

            // The WPF child can only be attached after `InitializeComponent` has created the host.
            // The field keeps a typed reference, so later code does not have to cast `Child`
            // again.
            WpfPelleMexElementHost.Child = new ReadingPelleMex();
            readingPelleMexControl = WpfPelleMexElementHost.Child as ReadingPelleMex;

            // The handler is subscribed before the first `AssignDataContext` call. If that call
            // changes `DataContext`, the connect and disconnect bookkeeping already runs for it.
            readingPelleMexControl.DataContextChanged += ReadingPelleMexControl_DataContextChanged;

            // The slip object from the view serves as the initial data context until
            // `ResetViewModel` assigns a real view model.
            var slip = readingPelleMexControl.GetSlip();
            readingPelleMexControl.AssignDataContext(slip);

            readingPelleMexControl.PelleMexStateChanged += ReadingPelleMexControl_PelleMexStateChanged;

            // These are the starting dimensions only. `UpdateWidth` later sets the width from the
            // view model state and copies the height from the parent.
            Width = 254;
            Height = 500;
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Keeps `IsConnectedToView` true on exactly the view model that is currently bound to this
        /// view. The previous view model is flagged as disconnected before the new one is flagged
        /// as connected. Each newly attached view model also gets a fresh `ReportAnErrorCommand`.
        /// </summary>
        private void ReadingPelleMexControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PerformanceLogging pl = new PerformanceLogging();
            var wpfSlip = sender as ReadingPelleMex;
            logger.Debug("PelleMex DataContext changed. Now subject is {0}.", wpfSlip?.DataContext == null ? "null" : ((SecureMessageViewModel)wpfSlip.DataContext).Subject);

            var oldViewModel = e.OldValue as SecureMessageViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.IsConnectedToView = false;
            }
            var newViewModel = e.NewValue as SecureMessageViewModel;
            if (newViewModel != null)
            {
                newViewModel.IsConnectedToView = true;
                newViewModel.ReportAnErrorCommand = new ReportAnErrorCommand();
            }
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// The WPF view reports state changes here, so the pane resizes whenever the view switches
        /// between states such as minimized, open and hidden.
        /// </summary>
        private void ReadingPelleMexControl_PelleMexStateChanged(object sender, PelleMexStateChangedArgs e)
        {
            PerformanceLogging pl = new PerformanceLogging();
            UpdateWidth(e.State);
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Replaces `CurrentViewModel` with a new view model created by `PelleMexVMFactory` and
        /// returns it. The previous state is carried over: if the old model was `Minimized`, the
        /// new one starts `Minimized` unless `mailItem` is null. A null item forces `NonSecure` and
        /// `IsReady`. If the old model was in reading mode, its GUID leaves `RetrievedMessages`,
        /// and its mail item is released only after the view has been rebound to the new model.
        /// </summary>
        public SecureMessageViewModel ResetViewModel(_MailItem mailItem)
        {
            PerformanceLogging pl = new PerformanceLogging();
            logger.Trace("WpfPelleMexControl :: ResetViewModel 1");
            var oldState = CurrentViewModel?.State;
            logger.Trace("WpfPelleMexControl :: ResetViewModel 2");
            SecureMessageViewModel oldStateModel = null;
            // Only a reading view model is remembered for cleanup. For a composing model, neither
            // its retrieved-message entry nor its mail item is touched here.
            if (CurrentViewModel?.IsReading ?? false)
            {
                if (CurrentViewModel != null) AddinModule.CurrentInstance.RetrievedMessages.Remove(CurrentViewModel.MessageGuid);
                oldStateModel = CurrentViewModel;
                logger.Trace("WpfPelleMexControl :: ResetViewModel 3");
            }
            CurrentViewModel = PelleMexVMFactory.Create(this, false);
            logger.Trace("WpfPelleMexControl :: ResetViewModel 4");
            // `DeferChanges` is set before `SetMailItem` and the state copy, so these first
            // assignments happen while the model defers its change handling.
            CurrentViewModel.DeferChanges = true;
            if (mailItem != null)
            {
                CurrentViewModel.SetMailItem(mailItem);
                logger.Trace("WpfPelleMexControl :: ResetViewModel 5");
            }

            // `oldState` is null only when there was no previous view model. In that case the
            // factory's default state is kept.
            CurrentViewModel.State = oldState ?? CurrentViewModel.State;
            // Listeners can read the new model through the `Message` property at this point,
            // before the view itself is rebound on the next step.
            MessageChanged.RaiseEvent(this, EventArgs.Empty);
            logger.Trace("WpfPelleMexControl :: ResetViewModel 6");

            readingPelleMexControl.AssignDataContext(CurrentViewModel);

            if (oldStateModel != null)
            {
                oldStateModel.DisposeMailItem();
                logger.Trace("WpfPelleMexControl :: ResetViewModel 7");
            }
            logger.Trace("WpfPelleMexControl :: ResetViewModel 8");
            // This matches `SetBlankMode`. It runs after the data context switch, so the view sees
            // the `NonSecure` state change and the pane can collapse through
            // `PelleMexStateChanged`.
            if (mailItem == null)
            {
                CurrentViewModel.State = PelleMexState.NonSecure;
                CurrentViewModel.IsReady = true;
                logger.Trace("WpfPelleMexControl :: ResetViewModel 9");
            }
            // If an Outlook transaction is active on this thread, its data is pointed at the new
            // model, so later work in the same transaction uses it.
            var transaction = OutlookTransaction.GetCurrentTransaction();
            if (transaction != null)
            {
                transaction.Data.ViewModel = CurrentViewModel;
                logger.Trace("WpfPelleMexControl :: ResetViewModel 10");
            }
            logger.Trace("WpfPelleMexControl :: ResetViewModel 11");

            CurrentViewModel.IsExplorer = IsInExplorerWindow;
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
            return CurrentViewModel;

        }

        /// <summary>
        /// `MessageChanged` is raised by `ResetViewModel` on every view model swap. `FullRefresh`
        /// is raised by `RefreshSelectedItem`, and the host is expected to reload the given item.
        /// </summary>
        public event EventHandler<EventArgs> MessageChanged;
        public event EventHandler<FullRefreshEventArgs> FullRefresh;
        public event EventHandler AfterRefresh;

        /// <summary>
        /// Runs before each selection switch through `PreSelectionChange`. If the active item's
        /// handlers decide the message must be hidden, its mail item is saved inside a
        /// `CComContainer` scope. Then all open registration forms are closed. Exceptions raised
        /// inside the try block are swallowed, so the selection change continues even if saving or
        /// closing fails.
        /// </summary>
        public void LeaveMessage()
        {
            PerformanceLogging pl = new PerformanceLogging();
            var secureMessageViewModel = CurrentViewModel;
            if (secureMessageViewModel != null)
            {
                var activeItemEvents = CMailItemEventHandlerCollection.Instance.ActiveItem;
                try
                {
                    if (activeItemEvents.HideMessageIfNeeded(secureMessageViewModel))
                    {
                        using (var cc = new CComContainer())
                        {
                            var mi = secureMessageViewModel.GetMailItem(cc);
                            mi?.Save();
                        }
                    }
                    RegistrationForm.CloseAll();
                }
                catch
                {
                    // ignored
                }
            }
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Public entry point for a normal selection change. It always rebuilds the view model and
        /// lets the content pane be looked up from the active window.
        /// </summary>
        public void ContinueSelectionChange(_MailItem mailItem, CancellationToken token)
        {
            PerformanceLogging pl = new PerformanceLogging();
            ContinueSelectionChange(mailItem, token, true, null);
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        private bool IsInExplorerWindow => RightPanelParentType == PelleMexParentType.Explorer;

        private bool IsInInspectorWindow => RightPanelParentType == PelleMexParentType.Inspector;
        
        /// <summary>
        /// Same flow as `ContinueSelectionChange`, but it keeps the existing `CurrentViewModel`, so
        /// its state and bindings survive. The content and bottom panes are still cleared and
        /// configured.
        /// </summary>
        public void ContinueSelectionChangeWithoutTReset(_MailItem mailItem, CancellationToken token)
        {
            PerformanceLogging pl = new PerformanceLogging();
            ContinueSelectionChange(mailItem, token, false, null);
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Core selection handler with three outcomes. A null item gives blank mode. An item
        /// without a pen GUID, or one carrying the X-Secure-Message-Action header, takes the
        /// compose and registration branch. Every other item takes the read branch, which resolves
        /// an account binding and calls `ConfigureDS`. Authentication and startup waits call this
        /// method again with the same token, reset flag and content pane.
        /// </summary>
        private async void ContinueSelectionChange(_MailItem mailItem, CancellationToken token, bool resetViewModel, MessageContentPaneForm contentPane)
        {
            PerformanceLogging pl = new PerformanceLogging();
            logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - Starting");
            MessageContentPaneForm bottomPane = null;
            object activeWindow = null;
            // `activeWindow` is added to the container, and the panes are looked up from it while
            // the container is still alive. The panes themselves are kept after the block ends.
            using (var cc = new CComContainer())
            {
                activeWindow = cc.Add(AddinModule.CurrentInstance.outlookApp.ActiveWindow());
                if (logger.IsTraceEnabled) logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - ActiveWindow: {0}", JsonConvert.SerializeObject(activeWindow));
                // A null active window happens while Outlook is starting. The first such call with
                // a real item polls once per second, for up to 20 seconds, in a background task.
                // When a window appears, it calls this method again with the same arguments. A
                // null item returns before the counter is touched, so it does not use up the
                // single retry.
                if (activeWindow == null)
                {
                    if (mailItem == null)
                    {
                        logger.Info("mailItem is null. Exiting.");
                        return;
                    }
                    logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - before increment");
                    if (Interlocked.Increment(ref loads) != 1)
                    {
                        logger.Info("Outlook is starting up. This is an extraneous SelectionChange event. Exiting.");
                        return;
                    }
                    logger.Info("ActiveWindow is null, delaying SelectionChange.");
                    AddinModule.CurrentInstance.Runner.RunTaskInBackground(async mi =>
                    {
                        logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - Running task in background");
                        var w = new Stopwatch();
                        w.Start();
                        bool started = false;
                        // `Elapsed` is checked before each one-second delay, so there are about 20
                        // attempts, and the last check can come slightly after the 20 second mark.
                        while (!started && w.Elapsed < TimeSpan.FromSeconds(20)) 
                        {
                            logger.Trace("{0}", $"WpfPelleMexControl :: ContinueSelectionChange - In While loop Elapsed: {w.Elapsed.TotalMilliseconds}");
                            await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(1));
                            // The window check and the re-entry into `ContinueSelectionChange` go
                            // through the add-in's `Runner` rather than running directly on the
                            // background task. `started` stops the loop after the first success.
                            await AddinModule.CurrentInstance.Runner.Run(() =>
                                {
                                    logger.Trace($"WpfPelleMexControl :: ContinueSelectionChange - Creating CComContainer before");
                                    using (var container = new CComContainer())
                                    {
                                        logger.Trace($"WpfPelleMexControl :: ContinueSelectionChange - Creating CComContainer after");
                                        activeWindow = container.Add(AddinModule.CurrentInstance.outlookApp.ActiveWindow());
                                        if (activeWindow != null)
                                        {
                                            logger.Info($"ActiveWindow is no longer null after {w.Elapsed:g} wait.");
                                            ContinueSelectionChange(mi, token, resetViewModel, contentPane);
                                            started = true;
                                        }
                                        logger.Info($"Waiting for ActiveWindow after {w.Elapsed:g} wait.");
                                    }
                                }
                            );
                        }
                        if (!started)
                        {
                            logger.Error("Timed out waiting for ActiveWindow not to be null...");
                            return;
                        }
                    }, mailItem);
                    return;
                }
                // A content pane passed in by a re-entry, for example after authentication, takes
                // precedence over the one found from the active window.
                contentPane = contentPane ?? AddinModule.CurrentInstance.GetContentPane(activeWindow);
                bottomPane = AddinModule.CurrentInstance.GetBottomContentPane(activeWindow);
                logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - before disposing");
            }
            logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - After disposing");

            logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - 1");
            // `PreSelectionChange` runs before the reset, so `LeaveMessage` still works on the
            // outgoing message's view model.
            PreSelectionChange();

            logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - 2");
            // With `resetViewModel` false, the old view model stays bound and the content pane is
            // not given a new model. The clear steps below still run.
            if (resetViewModel)
            {
                ResetViewModel(mailItem);
                contentPane?.SetMessageViewModel(CurrentViewModel);
            }

            logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - 3");
            // The content pane is cleared after it received the new model. The bottom pane gets
            // the model first and is cleared after that.
            if (contentPane != null)
            {
                contentPane.Clear();
            }
            logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - 4");

            if (bottomPane != null)
            {
                bottomPane.SetMessageViewModel(CurrentViewModel);
                bottomPane.Clear();
            }

            logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - 5");
            // Header rows and non-mail selections arrive with a null item. The panes have already
            // been reset above, and only the blank state remains to be set.
            if (mailItem == null)
            {
                SetBlankMode();
                logger.Info("User selected a header/non-mailitem.");
                return;
            }

            logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - 6");
            // Without an active item handler there is nowhere to attach the view model. The method
            // logs the item and model as JSON and stops, leaving the model not ready.
            if (CMailItemEventHandlerCollection.Instance?.ActiveItem == null)
            {
                logger.Error($"WpfPelleMexControl :: ContinueSelectionChange - ActiveItem is null. MailItem = {JsonConvert.SerializeObject(mailItem)}\n\n, CurrentViewModel = {JsonConvert.SerializeObject(CurrentViewModel)}");
                return;
            }
            // The active item's handlers keep the same view model, so later item events and
            // `LeaveMessage` act on the model shown in the pane.
            CMailItemEventHandlerCollection.Instance.ActiveItem.CurrentViewModel = CurrentViewModel;

            logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - 6.1");
            // `isBasic` is used later on the read path: `!isBasic` becomes the third argument of
            // `SecureAccountBinding.FromMailItem`.
            CurrentViewModel.ExtractXHeaders(mailItem, out var isBasic);

            logger.Trace("WpfPelleMexControl :: ContinueSelectionChange - 6.2");
            // This can replace `PenInfo` with one that has only `PenGuid` and
            // `PortalUserServiceGuid`. The missing email address then sends the check below to the
            // stored item data.
            SetPropertiesFromXHeaders(mailItem);

            logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 7");
            // An inline response has already been configured by `DoInline`, so this handler stops
            // after the X-header step.
            if (CMailItemEventHandlerCollection.IsInlineResponse)
            {
                logger.Debug("SelectionChange handler cancelled : PelleMex was configured in InlineResponse open event.");
                return;
            }

            logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 8");
            // If `PenInfo` is null, the first test is already true. If any one of the portal GUID,
            // account email or user service GUID is missing, the values are filled from the stored
            // item data instead.
            if (CurrentViewModel.PenInfo?.PenGuid == null ||
                CurrentViewModel.PenInfo?.AccountEmailAddress == null ||
                CurrentViewModel.PenInfo?.PortalUserServiceGuid == Guid.Empty)
            {
                GetPortalFromE2mItem(mailItem);
            }
            logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 9");

            // `Message` is `CurrentViewModel`. The presence of this header alone marks the item as
            // a message being created, whatever its pen GUID.
            var isNewMessage = Message.XHeaders.ContainsKey("X-Secure-Message-Action");

            // The compose and registration branch. This block always ends in a return, so the read
            // path below runs only for items with a pen GUID and without the action header.
            if (CurrentViewModel.PenInfo?.PenGuid == null || isNewMessage)
            {
                logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 10");
                logger.Trace("Looking for registration confirmation key.");
                // A non-null key means the selected mail is a registration confirmation. The
                // binding is then looked up by both portal GUID and portal user.
                var confirmationKey = RegistrationNotifications.FindRegistrationConfirmationKey(mailItem);
                if (confirmationKey != null)
                {
                    logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 11");
                    var b = SecureAccountBinding.All
                        .FirstOrDefault(b2 =>
                            b2.PortalGuid == confirmationKey.PortalGuid &&
                            b2.PortalUser == confirmationKey.PortalUser);
                    try
                    {
                        // No binding exists for this account yet. A new one is built from the mail
                        // item, given the portal user from the key and the SecureMail URL from the
                        // directory, and saved. It is made the default only when there is no
                        // default, and the ribbon is refreshed afterwards.
                        if (b == null)
                        {
                            logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 12");
                            logger.Info("Selected a registration confirmation message for a user that currently doesn't have a binding. Creating one.");
                            b = SecureAccountBinding.FromMailItem(mailItem, confirmationKey.PortalGuid, true);
                            b.PortalUser = confirmationKey.PortalUser;
                            // The portal lookup blocks without the UI context. The binding is
                            // saved only after its base URL is filled, and it becomes the default
                            // only when no default exists yet.
                            var (_, portalInfo) = SecMsg.ClientLib.Extensions.TaskExtensions.Sync(() => DirectoryClient.Instance.GetPortalInformation(confirmationKey.PortalGuid, CancellationToken.None, true));
                            b.BaseUrl = portalInfo.Urls[SecureMessaging.API.ServiceModel.Enumerations.ServiceUrlType.SecureMail];
                            SecureAccountBinding.Add(b);
                            if (SecureAccountBinding.Default == null)
                            {
                                SecureAccountBinding.MakeDefault(b);
                            }
                            logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 13");
                            SecureAccountBinding.Save();
                            AddinModule.CurrentInstance.LoadPenIconsAndActivateRibbonButtons();
                        }
                        // An existing binding with no base URL gets the SecureMail URL from the
                        // same directory lookup and is saved again.
                        if (b.BaseUrl == null)
                        {
                            logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 14");
                            var (_, portalInfo) = SecMsg.ClientLib.Extensions.TaskExtensions.Sync(() => DirectoryClient.Instance.GetPortalInformation(confirmationKey.PortalGuid, CancellationToken.None, true));
                            b.BaseUrl = portalInfo.Urls[SecureMessaging.API.ServiceModel.Enumerations.ServiceUrlType.SecureMail];
                            SecureAccountBinding.Save();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Cannot get portal information for registration confirmation.");
                        ConfigureDS(ex);
                        return;
                    }
                    // A binding that is not yet activated is confirmed with the key. The returned
                    // binding replaces `b` and is saved, and the completion dialog shows the
                    // portal's service name. Whether this succeeds or fails, the flow continues to
                    // the compose action logic below.
                    if (!b.IsActivated)
                    {
                        try
                        {
                            logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 15");
                            b = SecMsg.ClientLib.Extensions.TaskExtensions.Sync(() => SecureAccountRegistration.ConfirmRegistration(confirmationKey));
                            SecureAccountBinding.Save();
                            var (_, portal) = SecMsg.ClientLib.Extensions.TaskExtensions.Sync(() => DirectoryClient.Instance.GetPortalInformation(b.PortalGuid, CancellationToken.None, false));
                            SecureAccountRegistration.ShowRegistrationComplete(contentPane, portal.ServiceName, b.PortalUser);
                        }
                        catch (Exception ex)
                        {
                            logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 16");
                            var err = ex.GetInnerExceptions().ToList().TakeFirst<SecureMessagingServicesException>();
                            // The first `SecureMessagingServicesException` inside the error tree
                            // is checked. Code "800" is converted into a `BindingException` with
                            // code 800 that carries the confirmation key. Any other error is
                            // passed on unchanged.
                            if (err?.Response?.ErrorCode == "800")
                            {
                                ConfigureDS(new BindingException(b, 800, "Registration confirmation token expired.")
                                {
                                    RegistraionConfirmationKey = confirmationKey
                                });
                            }
                            else
                            {
                                ConfigureDS(ex);
                            }
                        }
                    }
                }
                logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 17");
                SecureAccountBinding binding;
                // `Pop` takes the pending compose action and its binding out of the registry. An
                // item that is being composed but has no pending action counts as `New`. When
                // there is no action and no composing, the item gets blank mode.
                var composeAction = ComposeActionRegistry.Pop(out binding);
                logger.Trace(string.Format("ComposeAction: {0}.", composeAction));
                var isComposing = mailItem.IsComposing();
                logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 18");
                if (composeAction == ComposeAction.None && isComposing)
                {
                    composeAction = ComposeAction.New;
                }
                if (composeAction == ComposeAction.None)
                {
                    logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 19");
                    logger.Info("Can't find portal.");
                    SetBlankMode();
                    return;
                }
                logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 20");
                // A new message, or any action when the collapse preference is on, calls
                // `SetEditing()`, then sets `IsEditing` to whether the item is composing, then
                // hides the pane. Other actions call `SetEditing(true)`.
                if (composeAction == ComposeAction.New || AddinModule.Preferences.CollapseDeliveryOptionsWhenCreatingNewBasic)
                {
                    logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 21");
                    CurrentViewModel.SetEditing();
                    CurrentViewModel.IsEditing = isComposing;
                    CurrentViewModel.SetHidden();
                }
                else
                {
                    logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 22");
                    CurrentViewModel.SetEditing(true);
                }

                // Secure compose needs an account. The binding popped from the registry is used
                // first, then the binding flagged `IsDefault`.
                if (composeAction == ComposeAction.NewSecure)
                {
                    logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 23");
                    binding = binding ?? SecureAccountBinding.All.FirstOrDefault(b => b.IsDefault);
                    // There is no usable binding. If no account is activated at all, the
                    // authentication UI runs. Afterwards, if a default binding exists, `NewSecure`
                    // is pushed again with its key and `ConfigureDS` runs through the `Runner`. If
                    // activated accounts exist but none is the default, an error is shown and the
                    // item is closed with `olDiscard`.
                    if (binding == null)
                    {
                        logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 24");
                        if (!SecureAccountBinding.Activated.Any())
                        {
                            logger.Trace("No secure accounts at all, proceeding to auth-ui.");
                            AddinModule.CurrentInstance.AuthUiStopwatch.Restart();
                            AccountAuthentication.AuthenticateUser(CurrentViewModel, null, token, contentPane)
                                .ContinueWith(t =>
                                {
                                    logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 25");
                                    var b1 = SecureAccountBinding.Default;
                                    if (b1 != null)
                                    {
                                        logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 26");
                                        ComposeActionRegistry.Push(ComposeAction.NewSecure, b1.GetKey());
                                        AddinModule.CurrentInstance.Runner.Run(() =>
                                        {
                                            using (var cc = new CComContainer())
                                            {
                                                var mi = CurrentViewModel.GetMailItem(cc);
                                                ConfigureDS(mi, CurrentViewModel, null, null,
                                                    composeAction.ToEAction(), token);
                                            }
                                        });
                                    }
                                });
                        }
                        else
                        {
                            logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 27");
                            ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.NoDefaultAccount], SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.GENERAL_ERROR.TITLE]);
                            mailItem.Close(OlInspectorClose.olDiscard);
                            logger.Info("No account selected as default. Cancelling new secure.");
                        }
                        // Both cases without a binding end here, so the `ConfigureDS` call below
                        // never runs with a null binding.
                        return;
                    }
                    // A blocked account stops secure compose: the error is shown and the new item
                    // is closed with `olDiscard`.
                    if (binding.IsBlocked)
                    {
                        logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 28");
                        ToolbarMessage.ShowOk(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.AccountBlocked], SecMsgResources.Instance[SecMsgResourceKey.ViewCompose.GENERAL_ERROR.TITLE]);
                        mailItem.Close(OlInspectorClose.olDiscard);
                        logger.Info("Default account is blocked. Cancelling new secure.");
                        return;
                    }
                    logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 29");
                    // The `PenInfo` is built from the binding. Format "D" gives the hyphenated
                    // 36-character GUID form, the same form that `Guid.Parse` reads on the read
                    // path.
                    var penInfo = new PenInformation
                    {
                        PenGuid = binding.PortalGuid.ToString("D"),
                        PortalUserServiceGuid = binding.PortalUserServiceGuid,
                        AccountEmailAddress = binding.PortalUser
                    };
                    logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 30");
                    CurrentViewModel.Binding = binding;
                    CurrentViewModel.PenInfo = penInfo;
                    CurrentViewModel.SetEditing(true);
                }

                // `ConfigureDS` rethrows `OperationCanceledException` when the token is cancelled,
                // which happens when the user has moved to another message. Here that is only
                // logged.
                try
                {
                    ConfigureDS(mailItem, CurrentViewModel, null, null, composeAction.ToEAction(), token);
                }
                catch (OperationCanceledException)
                {
                    logger.Info("Cancelled: User switched messages.");
                }

                return;
            }
            try
            {
                logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 31");
                // `PenGuid` is not null here, because the branch above handles the null case.
                // `!isBasic` from the X-header step decides the third argument. `PortalUser` is
                // filled from `PenInfo` when the binding has none.
                var binding = SecureAccountBinding.FromMailItem(mailItem, Guid.Parse(CurrentViewModel.PenInfo?.PenGuid), !isBasic);
                CurrentViewModel.Binding = binding;
                if (string.IsNullOrEmpty(binding.PortalUser))
                {
                    binding.PortalUser = CurrentViewModel.PenInfo?.AccountEmailAddress;
                }
                logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 32");
                // The binding is not activated yet. A shared sent item switches to the binding
                // that `SharedSentItems` found and continues reading. Otherwise authentication
                // runs. On success the method runs again through the `Runner`, with a reset and
                // the same content pane. On failure the `BindingUserCancelled` error is shown. In
                // that case this call returns straight away.
                if (!binding.IsActivated)
                {
                    CurrentViewModel.SetReading();
                    if (SharedSentItems.TryAsSharedItem(CurrentViewModel))
                    {
                        logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 33");
                        binding = CurrentViewModel.PenInfo.Binding as SecureAccountBinding;
                        Message.Details.IsSharedSentItemsEnabled = true;
                        logger.Info("Loading shared sent item.");
                    }
                    else
                    {
                        logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 34");
                        AddinModule.CurrentInstance.AuthUiStopwatch.Restart();
                        AccountAuthentication
                            .AuthenticateUser(CurrentViewModel, null, token, contentPane)
                            .ContinueWith(t =>
                            {
                                if (t.Result)
                                {
                                    logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 35");
                                    using (var cc = new CComContainer())
                                    {
                                        var mi = CurrentViewModel.GetMailItem(cc);
                                        AddinModule.CurrentInstance.Runner.Run((Action<_MailItem>)(mi1 =>
                                            {
                                                ContinueSelectionChange(mi1, token, true, contentPane);
                                            }),
                                            mi);
                                    }
                                }
                                else
                                {
                                    logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 36");
                                    AddinModule.CurrentInstance.Runner.Run((Action)(() =>
                                    {
                                        // The error code is formatted into the response status
                                        // string because `ConfigureDS(Exception)` reads it back
                                        // with `int.TryParse` before passing it to the error
                                        // handler.
                                        ConfigureDS(new SecureMessagingServicesException(new ServiceStack.ResponseStatus(string.Format("{0}", ToolbarErrorCodes.BindingUserCancelled))));
                                    }));
                                }
                            });
                        return;
                    }
                }

                logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 37");
                // Portal information is loaded in a background task added to `PendingTasks`. It is
                // not awaited here, so `ConfigureDS` starts reading in parallel.
                var session = SessionExtensions.GetSessionFromBinding(AddinModule.CurrentInstance.Sessions, binding);
                logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 38");
                CurrentViewModel.PendingTasks.Add(Task.Run(async () =>
                {
                    var secureMessagingClient = await session.GetClient();
                    await PortalInformationRetriever.RetrievePortalInfo(CurrentViewModel.PenInfo, secureMessagingClient, binding, session, token);
                }));
                logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 39");
                ConfigureDS(mailItem, CurrentViewModel, null, null, EInspectorAction.iaReadMail, token);
            }
            catch (SecureMessagingClientException scex)
            {
                logger.Info(scex, "Connection to server problem.");
                ConfigureDS(scex);
            }
            catch (MessageRetrieverException mre)
            {
                if (mre.ErrorCode == ToolbarErrorCodes.ServiceOutdated)
                {
                    logger.Info(mre, "Service outdated cannot load message.");
                    ConfigureDS(mre);
                }
                else
                {
                    logger.Error(mre, "Unexpected Toolbar error.");
                }
            }
            catch (BindingException bex)
            {
                // The selection token is attached so that the error handling for the binding
                // failure can refer to this selection.
                bex.SelectionToken = token;
                ConfigureDS(bex);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Cannot continue selection change due to unexpected error.");
            }
            finally
            {
                logger.Info("Exiting ContinueSelectionChange");
            }
            logger.Trace("WpfPelleMexControl::ContinueSelectionChange - 40 - THE END");
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Fills gaps in `PenInfo` from the stored item data. A missing `PenInfo` or pen GUID is
        /// replaced with the stored pen GUID and owner email. An existing pen GUID without an email
        /// only gets the owner email. The stored mail GUID, if it parses, becomes `MessageGuid`.
        /// </summary>
        private void GetPortalFromE2mItem(_MailItem mailItem)
        {
            PerformanceLogging pl = new PerformanceLogging();
            var e2mItem = COlState.GetE2MItem(mailItem, true);
            if (e2mItem != null)
            {
                if (CurrentViewModel.PenInfo?.PenGuid == null)
                {
                    var penGuid = e2mItem.e2K?.penGuid;
                    if (penGuid != null)
                    {
                        CurrentViewModel.PenInfo = new PenInformation()
                        {
                            PenGuid = penGuid,
                            AccountEmailAddress = e2mItem.ownerEmail
                        };
                    }
                }
                else if (CurrentViewModel.PenInfo.AccountEmailAddress == null)
                {
                    CurrentViewModel.PenInfo.AccountEmailAddress = e2mItem.ownerEmail;
                }

                if (Guid.TryParse(e2mItem.e2K.mailGUID, out var mailGuid))
                {
                    CurrentViewModel.MessageGuid = mailGuid;
                }
            }
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Applies the X-headers already extracted into the view model: message id, portal id and
        /// pre-create task id. For the portal, one binding with that portal GUID is taken directly.
        /// When there are several, for example one per Outlook account, the one whose account entry
        /// ID matches the item's current user wins. If none matches, `PortalUserServiceGuid`
        /// becomes `Guid.Empty`, which later triggers the stored item data lookup.
        /// </summary>
        private void SetPropertiesFromXHeaders(_MailItem mailItem)
        {
            PerformanceLogging pl = new PerformanceLogging();
            if (CurrentViewModel.XHeaders.ContainsKey("X-Secure-Message-Id") && Guid.TryParse(CurrentViewModel.XHeaders["X-Secure-Message-Id"], out var messageGuid))
            {
                CurrentViewModel.MessageGuid = messageGuid;
            }
            if (CurrentViewModel.XHeaders.ContainsKey("X-Secure-Message-PortalId"))
            {
                if (Guid.TryParse(CurrentViewModel.XHeaders["X-Secure-Message-PortalId"], out var portalGuid))
                {
                    var bindings = SecureAccountBinding.All.Where(b => b.PortalGuid == portalGuid).ToList();
                    SecureAccountBinding binding = bindings.FirstOrDefault();
                    if (bindings.Count > 1)
                    {
                        var entryId = mailItem.GetCurrentUserEntryId();
                        binding = bindings
                            .FirstOrDefault(b => b.OutlookAccountEntryId == entryId);
                    }

                    // This replaces any existing `PenInfo` completely, so an email address set
                    // earlier is dropped.
                    CurrentViewModel.PenInfo = new PenInformation()
                    {
                        PenGuid = CurrentViewModel.XHeaders["X-Secure-Message-PortalId"],
                        PortalUserServiceGuid = binding?.PortalUserServiceGuid ?? Guid.Empty
                    };
                }
            }

            if (CurrentViewModel.XHeaders.ContainsKey("X-Secure-Message-PreCreateTaskId"))
            {
                CurrentViewModel.PreCreateTaskId = CurrentViewModel.XHeaders["X-Secure-Message-PreCreateTaskId"];
            }

            // Every X-header is logged as key=value, one per line, whenever at least one is
            // present.
            if (CurrentViewModel.XHeaders.Any())
            {
                logger.Info($"Message has X-Headers:\r\n{string.Join("\n", CurrentViewModel.XHeaders.Select(hdr => hdr.Key + "=" + hdr.Value))}\r\n");
            }
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Same end state that `ResetViewModel` sets for a null item. The state change makes
        /// `UpdateWidth` shrink the pane through the view's state event.
        /// </summary>
        private void SetBlankMode()
        {
            CurrentViewModel.State = PelleMexState.NonSecure;
            CurrentViewModel.IsReady = true;
        }

        /// <summary>
        /// Runs before each selection switch: it reports user activity to the add-in, then finishes
        /// work on the outgoing message through `LeaveMessage`.
        /// </summary>
        private void PreSelectionChange()
        {
            PerformanceLogging pl = new PerformanceLogging();
            AddinModule.CurrentInstance.RaiseUserInteraction();
            LeaveMessage();

            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }
        
        public void ConfigureDSasE1M()
        {
            CurrentViewModel.SetHidden();
        }

        public void CompleteConfigEditingPane()
        {
        }

        /// <summary>
        /// Replaced only by `ResetViewModel` and set to null by `DisposeResources`. Most methods
        /// assume it is not null once the control has been set up.
        /// </summary>
        private SecureMessageViewModel CurrentViewModel { get; set; }

        /// <summary>
        /// Passed to `MessageComposer` as its error callback. It routes composer failures through
        /// the `Runner` to `ConfigureDS(Exception)`.
        /// </summary>
        private void HandleErrorInMainThread(Exception ex)
        {
            AddinModule.CurrentInstance.Runner.Run(() =>
            {
                ConfigureDS(ex);
            });
        }

        #region Main configure method

        /// <summary>
        /// Main setup for one item. A null item hides the pane. DLP-marked items get an icon and
        /// stop there. Otherwise the action is resolved from the registry or the item, and the
        /// message GUID is recorded on the item's handlers. The editing mode is then set. Composing
        /// items go to `MessageComposer`. Received items get their binding checked and are
        /// retrieved in the background. Cancellation is rethrown, and other errors are shown with
        /// `ConfigureDS(Exception)`.
        /// </summary>
        public void ConfigureDS(_MailItem mailItem, SecureMessageViewModel message, Action<_MailItem> retryAction, CE2mItem e2mItem, EInspectorAction eAction, CancellationToken token, int preCreateMsgId = -1)
        {
            PerformanceLogging pl = new PerformanceLogging();
            if (logger.IsTraceEnabled) logger.Trace(string.Format("WpfPelleMexControl :: ConfigureDS - Input parameters: messageGuid = {0}, eAction = {1}, preCreateMsgId = {2}, Is mailItem null = {3}, Is e2mItem null = {4}", message.MessageGuid, eAction, preCreateMsgId, mailItem == null, e2mItem == null));
            SecureAccountBinding binding = null;
            try
            {
                // The first configuration marks the add-in UI as ready. The flag is set here and
                // nowhere else in this class.
                if (!AddinModule.IsUiReady)
                {
                    AddinModule.IsUiReady = true;
                }

                // Callers may pass no view model. A new one is built around `mailItem` through an
                // `RcwHolder`, but it is not made `CurrentViewModel`.
                if (message == null)
                {
                    message = PelleMexVMFactory.Create(this, false);
                    var mailItemHolder = RcwHolderFactory.Create<_MailItem>();
                    mailItemHolder.SetValue(mailItem);
                    message.SetItem<RcwHolder<_MailItem>, _MailItem>(mailItemHolder);
                }

                token.ThrowIfCancellationRequested();

                logger.Trace("Starting to configure D/S using V6 implementation.");
                // `mailItem as MailItem` gives null for other `_MailItem` implementations, which
                // clears the remembered current item.
                SetCurrentItem(mailItem as MailItem);

                if (mailItem == null)
                {
                    logger.Info("Not a secure message. Configuring as non-secure then exiting.");
                    ConfigureDSasE1M();
                    return;
                }
                
                // If any of the three DLP marker properties is set, the message is only marked as
                // DLP and ready. If the view defines the "app-outlook" resource, it is drawn as
                // the pen icon with a fixed foreground colour. No retrieval takes place.
                if (message.SecureTide != null || message.CiscoDlp != null || message.MsForefront != null)
                {
                    message.IsDlp = true;

                    // Check for alternative resource
                    object secureDrawingImage = null;
                    if ((secureDrawingImage = readingPelleMexControl.TryFindResource("app-outlook")) != null)
                    {
                        var secureBrushSource = new DrawingImageBrushConverter()
                        {
                            // Assign the DLP variant
                            Foreground = new System.Windows.Media.SolidColorBrush(FromArgb(0xff, 0x82, 0x82, 0x84))
                        };
                        message.PenInfo.Icon = secureBrushSource.Convert(secureDrawingImage as ImageSource, typeof(ImageSource), null, CultureInfo.CurrentUICulture) as ImageSource;
                    }
                    message.IsReady = true;

                    return;
                }

                SecureAccountBinding b;
                // A pending registry action overrides the caller's `eAction` only when a binding
                // came with it. An unknown action is then taken from the mail item.
                var ca = ComposeActionRegistry.Pop(out b);
                if (b != null)
                {
                    eAction = ca.ToEAction();
                    binding = b;
                }
                if (eAction == EInspectorAction.iaUnknown)
                {
                    eAction = mailItem.GetAction();
                }

                // This first guess from the item is overwritten by the `SetEditing` or
                // `SetReading` calls below, and the branch at the `try` block reads the result of
                // those calls.
                message.IsEditing = mailItem.IsComposing();

                var entryId = mailItem.EntryID;
                var sActivationGUID = message.PenInfo?.ActivationGuid?.ToString();

                // When `ShouldConfigureDS` says no, the pane is closed through a reset with a null
                // item, and the item's handlers get the empty GUID string.
                if (!ShouldConfigureDS(mailItem, e2mItem, eAction, sActivationGUID))
                {
                    ClosePelleMex();
                    CMailItemEventHandlerCollection.Instance.SetMessageGuid(mailItem, Guid.Empty.ToString());
                    return;
                }

                // The GUID recorded on the item comes from the first available source: the view
                // model's own GUID in "D" format, then the stored msgGUID, then the stored mail
                // GUID (only for read and outbox actions), and finally the empty GUID string.
                if (message.MessageGuid != Guid.Empty)
                {
                    CMailItemEventHandlerCollection.Instance.SetMessageGuid(mailItem, message.MessageGuid.ToString("D"));
                }
                else if (e2mItem != null && (eAction == EInspectorAction.iaReadMail || eAction == EInspectorAction.iaOutbox))
                {
                    var mailGuid = !string.IsNullOrEmpty(e2mItem.msgGUID) ? e2mItem.msgGUID :
                        e2mItem.e2K != null ? e2mItem.e2K.mailGUID : "";
                    CMailItemEventHandlerCollection.Instance.SetMessageGuid(mailItem, mailGuid);
                }
                else
                {
                    CMailItemEventHandlerCollection.Instance.SetMessageGuid(mailItem, Guid.Empty.ToString());
                }
                token.ThrowIfCancellationRequested();

                logger.Info("Action: {0}, ActivationGUID: {1}, e2mItem: {2}", eAction, sActivationGUID, e2mItem == null ? "null" : "not null");

                // Security warnings stay disabled until the background continuation further down
                // turns them back on on the UI thread. A cancelled token skips that step.
                COlState.DisableSecWarning();
                var sMapiFolderStoreID = GetMapiFolder().StoreID;

                logger.Debug("Starting background thread to update the D/S.");

                if (eAction == EInspectorAction.iaUnknown)
                {
                    eAction = mailItem.GetAction();
                }

                // Mapping of actions to modes. Forward, new secure, reply, reply-all and unknown
                // call `SetEditing(true)`, or `SetEditing(null)` when the preference hides the
                // pane for basic messages. New basic mail calls `SetEditing(false)` or
                // `SetEditing(null)`. Any other action is reading, with `IsInbox` taken from the
                // stored item.
                if (new[] { EInspectorAction.iaForwardMail, EInspectorAction.iaNewE2M, EInspectorAction.iaReplayMail, EInspectorAction.iaReplyAllMail, EInspectorAction.iaUnknown }.Contains(eAction))
                {
                    if (!AddinModule.Preferences.HidePelleMexWhenCreatingBasicMessages)
                        message.SetEditing(true);
                    else
                        message.SetEditing(null);
                }
                else if (eAction == EInspectorAction.iaNewMail)
                {
                    if (AddinModule.Preferences.HidePelleMexWhenCreatingBasicMessages)
                        message.SetEditing(null);
                    else
                        message.SetEditing(false);
                }
                else
                {
                    message.SetReading();
                    if (e2mItem != null)
                    {
                        message.IsInbox = e2mItem.isInbox;
                    }
                }

                try
                {
                    // Compose path. It always returns after the composer setup, so no retrieval
                    // runs for messages being written.
                    if (message.IsEditing)
                    {
                        var composer = new MessageComposer();
                        // If the same message is being edited both in the explorer and in a
                        // pop-out inspector, the explorer's pane is hidden.
                        CloseExplorerPelleMexIfDraftPopOut();
                        // The parent message of a reply or forward is taken and cleared in one
                        // step. If the action is still unknown, the registry is asked again, then
                        // the parent's own compose action.
                        var parentMessage = AddinModule.CurrentInstance.RetrievedMessages.GetAndClearForwardReplyMessage();
                        if (parentMessage != null && eAction == EInspectorAction.iaUnknown)
                        {
                            eAction = ComposeActionRegistry.Pop(out binding).ToEAction();
                            if (eAction == EInspectorAction.iaUnknown)
                            {
                                eAction = parentMessage.GetComposeAction().ToEAction();
                            }
                        }
                        using (var sbCC = new CComContainer())
                        {
                            // Without a parent view model the reply or forward is treated as a new
                            // basic mail. With the hide preference, `CurrentViewModel`, rather
                            // than the `message` argument, is hidden and set to editing.
                            if (parentMessage == null && eAction != EInspectorAction.iaNewE2M && eAction != EInspectorAction.iaNewE2M)
                            {
                                logger.Info("Message is a reply/forward/replyall but there's no parent vm. Assuming we're replying/forwarding a basic message.");
                                eAction = EInspectorAction.iaNewMail;
                                if (AddinModule.Preferences.HidePelleMexWhenCreatingBasicMessages)
                                {
                                    CurrentViewModel.SetHidden();
                                    CurrentViewModel.SetEditing();
                                }
                            }
                            bool handled = false;
                            var torveliaId = mailItem.GetTorveliaItemId();
                            // A draft is recognised either by its Torvelia item ID in the draft
                            // cache or by a draft key stored on the message. When `SetupDraft`
                            // reports that it handled the item, the new, reply and forward setup
                            // below is skipped.
                            if (AddinModule.CurrentInstance.DraftCache.TryGet(torveliaId, out SecureMessageDraftInfo remembered) || DraftKey.IsDraft(message))
                            {
                                if (remembered != null)
                                {
                                    logger.Info("Found " + torveliaId + " in draft cache.");
                                }
                                else
                                {
                                    logger.Info("Found draft key property in message.");
                                }

                                handled = composer.SetupDraft(message, mailItem, e => HandleErrorInMainThread(e), false);
                            }
                            if (!handled)
                            {
                                // New basic mail. Before the switch-to-secure command runs, the
                                // hook checks for a default account. Without one, it runs the
                                // secure new-message setup on the view model's mail item and
                                // returns false. With one, it returns true.
                                if (eAction == EInspectorAction.iaNewMail)
                                {
                                    _ = composer.SetupNewBasic(mailItem, message, e => HandleErrorInMainThread(e));

                                    // Execute register before we send.
                                    ((SwitchToSecureCommand)message.SwitchSecureCommand).BeforeExecuteAsynFunc += async () =>
                                    {
                                        if (SecureAccountBinding.Default == null)
                                        {
                                            using (var cc = new CComContainer())
                                            {
                                                var mi = message.GetMailItem(cc);
                                                await Task.WhenAll(composer.SetupNew(mi, null, message, e => HandleErrorInMainThread(e))).ConfigureAwait(false);
                                            }
                                            return false;
                                        }
                                        return true;
                                    };
                                }
                                else
                                {
                                    var cachedParentMessagesWithSameTorveliaId = CMailItemEventHandlerCollection.Instance.FindEventHandlers(parentMessage)
                                        .ToList();
                                    if (cachedParentMessagesWithSameTorveliaId.Count == 1)
                                    {
                                        var cachedParentMessage = cachedParentMessagesWithSameTorveliaId.First();
                                    }
                                    // The binding comes from the message itself, then from the
                                    // parent message, then from the registry binding popped above.
                                    message.Binding = message.Binding ?? parentMessage?.Binding ?? binding;
                                    if (eAction == EInspectorAction.iaReplyAllMail)
                                    {
                                        composer.SetupReplyAll(mailItem, e2mItem, message, parentMessage);
                                        CustomizeRibbonButtons(message.Binding);
                                    }

                                    else if (eAction == EInspectorAction.iaReplayMail)
                                    {
                                        composer.SetupReply(mailItem, e2mItem, message, parentMessage);
                                        CustomizeRibbonButtons(message.Binding);
                                    }
                                    else if (eAction == EInspectorAction.iaForwardMail)
                                    {
                                        composer.SetupForward(mailItem, e2mItem, message, parentMessage);
                                        CustomizeRibbonButtons(message.Binding);
                                    }
                                    else if (eAction == EInspectorAction.iaNewE2M)
                                    {
                                        // After the new secure setup, `React` runs its callback
                                        // when `PenInfo` changes. The callback starts pre-creation
                                        // once a `PenInfo` exists, copies its binding, applies the
                                        // upload limit texts and ribbon settings, and sets the
                                        // product-type tracking info.
                                        composer.SetupNew(mailItem, e2mItem, message, e => HandleErrorInMainThread(e));
                                        message.React(() => message.PenInfo, () =>
                                        {
                                            if (message.PenInfo != null)
                                            {
                                                composer.StartPreCreateWithLogin(message, MessageActionEnum.SendSecureMessage);
                                            }

                                            message.Binding = message.PenInfo?.Binding;
                                            message.SetUploadLimitTexts(Configuration.MaxUpload5GB);
                                            AddinModule.CurrentInstance.CustomizeInspectorRibbonButtonsAccordingServiceSettings(message.Binding);
                                            ProductTypeUtils.SetMessageTrackingInfoMethodAndHeaderTitleBasedOnMessageProductType(message);
                                        });
                                        CustomizeRibbonButtons(message.Binding);
                                    }
                                }
                            }
                        }

                        return;
                    }

                    // Read path. If there is stored item data and `PenInfo` is missing or basic,
                    // the binding is derived from the stored pen GUID. A missing binding gives the
                    // pre-activation error, an unregistered one gives pending registration, and a
                    // registered but not activated one gives pre-activation again.
                    var retriever = new MessageRetriever();
                    if (e2mItem != null && (message.PenInfo == null || message.PenInfo.IsBasic))
                    {
                        binding = SecureAccountBinding.FromMailItem(mailItem, Guid.Parse(e2mItem.e2K.penGuid), getOwnerFromMailItem: true);

                        if (binding == null)
                        {
                            throw new MessageRetrieverException(ToolbarErrorCodes.CannotRetrievePreActivation);
                        }
                        if (!binding.IsRegistered)
                        {
                            throw new MessageRetrieverException(ToolbarErrorCodes.CannotRetrievePendingRegistration);
                        }
                        if (binding.IsRegistered && !binding.IsActivated)
                        {
                            throw new MessageRetrieverException(ToolbarErrorCodes.CannotRetrievePreActivation);
                        }

                        // The checked binding is turned into the view model's `PenInfo`. Otherwise
                        // the binding already attached to `PenInfo` is used.
                        message.PenInfo = binding.ToViewModel();
                    }
                    else if (message.PenInfo?.Binding != null)
                    {
                        binding = (SecureAccountBinding)message.PenInfo.Binding;
                    }

                    message.Subject = mailItem.Subject;
                    // Fallback order for the GUID: the existing GUID, then the stored msgGUID,
                    // then the stored mail GUID. A failed `TryParse` leaves `Guid.Empty`, so the
                    // next source is tried.
                    if (e2mItem != null && message.MessageGuid == Guid.Empty)
                    {
                        Guid.TryParse(e2mItem.msgGUID, out var messageGuid);
                        message.MessageGuid = messageGuid;
                    }

                    if (e2mItem != null && message.MessageGuid == Guid.Empty && e2mItem.e2K != null)
                    {
                        Guid.TryParse(e2mItem.e2K.mailGUID, out var messageGuid);
                        message.MessageGuid = messageGuid;
                    }

                    retriever.CheckMessageHeader(message, null, token);
                    // With both pen GUID and account email known, retrieval needs the stored item
                    // data, which is loaded here if the caller passed none. If it is still null,
                    // no background task is started.
                    if (message.PenInfo?.PenGuid != null && message.PenInfo?.AccountEmailAddress != null)
                    {
                        e2mItem = e2mItem ?? COlState.GetE2MItem(mailItem, false);
                        if (e2mItem != null)
                        {
                            // The background task copies sender, IM body, body format and
                            // retrieval status from the stored item data, but only when no sender
                            // is set yet. It attaches the mail item through the `Runner` if the
                            // model has none. Then it retrieves the message inside the current
                            // Outlook transaction.
                            AddinModule.CurrentInstance.Runner.RunBackgroundTask((Action<_MailItem>)(mi => SecMsg.ClientLib.Extensions.TaskExtensions.Sync<bool>(async () =>
                                                                                {
                                                                                    try
                                                                                    {
                                                                                        if (message.Details.Sender == null)
                                                                                        {
                                                                                            message.Details.Sender = e2mItem.e2K.sender;
                                                                                            message.Details.ContainsImBody = e2mItem.containsIMBody;
                                                                                            message.Details.ImBody = e2mItem.imBody;
                                                                                            message.Details.ImBodyFormat = e2mItem.imBodyFormat.ToString();
                                                                                            // Only the text format maps to `Text`. Every other
                                                                                            // stored format is treated as `Html`.
                                                                                            message.Details.BodyFormat = e2mItem.msgFormat == EMail2Format.mfText
                                                                                                ? MessageBodyFormatEnum.Text
                                                                                                : MessageBodyFormatEnum.Html;

                                                                                            message.RetrievalStatus = e2mItem.retrievalStatus.ToString();
                                                                                            // Both the "retrieved" and the "hidden" statuses
                                                                                            // count as already retrieved.
                                                                                            message.IsRetrieved =
                                                                                                e2mItem.retrievalStatus == Ee2mRetrievalStatus.rsRetrieved ||
                                                                                                e2mItem.retrievalStatus == Ee2mRetrievalStatus.rsHidden;
                                                                                        }

                                                                                        if (!message.HasMailItem())
                                                                                        {
                                                                                            await AddinModule.CurrentInstance.Runner.Run((Action<_MailItem>)(ms =>
                                                                                            {
                                                                                                message.SetMailItem(ms);
                                                                                            }), mailItem);
                                                                                        }
                                                                                        // The transaction is read before `Task.Run` and
                                                                                        // restored with `Continue` inside it, as
                                                                                        // `RefreshSelectedItem` also does, so the retrieval
                                                                                        // runs inside the caller's transaction.
                                                                                        var transaction = OutlookTransaction.GetCurrentTransaction();
                                                                                        await Task.Run(async () =>
                                                                                        {
                                                                                            OutlookTransaction.Continue(transaction);
                                                                                            await retriever.RetrieveMessage(message, null, token, false, true, null);
                                                                                        }, token);
                                                                                    }
                                                                                    catch (OperationCanceledException)
                                                                                    {
                                                                                        logger.Info("Cancelled: User switched messages.");
                                                                                    }
                                                                                    catch (Exception ex)
                                                                                    {
                                                                                        // Nested exceptions are flattened. Cancellation is
                                                                                        // only logged. A `RetryConfigureException` runs
                                                                                        // `retryAction` again with the mail item through the
                                                                                        // `Runner`. Any other error shows the first
                                                                                        // flattened exception.
                                                                                        var innerExceptions = ex.GetInnerExceptions().ToList();
                                                                                        var caEx = innerExceptions.GetFirst<OperationCanceledException>();
                                                                                        var retryEx = innerExceptions.GetFirst<RetryConfigureException>();
                                                                                        var firstNon = innerExceptions.FirstOrDefault();
                                                                                        if (caEx != null)
                                                                                        {
                                                                                            logger.Info("Action cancelled by user.");
                                                                                        }
                                                                                        else if (retryEx != null)
                                                                                        {
                                                                                            logger.Info("Retrying load of pellemex (probably activation).");
                                                                                            AddinModule.CurrentInstance.Runner.Run(retryAction, mi);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            logger.Error(firstNon, "ConfigureDS in WpfPelleMexControl stopped due to an exception. Calling error handler.");
                                                                                            ConfigureDS(firstNon);
                                                                                        }
                                                                                    }
                                                                                    return true;
                                                                                })), mailItem)
                                                                                .ContinueWith(t =>
                                                                                {
                                                                                    // Unless the token was cancelled, the continuation
                                                                                    // turns security warnings back on and resumes layout
                                                                                    // and repaint on the UI thread after the task ends,
                                                                                    // including when it fails.
                                                                                    if (!token.IsCancellationRequested)
                                                                                    {
                                                                                        AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                                                                                        {
                                                                                            COlState.EnableSecWarning();
                                                                                            ResumeLayout();
                                                                                            Refresh();
                                                                                        });
                                                                                    }
                                                                                });
                        }
                    }
                    else if (e2mItem != null || binding != null)
                    {
                        AddinModule.CurrentInstance.Runner.RunBackgroundTask((Action<_MailItem>)(mi =>
                        {
                            try
                            {
                                if (message.Details.Sender == null && e2mItem != null)
                                {
                                    message.Details.Sender = e2mItem.e2K.sender;
                                    if (binding == null)
                                    {
                                        ConfigureDS(new MessageRetrieverException(ToolbarErrorCodes
                                            .CannotRetrievePendingRegistration));
                                        return;
                                    }

                                    // The sender is compared with `Message.Details.Sender`, the
                                    // current view model's sender. An outbox item whose sender is
                                    // this account's portal user is marked as not in the inbox.
                                    if (binding.PortalUser == Message.Details.Sender)
                                    {
                                        if (eAction == EInspectorAction.iaOutbox)
                                        {
                                            message.IsInbox = false;
                                        }
                                    }

                                    message.Details.ContainsImBody = e2mItem.containsIMBody;
                                    message.Details.ImBody = e2mItem.imBody;
                                    message.Details.ImBodyFormat = e2mItem.imBodyFormat.ToString();
                                    message.Details.BodyFormat = e2mItem.msgFormat == EMail2Format.mfText
                                        ? MessageBodyFormatEnum.Text
                                        : MessageBodyFormatEnum.Html;

                                    message.RetrievalStatus = e2mItem.retrievalStatus.ToString();
                                    message.IsRetrieved =
                                        e2mItem.retrievalStatus == Ee2mRetrievalStatus.rsRetrieved ||
                                        e2mItem.retrievalStatus == Ee2mRetrievalStatus.rsHidden;
                                }

                                SecMsg.ClientLib.Extensions.TaskExtensions.Sync<bool>(() => retriever.RetrieveMessage(message, null, token, false, true, null));
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                var innerExceptions = ex.GetInnerExceptions().ToList();
                                var caEx = innerExceptions.GetFirst<OperationCanceledException>();
                                var retryEx = innerExceptions.GetFirst<RetryConfigureException>();
                                var firstNon = innerExceptions.FirstOrDefault();
                                if (caEx != null)
                                {
                                    throw caEx;
                                }
                                if (retryEx != null)
                                {
                                    logger.Info("Retrying load of pellemex (probably activation).");
                                    AddinModule.CurrentInstance.Runner.Run(retryAction, mi);
                                }
                                else
                                {
                                    logger.Error(firstNon, "ConfigureDS in WpfPelleMexControl stopped due to an exception. Calling error handler.");
                                    ConfigureDS(firstNon);
                                }
                            }
                        }), mailItem)
                            .ContinueWith(t =>
                            {
                                if (!token.IsCancellationRequested)
                                {
                                    AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
                                    {
                                        COlState.EnableSecWarning();
                                        ResumeLayout();
                                        Refresh();
                                    });
                                }
                            });
                    }
                    else
                    {
                        retriever.SetupBasicRead(message);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "ConfigureDS in WpfPelleMexControl failed because of unexpected error. Exiting.");
                    ConfigureDS(ex);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ConfigureDS(ex);
            }
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Applies the account's service settings to the ribbon of the window type this pane
        /// belongs to. Inspectors use the inspector ribbon; explorers, and any other parent type,
        /// use the explorer ribbon.
        /// </summary>
        private void CustomizeRibbonButtons(IAccountBinding secureAccountBinding)
        {
            PerformanceLogging pl = new PerformanceLogging();
            if (IsInInspectorWindow)
            {
                AddinModule.CurrentInstance.CustomizeInspectorRibbonButtonsAccordingServiceSettings(secureAccountBinding);
            }
            else
            {
                AddinModule.CurrentInstance.CustomizeExplorerRibbonButtonsAccordingServiceSettings(secureAccountBinding);
            }
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        public void AdxAfterFormShow() { }
        public void CleanUpDS() { }
        /// <summary>
        /// Shows an error in the pane. It always runs on the UI thread, so background tasks may
        /// call it. Nested exceptions are flattened, and the first match wins in this order:
        /// `MessageRetrieverException` code, numeric service error code, `BindingException` code,
        /// then code 0. For example, the cancelled-binding error built in `ContinueSelectionChange`
        /// goes through the service branch and its code is parsed back. The width is refreshed
        /// afterwards.
        /// </summary>
        public void ConfigureDS(Exception ex)
        {
            PerformanceLogging pl = new PerformanceLogging();
            AddinModule.CurrentInstance.Runner.RunInUIThread(() =>
            {
                var innerExceptions = ex.GetInnerExceptions().ToList();
                var serviceEx = innerExceptions.TakeFirst<SecureMessagingServicesException>();
                var mEx = innerExceptions.TakeFirst<MessageRetrieverException>();
                var bex = innerExceptions.TakeFirst<BindingException>();
                CActivation activation = null;

                if (mEx != null)
                {
                    using (new CComContainer())
                    {
                        errorHandler.HandleError(mEx.ErrorCode, new WpfPelleMexControlErrorHandler.ErrorData
                        {
                            Error = mEx,
                            Message = CurrentViewModel,
                            Activation = activation
                        });
                    }
                }
                else if (serviceEx != null)
                {
                    using (new CComContainer())
                    {
                        // A non-numeric service error code is handled as code 0, like other
                        // unknown errors.
                        errorHandler.HandleError(int.TryParse(serviceEx.Response.ErrorCode, out var errorCode) ? errorCode : 0, new WpfPelleMexControlErrorHandler.ErrorData
                        {
                            Error = serviceEx,
                            Message = CurrentViewModel,
                            Activation = activation
                        });
                    }
                }
                else if (bex != null)
                {
                    using (new CComContainer())
                    {
                        errorHandler.HandleError(bex.ErrorCode, new WpfPelleMexControlErrorHandler.ErrorData
                        {
                            Error = bex,
                            Message = CurrentViewModel
                        });
                    }
                }
                else
                {
                    using (new CComContainer())
                    {
                        errorHandler.HandleError(0, new WpfPelleMexControlErrorHandler.ErrorData
                        {
                            Error = ex,
                            Message = CurrentViewModel,
                            Activation = activation
                        });
                    }
                }
                UpdateWidth(CurrentViewModel.State);
            });
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Resets to a blank view model, which sets `NonSecure`, then resizes. With `NonSecure`,
        /// the pane width becomes 1.
        /// </summary>
        private void ClosePelleMex()
        {
            PerformanceLogging pl = new PerformanceLogging();
            logger.Info("Closing pellemex.");
            ResetViewModel(null);
            UpdateWidth();
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });

        }

        /// <summary>
        /// `GetFolderFunc` is supplied by the host. Any exception, including a missing function or
        /// a result that is not a `MAPIFolder`, is logged and gives null.
        /// </summary>
        private MAPIFolder GetMapiFolder()
        {
            PerformanceLogging pl = new PerformanceLogging();
            MAPIFolder folder = null;

            try
            {
                var obj = (GetFolderFunc.Invoke());
                if (obj != null)
                {
                    folder = (MAPIFolder)obj;
                }
                if (folder == null) logger.Info("olfrmExplorerDS::ConfigureDS :: OLForm FolderObj has a null reference");
                    
                return folder;
            }
            catch (Exception ex)
            {
                logger.Info(ex);
                return null;
            }
            finally
            {
                pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
            }
        }

        /// <summary>
        /// Resets the action, activation GUID and stored item in three cases: the action is
        /// unknown, new secure has no activation GUID, or reply, reply-all or forward lacks either
        /// the stored item or the activation GUID.
        /// </summary>
        private void CheckAndReset(ref EInspectorAction eAction, ref CE2mItem e2mItem, ref string sActivationGUID)
        {
            if (eAction == EInspectorAction.iaUnknown || (eAction == EInspectorAction.iaNewE2M && sActivationGUID == null) || ((eAction == EInspectorAction.iaReplayMail || eAction == EInspectorAction.iaReplyAllMail || eAction == EInspectorAction.iaForwardMail) && (e2mItem == null || sActivationGUID == null)))
            {
                eAction = EInspectorAction.iaUnknown;
                sActivationGUID = string.Empty;
                e2mItem = null;
            }
        }

        /// <summary>
        /// The decision depends only on whether the Outlook item is present. The other parameters
        /// do not affect the result.
        /// </summary>
        private bool ShouldConfigureDS(_MailItem e1mItem, CE2mItem e2mItem, EInspectorAction eAction, string sActivationGUID)
        {
            if (e1mItem != null)
            {
                logger.Info("ShouldConfigureDS : Yes we should.");
            }
            else
            {
                logger.Info("ShouldConfigureDS : Nay, we should not.");
            }
            return e1mItem != null;
        }
        #endregion Main Configure ds method

        private object currentMapiObject;
        /// <summary>
        /// Maps error codes to pane updates for `ConfigureDS(Exception)`. One instance is shared by
        /// all errors of this control.
        /// </summary>
        private readonly WpfPelleMexControlErrorHandler errorHandler = new WpfPelleMexControlErrorHandler();

        /// <summary>
        /// Collapsed width, scaled by the user's `MessageDetailsWidth` preference. For example, a
        /// preference of 1.5 gives 1.5 × 40 = 60.
        /// </summary>
        private int MiniWidth
        {
            get
            {
                var messageDetailsWidth = AddinModule.Preferences.MessageDetailsWidth;
                const int miniWidthBase = 40;
                var extendedMiniWidthBase = messageDetailsWidth * miniWidthBase;
                return Convert.ToInt32(extendedMiniWidthBase);
            }
        }

        /// <summary>
        /// Open width, with the same scaling. A preference of 1.5 gives 1.5 × 300 = 450.
        /// </summary>
        private int MaxiWidth
        {
            get
            {
                var messageDetailsWidth = AddinModule.Preferences.MessageDetailsWidth;
                const int maxiWidthBase = 300;
                var extendedMaxiWidthBase = messageDetailsWidth * maxiWidthBase;
                return Convert.ToInt32(extendedMaxiWidthBase);
            }
        }
        
        /// <summary>
        /// Chooses the width from the state: 1 for `NonSecure`, the mini width for `Minimized` and
        /// `SentSafe`, the maxi width for `Open`, `OpenEdit`, `ConfigEdit` and `SweepingUpload`,
        /// and 0 for `Hidden` and any other state. The parent host is resized to that width and its
        /// height is copied. The control's own `Width` is assigned only when it differs.
        /// </summary>
        private void UpdateWidth(PelleMexState pelleMexState)
        {
            PerformanceLogging pl = new PerformanceLogging();
            int width;
            switch (pelleMexState)
            {
                case PelleMexState.NonSecure:
                    width = 1;
                    break;
                case PelleMexState.Minimized:
                case PelleMexState.SentSafe:
                    width = MiniWidth;
                    break;
                case PelleMexState.Open:
                case PelleMexState.OpenEdit:
                case PelleMexState.ConfigEdit:
                case PelleMexState.SweepingUpload:
                    width = MaxiWidth;
                    break;
                case PelleMexState.Hidden:
                    width = 0;
                    break;
                default:
                    width = 0;
                    break;
            }
            var parent = Parent;
            if (parent != null)
            {
                parent.Width = width;
                Height = parent.Height;
            }

            if (width != Width)
            {
                Width = width;
            }
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Keeps the height in step with the parent while the pane is visible. A zero-width pane is
        /// left alone.
        /// </summary>
        private void UpdateHeightOnly()
        {
            if (Width > 0 && Parent != null)
            {
                Height = Parent.Height;
            }
        }

        /// <summary>
        /// Public resize entry point. If no view model exists yet, one is built from the remembered
        /// current item and attached to the active item's handlers first. The result is always
        /// false.
        /// </summary>
        public bool UpdateWidth()
        {
            if (CurrentViewModel == null)
            {
                using (var cc = new CComContainer())
                {
                    ResetViewModel(GetCurrentItem(cc));
                    CMailItemEventHandlerCollection.Instance.ActiveItem.CurrentViewModel = CurrentViewModel;
                }
            }
            UpdateWidth(CurrentViewModel.State);
            return false;
        }

        /// <summary>
        /// Prevents two editable views of one message. An explorer pane hides itself when an
        /// inspector is editing the same Outlook item. An inspector hides the first explorer view
        /// model that is editing the same item. It returns true when something was hidden; the
        /// performance log is written only on the false path.
        /// </summary>
        private bool CloseExplorerPelleMexIfDraftPopOut()
        {
            PerformanceLogging pl = new PerformanceLogging();
            if (IsInExplorerWindow)
            {
                if (SecureMessageViewModel.All.Where(vm => !vm.IsExplorer && vm.IsEditing && vm.OutlookId == CurrentViewModel.OutlookId).Any())
                {
                    CurrentViewModel.SetHidden();
                    logger.Info("Setting D/S to minimized because this is the Explorer and the same message is also open in an inspector. The message will be read-only in the Explorer.");
                    return true;
                }
            }
            else
            {
                var parentVms = SecureMessageViewModel.All.Where(vm => vm.IsExplorer && vm.IsEditing && vm.OutlookId == CurrentViewModel.OutlookId);
                if (parentVms.Any())
                {
                    parentVms.First().SetHidden();
                    logger.Info("Setting D/S to minimized because this is an inspector pop-out and the explorer has now become readonly.");
                    return true;
                }
            }
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
            return false;
        }

        /// <summary>
        /// Starts a refresh on a worker task that continues the caller's Outlook transaction. It
        /// stops if a draft pop-out hid the pane. Otherwise it waits on the `Runner` while it skips
        /// inline responses and raises `FullRefresh` with the explorer's current item.
        /// </summary>
        public void RefreshSelectedItem(int iInterval)
        {
            PerformanceLogging pl = new PerformanceLogging();
            var transaction = OutlookTransaction.GetCurrentTransaction();
            Task.Factory.StartNew(() =>
            {
                OutlookTransaction.Continue(transaction);
                var transaction2 = OutlookTransaction.GetCurrentTransaction();

                if (CloseExplorerPelleMexIfDraftPopOut())
                    return;

                AddinModule.CurrentInstance.Runner.RunAndWait(() =>
                {
                    using (var cc = new CComContainer())
                    {
                        if (CMailItemEventHandlerCollection.IsInlineResponse)
                        {
                            return;
                        }
                        var mi = CMailItemEventHandlerCollection.Instance.ActiveExplorer.GetCurrentItem(cc);
                        if (FullRefresh != null)
                        {
                            FullRefresh.RaiseEvent(this, new FullRefreshEventArgs { MailItem = mi });
                        }
                        else
                        {
                            logger.Error("FullRefresh not set. Cannot refresh!!!!!");
                        }
                    }
                });
            });
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Inline draft entry: same flow as `DoInlineResponse`, with `shouldSave` false.
        /// </summary>
        public void DoInlineDraft(_MailItem e1mItem, CancellationToken token)
        {
            PerformanceLogging pl = new PerformanceLogging();
            DoInline(e1mItem, token, false);
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        public void DoInlineResponse(MailItem e1mItem, CancellationToken token)
        {
            PerformanceLogging pl = new PerformanceLogging();
            DoInline(e1mItem, token, true);
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        private CE2mItem GetE2mItemFromMailItem(_MailItem mailItem)
        {
            PerformanceLogging pl = new PerformanceLogging();
            var e2mItem = COlState.GetE2MItem(mailItem, true);
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
            return e2mItem;
        }

        /// <summary>
        /// Sets up the pane for an inline reply in the reading pane. It resets the view model,
        /// marks it as an inline response with basic non-secure pen info, hides the content pane
        /// and reads the inspector state. Then it runs `ConfigureDS` with a retry that calls this
        /// method again. For a new secure message that has no draft key yet, it creates a key,
        /// stores it on a copy of the item and saves the draft info. Warnings are turned back on in
        /// `finally`.
        /// </summary>
        private void DoInline(_MailItem e1mItem, CancellationToken token, bool shouldSave = false)
        {
            PerformanceLogging pl = new PerformanceLogging();
            SetCurrentItem(e1mItem as MailItem);
            logger.Trace("WpfPelleMexControl :: DoInline 2");
            try
            {
                var model = ResetViewModel(e1mItem);
                logger.Trace("WpfPelleMexControl :: DoInline 3");
                CMailItemEventHandlerCollection.Instance.ActiveItem.CurrentViewModel = model;
                logger.Trace("WpfPelleMexControl :: DoInline 4");
                CurrentViewModel.PenInfo = torvelia.Client.ToolbarUi.PenInformation.BasicNonSecure;
                CurrentViewModel.IsInlineResponse = true;

                readingPelleMexControl.AssignDataContext(CurrentViewModel);

                logger.Trace("WpfPelleMexControl :: DoInline 5");

                MessageContentPaneForm pane = null;
                using (var cc = new CComContainer())
                {
                    logger.Trace("WpfPelleMexControl :: DoInline 6");
                    var activeWindow = cc.Add(AddinModule.CurrentInstance.outlookApp.ActiveWindow());
                    pane = pane ?? AddinModule.CurrentInstance.GetContentPane(activeWindow);
                    if (pane != null)
                    {
                        ((ADXForm)pane).Hide();
                    }
                    logger.Trace("WpfPelleMexControl :: DoInline 7");
                }

                // Unlike in `ContinueSelectionChange`, `PreSelectionChange` runs after
                // `ResetViewModel` here, so `LeaveMessage` sees the new view model.
                PreSelectionChange();
                logger.Trace("WpfPelleMexControl :: DoInline 8");
                pane?.SetMessageViewModel(CurrentViewModel);
                logger.Trace("WpfPelleMexControl :: DoInline 9");

                COlState.DisableSecWarning();

                var eAction = EInspectorAction.iaUnknown;
                var sActivationGUID = string.Empty;
                CE2mItem e2mItem = null;
                var preCreateId = -1;
                var preCreateInProgress = false;
                var loginLink = "";
                var portalIcon = "";

                // Action, activation GUID, stored item and pre-create id come from the selected
                // inspector. If no stored item is returned, it is read from the mail item itself.
                COlState.GetSelectedInspInfo(out eAction, out sActivationGUID, out e2mItem, out preCreateId, out preCreateInProgress, out loginLink, out portalIcon);
                if (e2mItem == null)
                {
                    e2mItem = GetE2mItemFromMailItem(e1mItem);
                    logger.Trace("WpfPelleMexControl :: DoInline 10");
                }

                logger.Trace("WpfPelleMexControl :: DoInline 11");

                Mode = olfrmExplorerDS.ExplorerPaneMode.EditingMode;

                // A separate RCW copy of the item is taken before configuration, and the draft key
                // below is written to this copy.
                var copyMailItem = e1mItem.CopyRCW();
                var message = CurrentViewModel;
                logger.Trace("WpfPelleMexControl :: DoInline 12");
                ConfigureDS(e1mItem, message, mi =>
                {
                    DoInline(mi, token, shouldSave);
                }, e2mItem, eAction, token, preCreateId);

                logger.Trace("WpfPelleMexControl :: DoInline 13");
                var key = DraftKey.FromMessage(message, !message.IsInbox);

                logger.Trace("WpfPelleMexControl :: DoInline 14");
                var binding = message.PenInfo?.Binding ?? message.Binding;
                // Only a non-basic message that is being created (it has `NewMessageDetails`) and
                // has no draft key yet gets one. The key is built from the message GUID, the
                // portal GUID and the account email, and the draft info is stored in the session
                // for its binding.
                if (key == null && message != null && message.PenInfo != null && message.NewMessageDetails != null && !message.PenInfo.IsBasic)
                {
                    logger.Trace("WpfPelleMexControl :: DoInline 15");
                    key = new DraftKey(message.MessageGuid, message.PenInfo.PenGuid, message.PenInfo.AccountEmailAddress);
                    key.ToMailItem(copyMailItem);
                    var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
                    var info = new SecureMessageDraftInfo(message.NewMessageDetails.ParentMessageGuid);
                    info.Extract(message);
                    session.Store(key, info);
                    if (message.NewMessageDetails != null)
                    {
                        message.NewMessageDetails.DraftKey = key;
                    }
                    message.ExtractAndSave(CancellationToken.None);
                    logger.Trace("WpfPelleMexControl :: DoInline 16");
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error occured while trying to configure D/S. Showing error to user.");
                ConfigureDS(ex);
            }
            finally
            {
                COlState.EnableSecWarning();
            }
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        public void AdxBeforeFormShow()
        {
        }

        /// <summary>
        /// Detaches and disposes the WPF view in this order: the field is set to null, both
        /// handlers are removed, the host child is cleared, the view model is disposed, and finally
        /// the view is disposed. Exceptions during this are logged at trace level only. The
        /// remembered current item is always cleared afterwards.
        /// </summary>
        public void DisposeResources(bool disposing)
        {
            PerformanceLogging pl = new PerformanceLogging();
            var wpfSlip = (WpfPelleMexElementHost.Child as ReadingPelleMex) ?? readingPelleMexControl;
            if (wpfSlip != null)
            {
                try
                {
                    readingPelleMexControl = null;
                    wpfSlip.PelleMexStateChanged -= ReadingPelleMexControl_PelleMexStateChanged;
                    wpfSlip.DataContextChanged -= ReadingPelleMexControl_DataContextChanged;
                    WpfPelleMexElementHost.Child = null;
                    if (CurrentViewModel != null)
                    {
                        CurrentViewModel.Dispose();
                        CurrentViewModel = null;
                    }
                    wpfSlip.Dispose();
                }
                catch (Exception ex)
                {
                    logger.Trace(ex, "Ignored exception during dispose.");
                }
            }
            SetCurrentItem(null);
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Returns a copy of the remembered item, registered in the caller's container. Any failure
        /// gives null instead of an exception.
        /// </summary>
        public MailItem GetCurrentItem(CComContainer cc)
        {
            try
            {
                return currentItem.GetCopy(cc);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Holds the item last passed to `SetCurrentItem`. The caller's member, file and line are
        /// forwarded with each set.
        /// </summary>
        RcwHolder<MailItem> currentItem = RcwHolderFactory.Create<MailItem>();
        public void SetCurrentItem(MailItem item, [CallerMemberName] string memberName = "",
                                [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            PerformanceLogging pl = new PerformanceLogging();
            currentItem.SetValue(item, memberName, sourceFilePath, sourceLineNumber);
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Gives the empty GUID when there is no view model, so callers never see null.
        /// </summary>
        public Guid MessageGuid => CurrentViewModel?.MessageGuid ?? new Guid();

        public int explorerID { get; set; }
        public string currFolder { get; private set; }

        public SecureMessageViewModel Message => CurrentViewModel;

        public olfrmExplorerDS.ExplorerPaneMode Mode { get; set; }

        /// <summary>
        /// Write-only from outside. `GetMapiFolder` is the only reader.
        /// </summary>
        public Func<object> GetFolderFunc { private get; set; }

        public string inlineResponseDraftId { get; private set; }

        public SecureMessageViewModel inlineResponseViewModel { get; private set; }

        public object OutlookHostObject { get; private set; }

        private PelleMexParentType RightPanelParentType { get; set; }

        public PelleMexParentType ParentType { get; private set; }

        public SecureMessageViewModel GetViewModel()
        {
            return CurrentViewModel;
        }

        public void SelectionChanging()
        {
        }

        /// <summary>
        /// Uses the recorded inline response draft ID or, if there is none, the draft ID stored in
        /// the explorer item's user property, then signals the selection change.
        /// </summary>
        public void DoCloseInlineResponse()
        {
            PerformanceLogging pl = new PerformanceLogging();
            var draftId = inlineResponseDraftId;
            using (var cc = new CComContainer())
            {
                var mi = CMailItemEventHandlerCollection.Instance.ActiveExplorer.GetCurrentItem(cc) as MailItem;
                if (draftId == null && mi != null)
                {
                    draftId = COlUtils.GetDraftIDFromUserProp(mi);
                }
            }

            SelectionChanging();
            pl.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Called when the host resizes. Only the height follows; the width stays tied to the view
        /// model state.
        /// </summary>
        public void OnSizeChanged()
        {
            UpdateHeightOnly();
        }

        /// <summary>
        /// Disposes only the designer component container. The WPF view and the view model are
        /// released separately by `DisposeResources`.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the element host, docked to fill this control with no margin, and adds it while
        /// layout is suspended. The WPF child is attached afterwards by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.WpfPelleMexElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // WpfPelleMexElementHost
            // 
            this.WpfPelleMexElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WpfPelleMexElementHost.Location = new System.Drawing.Point(0, 0);
            this.WpfPelleMexElementHost.Margin = new System.Windows.Forms.Padding(0);
            this.WpfPelleMexElementHost.Name = "WpfPelleMexElementHost";
            this.WpfPelleMexElementHost.Size = new System.Drawing.Size(150, 150);
            this.WpfPelleMexElementHost.TabIndex = 0;
            this.WpfPelleMexElementHost.Text = "elementHost1";
            this.WpfPelleMexElementHost.Child = null;
            // 
            // WpfPelleMexControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(159, 159, 159);
            this.Controls.Add(this.WpfPelleMexElementHost);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "WpfPelleMexControl";
            this.ResumeLayout(false);
        }
    }
}
