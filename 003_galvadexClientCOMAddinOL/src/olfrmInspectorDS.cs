/*
 * Hosts the add-in's side pane inside an Outlook inspector window, showing a WPF control for the
 * message open in that window. The control behind Implementation is built lazily on the UI thread,
 * bound to the inspector's current mail item, and its MessageChanged event drives
 * ReactOnMessageChanged, which shows or hides the pane from compose mode, a user preference and
 * the message state. Before each show, a missing folder marks the window as opened by automation
 * and configures it as a new mail. After the first show, a background task waits one second and
 * then continues selection handling for the item. ConfigureDS reads the secure-message headers and
 * either loads the message summary in the background, configures the pane as E1M, or hands
 * everything to the implementation. Hiding may rewrite and save FYEO or confidential messages, and
 * disposal removes the hosted control, releases its resources and cancels the shared token.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AddinExpress.OL;
using torvelia.Client.ToolbarUi;
using Microsoft.Office.Interop.Outlook;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Features;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;

namespace galvadex.Client.COMAddin.OL
{
    // Container of a DS control
    public class olfrmInspectorDS : ADXOlForm
    {
        /// <summary>
        /// Every member that needs the hosted control goes through this property; the getter
        /// creates it on first use, and the setter only rebinds a given instance to the current
        /// item.
        /// </summary>
        internal IPelleMexFormImpl Implementation
        {
            get
            {
                // The whole check-and-build runs through RunAndWaitForUIThread, so the Controls
                // collection is only changed on the UI thread and the caller blocks until the
                // instance is returned.
                return galvadex.Client.COMAddin.OL.AddinModule.CurrentInstance.Runner.RunAndWaitForUIThread(() =>
                {
                    var perflogger = new PerformanceLogging();

                    var newUi = true;

                    // An instance built under a different UI flag is thrown away here, so the
                    // block below builds a fresh one.
                    if (implementation != null && newUi != wasUsingNewUI)
                    {
                        Controls.Clear();
                        implementation = null;
                    }

                    // Reached on first access or after the teardown above; later accesses skip
                    // straight to returning the cached field.
                    if (implementation == null)
                    {
                        Controls.Clear();
                        wasUsingNewUI = newUi;
                        implementation = new Panes.WpfPelleMexControl(PelleMexParentType.Inspector, InspectorObj);
                        // The subscription is made once per created instance, so each
                        // MessageChanged raised by it runs this form's handler exactly once.
                        implementation.MessageChanged += MessageChanged;
                        Control c;
                        // The mail item is registered with a CComContainer scoped to this block,
                        // and SetCurrentItem is called before the container is disposed.
                        using (var cc = new CComContainer())
                        {
                            // The direct cast throws InvalidCastException if InspectorObj is not
                            // an Inspector, while "as MailItem" gives null for non-mail items such
                            // as meetings.
                            var i = (Inspector) InspectorObj;
                            var mailItem = cc.Add(i.CurrentItem as MailItem);
                            implementation.SetCurrentItem(mailItem);
                        }

                        // The folder is looked up again on each call, from the parent of the
                        // inspector's current mail item, and is null when that item is not a
                        // MailItem.
                        implementation.GetFolderFunc = () =>
                        {
                            using (var cc = new CComContainer())
                            {
                                var i = (Inspector) InspectorObj;
                                var mailItem = cc.Add(i.CurrentItem as MailItem);
                                if (mailItem != null) return mailItem.Parent as MAPIFolder;
                                return null;
                            }
                        };
                        implementation.AfterRefresh += (sender, args) =>
                        {
                        };
                        // The control is docked to fill the form, and the form itself is then set
                        // to fill its host region.
                        c = implementation as Control;
                        c.Dock = DockStyle.Fill;
                        Controls.Add(c);
                        Dock = DockStyle.Fill;
                    }

                    perflogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
                    return implementation;
                });
            }
            // Unlike the getter, the setter adds nothing to Controls and does not subscribe
            // MessageChanged; a null value only clears the field.
            set
            {
                implementation = value;
                if (implementation != null)
                {
                    using (var cc = new CComContainer())
                    {
                        var i = (Inspector) InspectorObj;
                        var mailItem = cc.Add(i.CurrentItem as MailItem);
                        implementation.SetCurrentItem(mailItem);
                    }

                    // Here the folder comes from FolderObj, not from the mail item's parent as in
                    // the getter.
                    implementation.GetFolderFunc = () => { return FolderObj; };
                    implementation.AfterRefresh += (sender, args) =>
                    {
                    };
                }
            }
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each MessageChanged passes a State selector and ReactOnMessageChanged to the message's
        /// React, so visibility is recalculated against the new message's state.
        /// </summary>
        private void MessageChanged(object sender, EventArgs e)
        {
            Implementation.Message.React(() => Implementation.Message.State, ReactOnMessageChanged);
        }

        /// <summary>
        /// Decides pane visibility. When composing with the hide preference on, or when reading, a
        /// Disabled state hides a visible pane and any other state shows a hidden one. When
        /// composing with the preference off, a hidden pane is shown whatever the state. Example:
        /// composing, preference off, state Disabled, pane hidden, so the call to Show is made.
        /// </summary>
        private void ReactOnMessageChanged()
        {
            var perflogger = new PerformanceLogging();
            var msg = Implementation.Message;
            var showWindow = false;

            using (var cc = new CComContainer())
            {
                // The composing check is made while the container is alive; only the resulting
                // flag is used after the block ends.
                showWindow = msg.GetMailItem(cc).IsComposing();
            }
            
            if (showWindow) //Window should be opened soon as user started editing a message
            {
                // Only calls Hide or Show when visibility actually has to change, so repeated
                // state notifications do nothing.
                if (galvadex.Client.COMAddin.OL.AddinModule.Preferences.HidePelleMexWhenCreatingBasicMessages)
                {
                    if (msg.State == PelleMexState.Disabled && Visible) 
                    {
                        Hide();
                    }
                    else if (msg.State != PelleMexState.Disabled && !Visible)
                    {
                        Show();
                    }
                }
                else if (!galvadex.Client.COMAddin.OL.AddinModule.Preferences.HidePelleMexWhenCreatingBasicMessages && !Visible)
                {
                    Show();
                }
            }
            else //Window do not need to be opened - we are at the reading mode.
            {
                if (msg.State == PelleMexState.Disabled && Visible) //No changes - no messages detected - sidepanel is empty - Hide
                {
                    Hide();
                } 
                else if (msg.State != PelleMexState.Disabled && !Visible) //Some changes - messages detected - sidepanel is filled - Show
                {
                    Show();
                }
            }

            perflogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        public ImageList imlArrows;
        /// <summary>
        /// Backing field for Implementation; the pass-through members near the end of the class use
        /// it directly, so they only work once the getter has built it.
        /// </summary>
        private IPelleMexFormImpl implementation;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Records the UI flag the current control was built with; the getter compares it with the
        /// current flag to decide on a rebuild.
        /// </summary>
        private bool wasUsingNewUI;
        /// <summary>
        /// Times DoAfterFormShow; it is restarted on each call, and its result is sent to
        /// PerformanceLogger.
        /// </summary>
        private readonly Stopwatch _rightSidePanelStopwatch = new Stopwatch();
        /// <summary>
        /// Its token is handed to ContinueSelectionChange, and Dispose cancels it.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private ImageList imlSmallArrows;
        private ImageList imageList;
        private PictureBox picCollapse;
        private PictureBox picExpandEnabled;
        /// <summary>
        /// One-shot timer: its tick handler stops it and applies currentWidth.
        /// </summary>
        private System.Windows.Forms.Timer tmrCompleteConfig;
        /// <summary>
        /// Becomes true on the first AfterFormShow and is never reset, so the delayed setup runs
        /// once per form.
        /// </summary>
        private bool _pelleMexConfigured = false;
        private PictureBox picExpandDisabled;
        /// <summary>
        /// Set by SendToHandling when no folder is present, then copied onto the message by
        /// SendToHandling and the hide handler.
        /// </summary>
        private bool wasStartedByAutomation;

        /// <summary>
        /// Builds the designer controls, then starts the form one pixel wide with a 200-pixel
        /// minimum height.
        /// </summary>
        public olfrmInspectorDS()
        {
            var perfloggerO = new PerformanceLogging();
            logger.Info("Creating new olfrmInspectorDS.");

            System.Windows.Forms.Application.EnableVisualStyles();

            var perflogger = new PerformanceLogging();
            InitializeComponent();
            perflogger.WriteLog(new MethodsPerformanceLogModel { MethodName = "InitializeComponent", MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });

            // Starts equal to the getter's flag, so the first access builds the control without
            // the rebuild branch.
            wasUsingNewUI = true;

            // HACK to prevent flickering stuff as the window is opening.  Initial size/min width is
            // narrow with no controls.
            MinimumSize = new System.Drawing.Size(1, 200);
            Width = 1;
            // HACK END

            perfloggerO.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Every exception during disposal is logged as a warning and swallowed; FormClosed
            // also calls this method.
            try
            {
                var perfLogger = new PerformanceLogging();

                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }

                    // The hosted control is taken out of Controls before its resources are
                    // released, and both happen before base disposal.
                    Controls.Remove((Control)implementation);
                    implementation?.DisposeResources(disposing);
                    // Signals cancellation to the token that DoBeforeFormShow passed to
                    // ContinueSelectionChange.
                    tokenSource.Cancel();
                }
                base.Dispose(disposing);

                perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
            }
            catch (System.Exception ex)
            {
                logger.Warn(ex);
            }
        }

        /// <summary>The add-in module that made the form.</summary>
        private AddinModule AddinModule => AddinModule.CurrentInstance;

        /// <summary>
        /// Public accessor that returns the module from the private AddinModule property, which
        /// reads AddinModule.CurrentInstance.
        /// </summary>
        public AddinModule adxMod
        {
            get
            {
                return AddinModule as AddinModule;
            }
        }

        /// <summary>
        /// Designer-style setup: loads image lists and picture boxes from resources, adds the three
        /// hidden picture boxes, and wires the click, hover, timer and form lifecycle events; the
        /// BeginInit, SuspendLayout, EndInit and ResumeLayout calls wrap all property changes.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(olfrmInspectorDS));
            imlArrows = new ImageList(components);
            imlSmallArrows = new ImageList(components);
            imageList = new ImageList(components);
            picCollapse = new PictureBox();
            picExpandEnabled = new PictureBox();
            picExpandDisabled = new PictureBox();
            tmrCompleteConfig = new System.Windows.Forms.Timer(components);
            ((System.ComponentModel.ISupportInitialize)picCollapse).BeginInit();
            ((System.ComponentModel.ISupportInitialize)picExpandEnabled).BeginInit();
            ((System.ComponentModel.ISupportInitialize)picExpandDisabled).BeginInit();
            SuspendLayout();
            // 
            // imlArrows
            // 
            imlArrows.ImageStream = (ImageListStreamer)(resources.GetObject("imlArrows.ImageStream"));
            imlArrows.TransparentColor = System.Drawing.Color.Transparent;
            imlArrows.Images.SetKeyName(0, "icon-expand.gif");
            imlArrows.Images.SetKeyName(1, "icon-collapse.gif");
            // 
            // imlSmallArrows
            // 
            imlSmallArrows.ImageStream = (ImageListStreamer)(resources.GetObject("imlSmallArrows.ImageStream"));
            imlSmallArrows.TransparentColor = System.Drawing.Color.Transparent;
            imlSmallArrows.Images.SetKeyName(0, "icon-miniexpand.gif");
            imlSmallArrows.Images.SetKeyName(1, "icon-minicollapse.gif");
            // 
            // imageList
            // 
            imageList.ImageStream = (ImageListStreamer)(resources.GetObject("imageList.ImageStream"));
            imageList.TransparentColor = System.Drawing.Color.Transparent;
            imageList.Images.SetKeyName(0, "");
            imageList.Images.SetKeyName(1, "");
            imageList.Images.SetKeyName(2, "");
            imageList.Images.SetKeyName(3, "");
            imageList.Images.SetKeyName(4, "");
            imageList.Images.SetKeyName(5, "");
            imageList.Images.SetKeyName(6, "");
            imageList.Images.SetKeyName(7, "");
            imageList.Images.SetKeyName(8, "");
            imageList.Images.SetKeyName(9, "");
            // 
            // picCollapse
            // 
            picCollapse.BackColor = System.Drawing.Color.Transparent;
            picCollapse.Cursor = Cursors.Hand;
            picCollapse.Image = (System.Drawing.Image)(resources.GetObject("picCollapse.Image"));
            picCollapse.Location = new System.Drawing.Point(2, 6);
            picCollapse.Name = "picCollapse";
            picCollapse.Size = new System.Drawing.Size(25, 25);
            picCollapse.SizeMode = PictureBoxSizeMode.AutoSize;
            picCollapse.TabIndex = 3;
            picCollapse.TabStop = false;
            picCollapse.Visible = false;
            picCollapse.Click += new EventHandler(picCollapse_Click);
            // 
            // picExpandEnabled
            // 
            picExpandEnabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(4)))), ((int)(((byte)(66)))), ((int)(((byte)(128)))));
            picExpandEnabled.BackgroundImageLayout = ImageLayout.Center;
            picExpandEnabled.Cursor = Cursors.Hand;
            picExpandEnabled.Dock = DockStyle.Left;
            picExpandEnabled.Image = (System.Drawing.Image)(resources.GetObject("picExpandEnabled.Image"));
            picExpandEnabled.Location = new System.Drawing.Point(0, 0);
            picExpandEnabled.Name = "picExpandEnabled";
            picExpandEnabled.Size = new System.Drawing.Size(24, 300);
            picExpandEnabled.TabIndex = 2;
            picExpandEnabled.TabStop = false;
            picExpandEnabled.Visible = false;
            picExpandEnabled.Click += new EventHandler(picExpand_Click);
            picExpandEnabled.MouseEnter += new EventHandler(picExpand_MouseEnter);
            picExpandEnabled.MouseLeave += new EventHandler(picExpand_MouseLeave);
            // 
            // picExpandDisabled
            // 
            picExpandDisabled.BackColor = System.Drawing.Color.LightSlateGray;
            picExpandDisabled.BackgroundImageLayout = ImageLayout.Center;
            picExpandDisabled.Cursor = Cursors.Default;
            picExpandDisabled.Dock = DockStyle.Left;
            picExpandDisabled.Location = new System.Drawing.Point(24, 0);
            picExpandDisabled.Margin = new Padding(0);
            picExpandDisabled.Name = "picExpandDisabled";
            picExpandDisabled.Size = new System.Drawing.Size(24, 300);
            picExpandDisabled.SizeMode = PictureBoxSizeMode.CenterImage;
            picExpandDisabled.TabIndex = 4;
            picExpandDisabled.TabStop = false;
            picExpandDisabled.Visible = false;
            // 
            // tmrCompleteConfig
            // 
            tmrCompleteConfig.Tick += new EventHandler(tmrCompleteConfig_Tick);
            // 
            // InspectorDS
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            AutoScroll = false;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = System.Drawing.Color.White;
            BackgroundImage = (System.Drawing.Image)(resources.GetObject("$this.BackgroundImage"));
            ClientSize = new System.Drawing.Size(253, 300);
            Controls.Add(picExpandDisabled);
            Controls.Add(picCollapse);
            Controls.Add(picExpandEnabled);
            Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            Location = new System.Drawing.Point(0, 0);
            Name = "olfrmInspectorDS";
            ShowIcon = false;
            StartPosition = FormStartPosition.Manual;
            Text = "olfrmPelleMex";
            ADXBeforeFormShow += new AddinExpress.OL.ADXOlForm.BeforeFormShow_EventHandler(olfrmInspectorDS_ADXBeforeFormShow);
            ADXAfterFormShow += new AddinExpress.OL.ADXOlForm.AfterFormShow_EventHandler(olfrmInspectorDS_ADXAfterFormShow);
            ADXAfterFormHide += new AddinExpress.OL.ADXOlForm.ADXAfterFormHideEventHandler(OlfrmInspectorDS_ADXAfterFormHide);
            ADXInspectorActivate += new AddinExpress.OL.ADXOlForm.ADXInspectorActivateEventHandler(olfrmInspectorDS_ADXInspectorActivate);
            FormClosing += new FormClosingEventHandler(InspectorDS_FormClosing);
            FormClosed += new FormClosedEventHandler(InspectorDS_FormClosed);
            ((System.ComponentModel.ISupportInitialize)picCollapse).EndInit();
            ((System.ComponentModel.ISupportInitialize)picExpandEnabled).EndInit();
            ((System.ComponentModel.ISupportInitialize)picExpandDisabled).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// On hide, unless the active explorer shows an inline response, marks automation-started
        /// messages, then runs the hiding rule for FYEO or confidential messages and saves the item
        /// only when HideMessageIfNeeded reports true.
        /// </summary>
        private void OlfrmInspectorDS_ADXAfterFormHide(object sender, ADXOlForm.ADXAfterFormHideEventArgs e)
        {
            var perflogger = new PerformanceLogging();
            logger.Debug("Inspector::AfterFormHide: PelleMex hidden.");

            using (var cc = new CComContainer())
            {
                // The early return inside the using block still disposes the container, but the
                // timing log at the end is skipped.
                if (CMailItemEventHandlerCollection.Instance.ActiveExplorer.IsInlineResponse) return;
                
                var message = Implementation.Message;
                if (wasStartedByAutomation)
                {
                    message.StartedByAutomation = true;
                }

                var m = message.GetMailItem(cc);
                // Without a mail item there is nothing to hide or save.
                if (m == null) return;
                cc.Add(m);
                if (message != null)
                {
                    if (message.Options.IsFYEO || message.Options.IsConfidential)
                    {
                        if (MessageHiding.HideMessageIfNeeded(CMailItemEventHandlerCollection.Instance.ActiveExplorer, message))
                        {
                            m.Save();
                        }
                    }
                }
            }

            perflogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }


        /// <summary>
        /// Closing the form releases everything through Dispose(true).
        /// </summary>
        private void InspectorDS_FormClosed(object sender, FormClosedEventArgs e)
        {
            var perfLogger = new PerformanceLogging();
            Dispose(true);

            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        private void InspectorDS_FormClosing(object sender, FormClosingEventArgs e)
        {
            Debug.WriteLine("olInspDS_FormClosing");
        }

        /// <summary>
        /// Reads CurrentItem through late-bound InvokeMember and passes it, or null for a non-mail
        /// item or a missing inspector, to the action while the container is still alive.
        /// </summary>
        private void ActOnCurrentItem(Action<MailItem> action)
        {
            var perfLogger = new PerformanceLogging();
            using (var cc = new CComContainer())
            {
                if (InspectorObj != null)
                {
                    var mailItem = cc.Add(InspectorObj.GetType().InvokeMember("CurrentItem", BindingFlags.GetProperty, null, InspectorObj, new object[] { }) as MailItem);
                    action(mailItem);
                }
                else
                    action(null);
            }

            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Runs before each show: starts the add-in session in non-interactive sessions, handles
        /// the automation case, and keeps the pane one pixel wide until the first AfterFormShow has
        /// run.
        /// </summary>
        private void olfrmInspectorDS_ADXBeforeFormShow()
        {
            var perfLogger = new PerformanceLogging();
            logger.Info("olfrmInspectorDS_ADXBeforeFormShow called.");

            logger.Info(string.Format("olfrmInspectorDS_ADXBeforeFormShow :: Called (pelleMexConfigured: {0}",
                _pelleMexConfigured));

            if (!COlState.isInteractiveSession)
            {
                if (AddinModule != null)
                {
                    adxMod.InitializeSessionIfNotReady();
                }
            }

            SendToHandling();

            // Once configured, the width is left as it is, and this return also skips the timing
            // log.
            if (_pelleMexConfigured) return;

            Width = 1;

            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Warnings are disabled only around the automation check, and the finally block turns them
        /// back on even if ConfigureDS throws.
        /// </summary>
        private void SendToHandling()
        {
            var perfLogger = new PerformanceLogging();
            try
            {
                COlState.DisableSecWarning();
                // A null FolderObj, or one that is not a MAPIFolder, is taken as a window opened
                // by automation, as the log line says.
                if (FolderObj == null || !(FolderObj is MAPIFolder))
                {
                    logger.Info("olfrmInspectorDS_ADXBeforeFormShow::ConfigureDS :: FolderObj has a null reference.  Automation mode from a SendTo?");
                    wasStartedByAutomation = true;
                    
                    if (Implementation?.Message != null) Implementation.Message.StartedByAutomation = wasStartedByAutomation;
                    // Traced through ConfigureDS with these arguments: iaNewMail skips action
                    // lookup, a null item gives null headers, so both header branches are skipped;
                    // DlpReadMode.CheckAndConfigure is still called, the read-mode branch then
                    // fails its iaReadMail test, and the call ends in Implementation.ConfigureDS.
                    ConfigureDS(null, null, null, null, EInspectorAction.iaNewMail, CancellationToken.None);
                }
            }
            finally
            {
                COlState.EnableSecWarning();
            }

            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// The flag is set before the mail-item check, so a show with no mail item is never retried
        /// on later shows.
        /// </summary>
        private void olfrmInspectorDS_ADXAfterFormShow()
        {
            var perfLogger = new PerformanceLogging();
            logger.Info(string.Format("olfrmInspectorDS_ADXAfterFormShow :: Called (pelleMexConfigured: {0}",
                _pelleMexConfigured));

            if (!_pelleMexConfigured)
            {
                _pelleMexConfigured = true;
                Width = 1;

                using (var cc = new CComContainer())
                {
                    var inspector = InspectorObj as Microsoft.Office.Interop.Outlook.Inspector;

                    var mailItem = inspector?.CurrentItem as MailItem;

                    if (mailItem == null)
                    {
                        logger.Warn("mailItem is null from current inspector.");
                        // Returns without scheduling the delayed work and without the timing log.
                        return;
                    }

                    // The item is passed to the task as an argument and is not registered with cc,
                    // so the container's disposal at the end of this block does not touch it; the
                    // task runs about one second later.
                    galvadex.Client.COMAddin.OL.AddinModule.CurrentInstance.Runner.RunTaskInBackground(async (MailItem mi) =>
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1.0));
                        DoAfterFormShow(this, mi);
                        return true;
                    }, mailItem);
                }
            }

            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Measures and logs how long right-side pane loading takes, but only continues selection
        /// handling when the inspector form found for this item is active.
        /// </summary>
        private void DoAfterFormShow(object sender, _MailItem mailItem)
        {
            var perfLogger = new PerformanceLogging();
            _rightSidePanelStopwatch.Restart();

            logger.Info("olfrmInspectorDS_ADXPostMessageReceived :: Called");
            try
            {
                OutlookTransaction.Start("INSP", "New Inspector \"" + mailItem?.Subject + "\"");
                var currentForm = adxMod.GetActiveInspectorForm(mailItem);
                // With no form found, the method returns here, so the stopwatch is not stopped and
                // no timing data is logged.
                if (currentForm == null) return;

                if (currentForm.Active)
                {
                    DoBeforeFormShow(mailItem);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and ignored, so the timing is still recorded after a
                // failure.
                logger.Error(ex, "Error in ADXPostMessageReceived. Ignoring...");
            }

            _rightSidePanelStopwatch.Stop();
            var logData = new Implementation.Utilities.FeaturesPerformanceDataObjects.FeatureLoadingRightSidePanelPerformanceDataObject()
            {
                TimeTakenMs = _rightSidePanelStopwatch.Elapsed.TotalMilliseconds
            };

            PerformanceLogger.Instance.LogPerformanceEventDetails(logData);

            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Subscribed in InitializeComponent; it does nothing when the inspector is activated.
        /// </summary>
        private void olfrmInspectorDS_ADXInspectorActivate(object sender, ADXOlForm.ADXInspectorActivateEventArgs args)
        {
        }

        /// <summary>
        /// Finishes automation setup if needed, then passes the item, possibly null, and the shared
        /// token to ContinueSelectionChange, with security warnings turned off for the call.
        /// </summary>
        private void DoBeforeFormShow(_MailItem mailItem)
        {
            var perfLogger = new PerformanceLogging();
            if (!COlState.isInteractiveSession || AddinModule == null)
            {
                logger.Debug("OL is in automation mode.");
                ConfigureAutomationSession();
            }

            using (var cc = new CComContainer())
            {
                if (mailItem == null)
                {
                    // A null item is only logged; it is still passed on below.
                    logger.Info("System Warning. InspDS_BeforeFormShow InspectorObj.InvokeMember.CurrentItem returned a null reference for the Outlook._MailItem instance");
                }

                try
                {
                    COlState.DisableSecWarning();
                    OutlookTransaction.Start("IBFS", "Inspector form showing, message subject: " + mailItem?.Subject);
                    Implementation.ContinueSelectionChange(mailItem, tokenSource.Token);
                }
                finally
                {
                    COlState.EnableSecWarning();
                }
            }

            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }
        
        /// <summary>
        /// Completes the automation session at most once: the module's flag is cleared before
        /// InitializeConfig runs, so a failed or throwing attempt is not repeated.
        /// </summary>
        private void ConfigureAutomationSession()
        {
            var perfLogger = new PerformanceLogging();
            if (!COlState.isInteractiveSession && AddinModule != null)
            {
                try
                {
                    COlState.DisableSecWarning();
                    var module = AddinModule as AddinModule;
                    if (module.automationSessionNeedsConfiguration)
                    {
                        module.automationSessionNeedsConfiguration = false;
                        logger.Info("olfrmInspectorDS_ADXBeforeFormShow :: Need to complete automation session configuration");
                        try
                        {
                            // This return happens inside the try, so the finally still re-enables
                            // warnings, but the timing log is skipped.
                            if (!module.InitializeConfig()) return;
                        }
                        catch (System.Exception ex)
                        {
                            logger.Info(ex, "olfrmInspectorDS_ADXBeforeFormShow");
                        }
                    }
                }
                finally
                {
                    COlState.EnableSecWarning();
                }
            }

            perfLogger.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Routes configuration three ways: a background summary load when a secure id exists
        /// without an e2mItem, E1M mode for plain read items that fail the DLP check, and otherwise
        /// a direct hand-off to the implementation.
        /// </summary>
        public void ConfigureDS(_MailItem mailItem, SecureMessageViewModel message, Action<_MailItem> retryAction,
            CE2mItem e2mItem, EInspectorAction eAction, CancellationToken token, int preCreateMsgId = -1)
        {
            var perfLogger = new PerformanceLogging();

            if (eAction == EInspectorAction.iaUnknown)
            {
                // Only iaUnknown is resolved from the item itself; any other action passed in is
                // used as given.
                eAction = mailItem.GetAction();
            }

            // The null-conditional reads give null ids, owner and portal id when no mail item is
            // given.
            var messageId = mailItem?.GetXHeader("x-secure-message-id");
            var owner = mailItem?.GetXHeader("x-secure-owner");
            var sPortalGuid = mailItem?.GetXHeader("x-secure-portal-id");

            // A parsable id is written straight onto message and marks it as inbox, so message
            // must not be null in that case.
            if (!string.IsNullOrEmpty(messageId))
            {
                var guid = default(Guid);
                if (Guid.TryParse(messageId, out guid))
                {
                    logger.Info("x-secure-message-id: {0}", guid);
                    message.MessageGuid = guid;
                    message.IsInbox = true;
                }
            }
            
            // A parsable id with no e2mItem means the message data has to be fetched, and this
            // method returns before any synchronous configuration.
            if (e2mItem == null && !string.IsNullOrEmpty(messageId) && Guid.TryParse(messageId, out Guid g))
            {
                logger.Warn(@"Mail item has no e2mItem but has x-secure-message_id {0}. Attempting to load.", messageId);

                var retriever = new MessageRetriever();
                galvadex.Client.COMAddin.OL.AddinModule.CurrentInstance.Runner.RunBackgroundTask(async (_MailItem m) =>
                {
                    // An empty portal header means no portal user; non-empty text that is not a
                    // GUID makes Guid.Parse throw inside the background task.
                    var portalUserGuid = string.IsNullOrEmpty(sPortalGuid) ? (Guid?) null : Guid.Parse(sPortalGuid);
                    var (summary, binding) = await MessageRetriever.FindMessageSummary(g,
                        portalUserGuid, owner);
                    var sender = summary.Sender;
                    // Without a binding the task ends and the pane is left unconfigured.
                    if (binding != null)
                    {
                        // View-model updates and the implementation's ConfigureDS are run through
                        // Runner.Run with the same mail item, always in iaReadMail mode and with
                        // no e2mItem.
                        await galvadex.Client.COMAddin.OL.AddinModule.CurrentInstance.Runner.Run(m2 => {
                            message.PenInfo = binding.ToViewModel();
                            message.MessageGuid = g;
                            message.Details.Sender = sender.Email;
                            message.Details.OwnerEmail = binding.PortalUser;
                            message.Details.BodyFormat = summary.BodyFormat.Convert<MessageBodyFormatEnum>();
                            message.Subject = summary.Subject;
                            Implementation.ConfigureDS(m2, message, retryAction, null,
                                EInspectorAction.iaReadMail, token);
                        }, m);
                    }
                }, mailItem);
                return;
            }


            // CheckAndConfigure is only evaluated when e2mItem is null; a false result together
            // with read mode switches the pane to E1M and stores default(Guid) as the item's
            // message guid.
            if (e2mItem == null && !DlpReadMode.CheckAndConfigure(mailItem, message) &&
                eAction == EInspectorAction.iaReadMail)
            {
                CMailItemEventHandlerCollection.Instance.SetMessageGuid(mailItem, default(Guid).ToString());
                Implementation.ConfigureDSasE1M();
                return;
            }


            // Every remaining case, including new mail and items with an e2mItem, goes to the
            // implementation with the pre-created message id, which is -1 by default.
            Implementation.ConfigureDS(mailItem, message, retryAction, e2mItem, eAction, token, preCreateMsgId);

            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Uses the backing field, so it never builds the control; any exception, including one
        /// raised when the field is null, is logged at Info and swallowed.
        /// </summary>
        public void CompleteConfigEditingPane()
        {
            var perfLogger = new PerformanceLogging();
            try
            {
                implementation.CompleteConfigEditingPane();
            }
            catch (System.Exception ex)
            {
                logger.Info(ex);
            }

            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Width applied by the timer tick; only this class can set it.
        /// </summary>
        internal int currentWidth { get; private set; }

        /// <summary>
        /// Both the expand and collapse clicks end here, and width handling is left to the
        /// implementation.
        /// </summary>
        public void UpdateWidth()
        {
            var perfLogger = new PerformanceLogging();
            implementation.UpdateWidth();
            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        private void picExpand_Click(object sender, EventArgs e)
        {
            var perfLogger = new PerformanceLogging();
            UpdateWidth();
            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Hovering lightens the blue channel from 128 to 140, giving (4, 66, 140).
        /// </summary>
        private void picExpand_MouseEnter(object sender, EventArgs e)
        {
            var perfLogger = new PerformanceLogging();
            picExpandEnabled.BackColor = System.Drawing.Color.FromArgb(4, 66, 140);
            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        private void picExpand_MouseLeave(object sender, EventArgs e)
        {
            var perfLogger = new PerformanceLogging();
            // Restores (4, 66, 128), the colour set in InitializeComponent.
            picExpandEnabled.BackColor = System.Drawing.Color.FromArgb(4, 66, 128);
            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        private void picCollapse_Click(object sender, EventArgs e)
        {
            var perfLogger = new PerformanceLogging();
            UpdateWidth();
            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        /// <summary>
        /// Stopped on its first tick so the width is applied once per start.
        /// </summary>
        private void tmrCompleteConfig_Tick(object sender, EventArgs e)
        {
            var perfLogger = new PerformanceLogging();
            tmrCompleteConfig.Stop();
            tmrCompleteConfig.Enabled = false;
            Width = currentWidth;
            perfLogger.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
        }

        public void ConfigureDSasE1M()
        {
            implementation.ConfigureDSasE1M();
        }

        public void RefreshSelectedItem(int iInterval)
        {
            implementation.RefreshSelectedItem(iInterval);
        }

        /// <summary>
        /// Returns the current view model from the backing field without building the control.
        /// </summary>
        public SecureMessageViewModel GetViewModel()
        {
            return implementation.Message;
        }

        public delegate void ConfigCompleteDelegate();
    }
}
