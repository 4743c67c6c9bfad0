/*
 * A WinForms user control that acts as an Outlook toolbar, with buttons to compose a secure
 * message, open webmail, and reach the Tools and Help menus. The constructor hides every top-level
 * button and shows a loading label. InitConfig runs once: it subscribes to COlState and CConfig
 * events, applies colours, shows the buttons and loads the default PEN icon. The activation
 * submenus are built lazily by LoadActivations when a popup opens and the static COlState flags
 * ask for a reload. Icons are fetched asynchronously and assigned back through AddinModule's
 * Runner, and menu items carry their activation guid in Tag for the click handlers.
 */
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Notifications;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Workflow;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.svcData;
using galvadex.Client.COMAddin.OL.Properties;
using NLog;
using torvelia.Client.ToolbarUi.Resources;

namespace galvadex.Client.COMAddin.OL.Toolbars
{
    public partial class ucExpButtonsBar : UserControl
    {
        /// <summary>
        /// One logger is shared by all instances. Every exception caught in this class is logged at
        /// Info level here and is not rethrown.
        /// </summary>
        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards InitConfig so the event subscriptions are made only once. It is set after
        /// subscribing but before the visual setup, so a later failure still blocks re-entry. It is
        /// exposed read-only through isConfigured.
        /// </summary>
        private bool _bInitConfigured;
        /// <summary>
        /// Created on the first notification tick and reused for every later alert.
        /// </summary>
        AlertCustom _alerts;

        /// <summary>
        /// Shown by the New and Webmail buttons when there is no default activation or account to
        /// act on.
        /// </summary>
        readonly WelcomeWagon welcome = new WelcomeWagon();

        /// <summary>
        /// The bar starts in a "loading" state: every top-level button is hidden and only
        /// lblLoading shows, until InitConfig and CustomizeMenus reveal them.
        /// </summary>
        public ucExpButtonsBar()
        {
            Application.EnableVisualStyles();

            InitializeComponent();

            _bInitConfigured = false;

            // A chained assignment that hides the five top-level buttons in one statement;
            // CustomizeMenus sets the same chain back to true.
            btnNewGalvadex.Visible = btnWCI.Visible = btnTools.Visible = btnHelp.Visible = btnInvite.Visible = false;
            btnCheckForUpdates.Visible = false;

            lblLoading.Visible = true;
        }

        /// <summary>
        /// Shows a help item only when the feature is on and has both custom text and an external
        /// link, and uses that custom text as the caption. Example: value true, customText
        /// "Support" and an empty extLink gives result false, so the item is hidden and keeps its
        /// designer text. A null feature leaves the item's text and visibility as they were.
        /// </summary>
        private void CustomizeHelpLink(ButtonItem helpButton, Feature feature)
        {
            if (feature != null)
            {
                bool result = (feature.value && feature.uiAttributes != null && !string.IsNullOrEmpty(feature.uiAttributes.customText) && !string.IsNullOrEmpty(feature.uiAttributes.extLink));
                if (result)
                    helpButton.Text = feature.uiAttributes.customText;
                helpButton.Visible = result;
            }
        }

        /// <summary>
        /// Set from COlState in InitConfig. ReloadColors applies the custom palette only when this
        /// is 12, so a ReloadColors call from Load that runs before InitConfig sees 0 and only
        /// logs.
        /// </summary>
        public int olMajorVersion { get; set; }

        public bool isConfigured
        {
            get { return _bInitConfigured; }
        }
        /// <summary>
        /// Configures the bar once the add-in state is ready; repeated calls return early after
        /// logging.
        /// </summary>
        public void InitConfig()
        {
            if (_bInitConfigured)
            {
                logger.Info("ucExpButtonsBar.InitConfig :: Already executed. Skipping configuration");
                return;
            }

            logger.Info("ucExpButtonsBar.InitConfig :: executed");

            COlState.OnDefaultPENIconChange += COlState_OnDefaultPENIconChange;
            COlState.OnInternetConnectionChange += COlState_OnInternetConnectionChange;
            CConfig.onActivationsChangedEvent += CConfig_onActivationsChangedEvent;
            var result_IsInternetAvailable = COlState.isInternetAvailable;

            _bInitConfigured = true;
            // This must be set before ReloadColors on the next lines, because that method branches
            // on olMajorVersion.
            this.olMajorVersion = COlState.majorOlVersion;

            ReloadColors();
            CustomizeMenus();
            // The source string passed here only tags the log line, so the trigger of each reload
            // can be traced.
            ReloadDefaultPENIcon("InitConfig");

            lblLoading.Visible = false;
            Invalidate();

            // With the Outlook connector, the pellemex alert is shown once, 30 s (30000 ms)
            // after configuration.
            if (COlState.isUsingOutlookConnector)
            {
                this.tmrNotifications.Interval = 30000;
                this.tmrNotifications.Enabled = true;
            }
        }

        /// <summary>
        /// Reveals the top-level buttons and sets menu item visibility from the deployment flags
        /// and the default activation's package features. It is called from InitConfig and again
        /// from the paint handler whenever the default PEN changes.
        /// </summary>
        public void CustomizeMenus()
        {
            btnNewGalvadex.Visible = btnWCI.Visible = btnTools.Visible = btnHelp.Visible = btnInvite.Visible = true; // show the buttons
            btnTests.Visible = false;
            // Check for Updates appears only when either deployment flag is set; otherwise it
            // stays hidden as the constructor left it.
            btnCheckForUpdates.Visible = COlState.isClickOnceDeployed || COlState.isClickTwiceDeployed ; // visible only if clickonce deploy
            btnRepOnline.Visible = false;

            var tmpActivatio = CConfig.GetDefaultActivation();
            if (tmpActivatio != null && tmpActivatio.packageFeatures != null)
            {
                //determine options
                CustomizeHelpLink(btnHelpItem1, tmpActivatio.packageFeatures.helpItem1);
                CustomizeHelpLink(btnHelpItem2, tmpActivatio.packageFeatures.helpItem2);
                CustomizeHelpLink(btnHelpItem3, tmpActivatio.packageFeatures.helpItem3);
                CustomizeHelpLink(btnHelpItem4, tmpActivatio.packageFeatures.helpItem4);
                CustomizeHelpLink(btnHelpItem5, tmpActivatio.packageFeatures.helpItem5);
                CustomizeHelpLink(btnPolicies, tmpActivatio.packageFeatures.helpItem7Policies);
                CustomizeHelpLink(btnAbout, tmpActivatio.packageFeatures.helpItem8About);
            }
            else
            {
                // With no default activation or no feature list, an empty feature dictionary is
                // wrapped, and each help item goes through CustomizeHelpLink the same way as in
                // the branch above.
                CActivation.PackageFeatureList pf = new CActivation.PackageFeatureList(new Dictionary<string, Feature>());
                //determine options
                CustomizeHelpLink(btnHelpItem1, pf.helpItem1);
                CustomizeHelpLink(btnHelpItem2, pf.helpItem2);
                CustomizeHelpLink(btnHelpItem3, pf.helpItem3);
                CustomizeHelpLink(btnHelpItem4, pf.helpItem4);
                CustomizeHelpLink(btnHelpItem5, pf.helpItem5);
                CustomizeHelpLink(btnPolicies, pf.helpItem7Policies);
                CustomizeHelpLink(btnAbout, pf.helpItem8About);
            }
        }


        /// <summary>
        /// Updates the tray icon text and shows a 4 s (4000 ms) balloon for the new connection
        /// state. It then arms the notification timer for 20 s (20000 ms), and the tick shows the
        /// connector alert.
        /// </summary>
        private void COlState_OnInternetConnectionChange(object sender, EventArgs e)
        {
            bool isConnected = COlState.isInternetAvailable;
            nfyTrayIcon.Text = string.Format("Secure MS Outlook Toolbar for Outlook -- [{0}]", isConnected ? "connected" : "offline");

            if (isConnected)
            {
                nfyTrayIcon.BalloonTipIcon = ToolTipIcon.Info;
                nfyTrayIcon.BalloonTipTitle = "Secure MS Outlook Toolbar -- Internet connection restored";
                nfyTrayIcon.BalloonTipText = "Internet connection has been restored. All secure messaging services are now available again";
            }
            else
            {
                nfyTrayIcon.BalloonTipIcon = ToolTipIcon.Error;
                nfyTrayIcon.BalloonTipTitle = "Secure MS Outlook Toolbar -- Disconnected from Internet";
                nfyTrayIcon.BalloonTipText = "Secure MS Outlook Toolbar does not have access to Internet. Please check that your Internet connection is available. During this time, all secure messaging services have been disabled.";
            }
            nfyTrayIcon.Visible = true;
            nfyTrayIcon.ShowBalloonTip(4000);

            this.tmrNotifications.Interval = 20000;
            this.tmrNotifications.Enabled = true;
        }


        /// <summary>
        /// Disabling the timer first makes each arming produce a single alert, whether it was armed
        /// by InitConfig or by a connection change.
        /// </summary>
        private void tmrNotifications_Tick(object sender, EventArgs e)
        {
            logger.Info("tmrNotifications_Tick called");

            tmrNotifications.Enabled = false;

            if (_alerts == null)
            {
                _alerts = new AlertCustom();
            }

            // The alert is placed using the working area of the screen that holds this control.
            _alerts.Configure(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.OutlookConnector.Title], SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.OutlookConnector.Description], Screen.GetWorkingArea(this));
            _alerts.Show(false);
        }


        /// <summary>
        /// Reloads the icon and tooltips, then repaints the New button. Invoke is used when the
        /// event arrives on another thread, since WinForms controls must be touched on the thread
        /// that created them.
        /// </summary>
        void CConfig_onActivationsChangedEvent(ActivationsChangedEventArgs e)
        {
            ReloadDefaultPENIcon("CConfig_onActivationsChangedEvent");

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => btnNewGalvadex.Invalidate()));
            }
            else
            {
                this.btnNewGalvadex.Invalidate();
            }
        }

        /// <summary>
        /// The same reload and repaint as the activation-change handler, triggered when COlState
        /// reports a new default PEN icon.
        /// </summary>
        void COlState_OnDefaultPENIconChange(object sender, EventArgs e)
        {
            ReloadDefaultPENIcon("COlState_OnDefaultPENIconChange");

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => btnNewGalvadex.Invalidate()));
            }
            else
            {
                btnNewGalvadex.Invalidate();
            }
        }

        #region Tool configures


        /// <summary>
        /// Rebuilds the submenus of the New and Webmail buttons from CConfig.preferredActivations.
        /// needReloadMenus is cleared before anything can fail, so a failed load is retried on a
        /// popup only if the other triggers still hold.
        /// </summary>
        public void LoadActivations()
        {
            COlState.needReloadMenus = false;

            //remove current items
            btnNewGalvadex.SubItems.Clear();
            btnWCI.SubItems.Clear();

            var activationList = CConfig.preferredActivations;
            CActivation act;
            string emailPref;

            // A null list returns before the labels below are hidden, so lblWCIComment stays
            // visible and the next popup tries to load again.
            if (activationList == null) return;

            int allowedEmailsCount = CConfig.activationsAllowedEmailsCount;

            // With one allowed email the menus are flat lists of every activation. With more, each
            // email gets its own submenu. Example: a count of 2 yields two email items, each
            // holding only the activations with that email.
            if (allowedEmailsCount == 1)
            {
                //convention: proceed with the only option regardless whether it is a single or multiple source situation...
                COlState.multipleEmailMenu = false;

                for (var i = 0; i < activationList.Count; i++)
                {
                    act = activationList[i];
                    AddMenuItem(btnNewGalvadex.SubItems, act, true);
                    AddMenuItem(btnWCI.SubItems, act, false);
                }
            }
            else
            {
                //revert to per source menus
                COlState.multipleEmailMenu = true;

                for (int emailSpec = 0; emailSpec < allowedEmailsCount; emailSpec++)
                {
                    emailPref = CConfig.GetPreferredEmail(emailSpec);

                    AddEmailMenuItem(activationList, btnNewGalvadex.SubItems, emailPref, true);
                    AddEmailMenuItem(activationList, btnWCI.SubItems, emailPref, false);
                }
            }
            // Hiding lblWCIComment matters: btnNewE2mWCI_PopupOpen treats a visible label as
            // "menus never loaded", so after this only the COlState flags can cause another
            // rebuild.
            lblNewEmail2Comment.Visible = false; 
            lblWCIComment.Visible = false;
        }

        #region menu handling

        /// <summary>
        /// Builds one activation menu item. The caption is escaped, and the default activation is
        /// highlighted when several are enabled. The guid is stored in Tag and the click handler is
        /// chosen by menu: New compose or open webmail.
        /// </summary>
        private void AddMenuItem(SubItemsCollection parentList, CActivation oAct, bool bIsNewE2m)
        {
            ButtonItem tsbItem = new ButtonItem();
            tsbItem.ButtonStyle = eButtonStyle.ImageAndText;

            // Doubling the ampersand keeps it literal; "R&D" would otherwise turn D into a
            // mnemonic and lose the "&".
            String itemCaption = oAct.GetCaption(false).Replace("&", "&&"); //prevent shortcut creation on the menus;

            // This task is started and not awaited, so the item is added at once and its icon
            // arrives later. Runner.Run carries out the Image assignment, and null bytes leave the
            // item without an image.
            Task.Run(async () =>
            {
                byte[] imageBytes = await AddinModule.CurrentInstance.PenIcons.RetrieveImage(oAct.pen.penGuid, 24);
                if (imageBytes != null)
                {
                    await AddinModule.CurrentInstance.Runner.Run(() => tsbItem.Image = imageBytes.ToImage());
                }
            });

            // With only one enabled activation nothing is highlighted. With two or more, the
            // default one gets larger, bold, coloured markup text.
            if (CConfig.activations.countEnabled > 1 && oAct.isDefault)
            {
                itemCaption = String.Format("<font color=\"#17365D\" size=\"+2\"><b>{0}</b></font>", itemCaption);
            }
            tsbItem.Text = itemCaption;

            tsbItem.Tag = oAct.guid;
            if (bIsNewE2m)
                tsbItem.Click += new System.EventHandler(this.tsbItemNewE2m_Click);
            else
                tsbItem.Click += new System.EventHandler(this.tsbItemOpenWCI_Click);

            parentList.Add(tsbItem);
        }

        /// <summary>
        /// Adds a header item captioned with the email and nests the matching activations under it.
        /// Matching uses the == operator, which compares the strings ordinally and
        /// case-sensitively. The header is added even when no activation matches, which leaves an
        /// empty submenu.
        /// </summary>
        private void AddEmailMenuItem(List<CActivation> actList, SubItemsCollection parentList, string sEmail, bool bIsNewE2m)
        {
            ButtonItem tsbItem = new ButtonItem();
            tsbItem.ButtonStyle = eButtonStyle.ImageAndText;
            tsbItem.Text = sEmail;
            parentList.Add(tsbItem);

            //populate sub items. determined by the list of activations passed as actList
            for (var i = 0; i < actList.Count; i++)
            {
                if (actList[i].email == sEmail)
                {
                    AddMenuItem(tsbItem.SubItems, actList[i], bIsNewE2m);
                }
            }
        }
        #endregion menu handling
        #endregion Tool configures


        /// <summary>
        /// Sets the New button's icon and both buttons' tooltips from the default activation.
        /// thisStep records how far it got, so a logged exception shows the failing step.
        /// </summary>
        public void ReloadDefaultPENIcon(string sSource)
        {
            logger.Info("Reloading default PEN icon from " + sSource);
            String thisStep = "starting";

            try
            {
                thisStep = "get def act";

                var defAct = CConfig.GetDefaultActivation();

                if (defAct == null)
                {
                    logger.Info("System error. ReloadDefaultPENIcon called CConfig.GetDefaultActivation and received a null reference");
                    // this means that no configurations (valid or invalid) exist
                    return;
                }

                thisStep = "set image";

                // The icon is fetched asynchronously and the continuation assigns it through
                // Runner.Run, so the tooltips below are usually set before the image.
                AddinModule.CurrentInstance.PenIcons.RetrieveImage(defAct.pen.penGuid, 24).ContinueWith(bt =>
                {
                    AddinModule.CurrentInstance.Runner.Run(() => btnNewGalvadex.Image = bt.Result.ToImage());
                });

                btnNewGalvadex.Tooltip = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.ButtonText.NewE2mCustom], defAct.GetCaption(true));
                btnWCI.Tooltip = string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.ButtonText.WCICustom], defAct.GetCaption(true));
                thisStep = "set back color";
            }
            catch (Exception exc)
            {
                logger.Info(exc, "ReloadDefaultPENIcon", new[] { thisStep });
                return;
            }
            finally
            {
                // The flag is cleared on every path, including a null default and an exception, so
                // the paint handler does not retry until something sets it again.
                COlState.needReloadDefPENMenuIcon = false;
            }
        }

        #region accounts
        /// <summary>
        /// The activation guid from Tag is pushed to the registry before DoAction, so the compose
        /// action uses that activation. Security warnings are re-enabled in finally even if
        /// composing throws, and the exception still propagates because there is no catch.
        /// </summary>
        private void tsbItemNewE2m_Click(object sender, EventArgs e)
        {
            try
            {
                COlState.DisableSecWarning();

                ComposeActionRegistry.Push(ComposeAction.NewSecure, (string)(sender as ButtonItem).Tag);

                Composing.DoAction(ComposeAction.NewSecure);
            }
            finally
            {
                COlState.EnableSecWarning();
            }
        }

        private void tsbItemOpenWCI_Click(object sender, EventArgs e)
        {
            // The guid in Tag selects which mailbox to open.
            COlUIHandler.ShowMailbox((string)(sender as ButtonItem).Tag);  //tag holds guid    
        }
        #endregion accounts

        #region tools

        #region tools

        /// <summary>
        /// The CommandParameter set in the designer selects the link, compared case-insensitively.
        /// "helpItem8About" has no branch because the About item has its own handler, and any other
        /// value does nothing.
        /// </summary>
        private void btnPackageFeatureLink_Click(object sender, EventArgs e)
        {
            var packageFeatureName = ((sender as ButtonItem).CommandParameter).ToString();
            if (packageFeatureName.Equals("helpItem1", StringComparison.InvariantCultureIgnoreCase))
            {
                COlUIHandler.PackageFeatureLinkOnClick(packageFeatureName, "http://help.securemsg-vendor.example/");
            }
            else if (packageFeatureName.Equals("helpItem2", StringComparison.InvariantCultureIgnoreCase))
            {
                COlUIHandler.PackageFeatureLinkOnClick(packageFeatureName, "http://help.securemsg-vendor.example/");
            }
            else if (packageFeatureName.Equals("helpItem3", StringComparison.InvariantCultureIgnoreCase))
            {
                COlUIHandler.PackageFeatureLinkOnClick(packageFeatureName, "");
            }
            else if (packageFeatureName.Equals("helpItem4", StringComparison.InvariantCultureIgnoreCase))
            {
                COlUIHandler.PackageFeatureLinkOnClick(packageFeatureName, "");
            }
            else if (packageFeatureName.Equals("helpItem5", StringComparison.InvariantCultureIgnoreCase))
            {
                COlUIHandler.PackageFeatureLinkOnClick(packageFeatureName, "");
            }
            else if (packageFeatureName.Equals("helpItem7Policies", StringComparison.InvariantCultureIgnoreCase))
            {
                COlUIHandler.PackageFeatureLinkOnClick(packageFeatureName, "http://www.mail-vendor.example/policies");
            }
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            galvadex.Client.COMAddin.OL.Dialogs.ToolbarMessage.ShowAbout();
        }

        private void btnCheckForUpdates_Click(object sender, EventArgs e)
        {
            COlUIHandler.CheckForUpdates();
        }

        private void btnCustomerFeedback_Click(object sender, EventArgs e)
        {
            galvadex.Client.COMAddin.OL.Dialogs.ToolbarErrors.ShowContactSupportDialog(SecMsgResources.Instance[SecMsgAddinResourceKey.ButtonText.CustFeedback], SecMsgResources.Instance[SecMsgAddinResourceKey.ButtonText.CustFeedbackTitle],
                "", 0, "", "");
        }

        private void btnReportBug_Click(object sender, EventArgs e)
        {
            ToolbarErrors.ShowContactSupportDialog(SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.Title], SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.ReportErrorTitle],
                "", 0, "", "");
        }

        private void btnPreferences_Click(object sender, EventArgs e)
        {
        }

        private void btnAccounts_Click(object sender, EventArgs e)
        {
        }
        #endregion tools




        #endregion tools

        #region new / open webmail interface

        /// <summary>
        /// Emulates menu-bar behaviour: if a different top-level menu is open, hovering another
        /// button closes it and expands the hovered one unless that is a split button. Only the
        /// first open menu found is handled. Example: Help open, hover Tools closes Help and
        /// expands Tools.
        /// </summary>
        private void btnMain_MouseHover(object sender, EventArgs e)
        {
            ButtonX button = sender as ButtonX;

            // programmatically 'show the menus' when user hovers
            // if no menus is shown, close any experessed ones, now...
            if (button != btnHelp && btnHelp.Expanded)
            {
                btnHelp.Expanded = false;
                if (!button.SplitButton) button.Expanded = true;
            }
            else if (button != btnTools && btnTools.Expanded)
            {
                btnTools.Expanded = false;
                if (!button.SplitButton) button.Expanded = true;
            }
            else if (button != btnNewGalvadex && btnNewGalvadex.Expanded)
            {
                btnNewGalvadex.Expanded = false;
                if (!button.SplitButton) button.Expanded = true;
            }
            else if (button != btnWCI && btnWCI.Expanded)
            {
                btnWCI.Expanded = false;
                if (!button.SplitButton) button.Expanded = true;
            }
        }

        /// <summary>
        /// Reloads the activation menus just before either popup shows, if a reload was flagged or
        /// the comment label shows they were never built. With no default activation it does
        /// nothing. The inner catch logs LoadActivations failures and the outer one logs failures
        /// from the checks.
        /// </summary>
        private void btnNewE2mWCI_PopupOpen(object sender, EventArgs e)
        {
            //if the the popoup lists are empty, it means that this method was invoked because we are starting up and we found that the configurations 
            //where not ready at that time. these methods depend on the configuration file being loaded
            //this is not an unlikely event, for instance, if a user double clicks an email message for reading while outlook starting...

            try
            {
                if (CConfig.GetDefaultActivation() == null)
                {
                    return; // if there are no valid configurations, do nothing
                }

                if (COlState.needReloadMenus || COlState.needReloadDefPENMenuIcon || lblWCIComment.Visible)
                {
                    logger.Info("New galvadex / Webmail Client menu is empty. Ready to reload menues");

                    try
                    {
                        LoadActivations();
                    }
                    catch (Exception exc)
                    {
                        logger.Info(exc);
                    }
                }
            }
            catch (Exception exc)
            {
                logger.Info(exc);
            }
        }
        /// <summary>
        /// Composes a new secure message with the default activation, or shows the welcome flow if
        /// none exists. Security warnings are suppressed only for the duration of the call.
        /// </summary>
        private void btnNewGalvadex_Click(object sender, EventArgs e)
        {
            try
            {
                COlState.DisableSecWarning();

                CActivation defAct = CConfig.GetDefaultActivation();

                if (defAct == null)
                {
                    welcome.Welcome();
                    return;
                }

                ComposeActionRegistry.Push(ComposeAction.NewSecure, defAct.guid);

                Composing.DoAction(ComposeAction.NewSecure);
            }
            catch (Exception exc)
            {
                logger.Info(exc);
            }
            finally
            {
                COlState.EnableSecWarning();
            }
        }

        /// <summary>
        /// Unlike the New button, this looks up SecureAccountBinding.Default instead of the default
        /// activation before opening the mailbox.
        /// </summary>
        private void btnWCI_Click(object sender, EventArgs e)
        {
            try
            {
                SecureAccountBinding def = SecureAccountBinding.Default;

                if (def == null)
                {
                    welcome.Welcome();
                    return;
                }

                COlUIHandler.ShowMailbox(def);
            }
            catch (Exception exc)
            {
                logger.Info(exc);
            }
        }
        /// <summary>
        /// Runs the default-icon reload from a repaint once at least one activation is enabled.
        /// Because ReloadDefaultPENIcon clears the flag, this work happens once per flag change,
        /// not on every paint.
        /// </summary>
        private void btnNewGalvadex_Paint(object sender, PaintEventArgs e)
        {
            //change in the default PEN triggers a repaint. 
            // we modify the menus here on a repaint since the btnNewGalvadex_Paint event signals that the UI editing system is ready to accept updates...
            try
            {
                if (COlState.needReloadDefPENMenuIcon && CConfig.activations != null && CConfig.activations.countEnabled > 0)
                {
                    ReloadDefaultPENIcon("btnNewGalvadex_Paint");
                    CustomizeMenus();
                    //do not reconfig the wci or the new e2m buttons here, it will be done on a x_popupopen event or at startup...
                }

            }
            catch (Exception exc)
            {
                logger.Info(exc);
            }
        }

        #endregion new / open webmail interface

        #region common

        private void lblComment_MarkupLinkClick(object sender, MarkupLinkClickEventArgs e)
        {
            // HRef is the link target embedded in the comment labels' markup text.
            COlUtils.OpenBrowser(e.HRef);
        }

        /// <summary>
        /// Re-applies the palette when Windows system colours change.
        /// </summary>
        private void ucExpButtonsBar_SystemColorsChanged(object sender, EventArgs e)
        {
            logger.Info("ucExpButtonsBar_SystemColorsChanged");
            ReloadColors();
        }

        /// <summary>
        /// Colours are applied on Load as well as in InitConfig; this earlier call still has
        /// olMajorVersion at 0 unless it was set beforehand.
        /// </summary>
        private void ucExpButtonsBar_Load(object sender, EventArgs e)
        {
            logger.Info("ucExpButtonsBar_Load");
            ReloadColors();
        }

        /// <summary>
        /// Re-applies the palette when the control's style changes.
        /// </summary>
        private void ucExpButtonsBar_StyleChanged(object sender, EventArgs e)
        {
            logger.Info("ucExpButtonsBar_StyleChanged");
            ReloadColors();
        }

        private void btnInvite_Click(object sender, EventArgs e)
        {
            COlUtils.Show("To invite new Users, simply send them a secure message. The system will automatically provision these new Users and send them the proper invitation message required to register with the Secure Message Center.", "Inviting New Users", EMail2MsgBoxType.e2mOK);
        }

        /// <summary>
        /// Sets the four menu buttons to the Office 2007 style; btnInvite is not included. For
        /// major version 12 only, it picks the bar and button background colours from the
        /// renderer's initial colour scheme: Black, Silver, or any other scheme. A renderer that is
        /// not an Office2007Renderer, or has no colour table, returns after the style is set.
        /// </summary>
        public void ReloadColors()
        {
            try
            {

                // default to office 2007 as this is what most ppl (most statistically significant) run these days...
                this.btnNewGalvadex.Style = this.btnWCI.Style = this.btnTools.Style = this.btnHelp.Style = eDotNetBarStyle.Office2007;

                if (this.olMajorVersion == 12)
                {
                    logger.Info("Configuring ExpButtonsBar for OL2007");

                    Office2007Renderer renderer = GlobalManager.Renderer as Office2007Renderer;

                    if (renderer == null) return;

                    Office2007ColorTable colorTable = renderer.ColorTable;

                    if (colorTable == null) return;

                    Color ptrBlack = Color.FromArgb(255, 255, 255, 255);
                    Color ptrBkgrnd = Color.FromArgb(255, 255, 255, 255);

                    if (colorTable.InitialColorScheme == eOffice2007ColorScheme.Black)
                    {
                        ptrBlack = Color.FromArgb(255, 255, 255, 255);
                        ptrBkgrnd = Color.FromArgb(255, 234, 234, 234);
                        this.BackColor = Color.FromArgb(255, 64, 64, 64);
                    }

                    else if (colorTable.InitialColorScheme == eOffice2007ColorScheme.Silver)
                    {
                        ptrBlack = Color.FromArgb(255, 255, 255, 255);
                        ptrBkgrnd = Color.FromArgb(255, 234, 234, 234);
                        this.BackColor = Color.FromArgb(255, 212, 216, 219);
                    }
                    else
                    {
                        ptrBlack = Color.FromArgb(255, 255, 255, 255);
                        ptrBkgrnd = Color.FromArgb(255, 229, 244, 254);
                        this.BackColor = Color.FromArgb(255, 196, 219, 249);
                    }

                    // Chained assignments give the same two background colours to all four
                    // buttons' colour schemes.
                    this.btnNewGalvadex.ColorScheme.BarBackground = this.btnWCI.ColorScheme.BarBackground = this.btnTools.ColorScheme.BarBackground = this.btnHelp.ColorScheme.BarBackground = ptrBlack;
                    this.btnNewGalvadex.ColorScheme.BarBackground2 = this.btnWCI.ColorScheme.BarBackground2 = this.btnTools.ColorScheme.BarBackground2 = this.btnHelp.ColorScheme.BarBackground2 = ptrBkgrnd;

                }
                else
                {
                    logger.Info("Configuring ExpButtonsBar for OL2003");
                }
            }
            catch(Exception ex)
            {
                logger.Info(ex);
            }
        }



        #endregion common

        /// <summary>
        /// Opens a fixed chat page in the browser; CustomizeMenus keeps this item hidden.
        /// </summary>
        private void btnRepOnline_Click(object sender, EventArgs e)
        {
            COlUtils.OpenBrowser("https://server.iad.liveperson.net/hc/LIVEPERSON_SITE_ID/?cmd=file&file=visitorWantsToChat&site=LIVEPERSON_SITE_ID&SESSIONVAR!opid=2&imageUrl=https://server.iad.liveperson.net/hcp/Gallery/ChatButton-Gallery/English/General/1a/&referrer='Outlook Toolbar'");
        }
        private void btnTest_Tests(object sender, EventArgs e)
        {
        }

    }
}
