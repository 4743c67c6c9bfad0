/*
 * Handles add-in timer and context-menu events, loads the add-in's account and configuration state
 * at startup, and shapes the Outlook ribbon and command bar to fit the signed-in account.
 * InitializeConfig loads the account bindings and COlState, starts a background refresh of
 * settings and icons, draws icons and menus from what is loaded now, and always ends by attaching
 * the mail-item event handlers. CustomizeUI picks a layout from the activated accounts and the
 * default account's product type. Each product routine runs the shared CustomizeUIActivatedState
 * step first and then sets captions, and small Customize* helpers each switch one control or
 * group. The static SecureAccountBinding lists, COlState flags and registry overrides are the
 * shared state that every decision reads, and many methods time themselves with a
 * PerformanceLogging object created at entry and written at exit.
 */
using AddinExpress.MSO;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.EventHandling;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace galvadex.Client.COMAddin.OL
{
    public partial class AddinModule
    {
        void tmrNewAdminMsg_Tick(object sender, EventArgs e)
        {
            var performanceLogging = new PerformanceLogging();
            // The timer is stopped before doing any work, so each Start gives exactly one tick and
            // one pushed action, however long the action takes.
            tmrNewAdminMsg.Stop();

            // Registers compose action 1757 with an empty argument and hands the registry entry
            // straight to Composing.DoAction.
            Composing.DoAction(ComposeActionRegistry.Push(1757
                        , String.Empty));

            performanceLogging.WriteLog(
                new MethodsPerformanceLogModel()
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
        }

        /// <summary>
        /// Runs each time an item context menu is about to show, dropping any item remembered from
        /// an earlier right-click so stale selections are not acted on.
        /// </summary>
        void adxolEvents_ItemContextMenuDisplay(object sender, object commandBar, object target)
        {
            try
            {
                COlState.rightClickSelectedItem = null;
            }
            catch (Exception ex)
            {
                // A failure here is logged at info level only, so the context menu still opens.
                logger.Info(ex);
            }
        }


        #region Integration with Add-in Express automation model

        /// <summary>
        /// One-shot timer: the tick only turns the timer off and does no other work.
        /// </summary>
        private void tmrInitialize_Tick(object sender, EventArgs e)
        {
            tmrInitialize.Enabled = false;
        }

        [ComVisible(false)]
        public bool InitializeConfig()
        {
            try
            {
                var performanceLogging = new PerformanceLogging();
                // Bindings are loaded before COlState.Init and loaded again after it. The
                // emptiness check and the view model below therefore read the list as it stands
                // after Init ran.
                SecureAccountBinding.Load(true);
                
                COlState.email2Loaded = COlState.Init(this, _sADXVersion);
                SecureAccountBinding.Load(true);

                // With no bindings at all, older activations are converted into bindings, and the
                // view model gets null rather than an empty list.
                if (!SecureAccountBinding.All.Any())
                {
                    logger.Info("No accounts yet, upgrading activations from previous version.");
                    SecureAccountBindingCActivationConversions.UpgradeActivationsToBindings();
                    SecureMessageViewModel.SecureAccountBindings = null;
                }
                else
                {
                    SecureMessageViewModel.SecureAccountBindings = SecureAccountBinding.All;
                }

                CConfig.activations.activationsList.Values
                    .Select(a => new Guid(a.penGuid))
                    .Distinct()
                    .ToList();

                // Copies branding from each binding's service settings. A failure on one binding
                // is logged and the loop goes on to the next, so one bad account does not stop the
                // others.
                foreach (var accountBinding in SecureAccountBinding.All)
                {
                    try
                    {
                        accountBinding.Branding.Branding = accountBinding.ServiceSettings?.Branding;
                    }
                    catch (Exception ex)
                    {
                        logger.Info(ex, "Cannot load icons at this time.");
                    }
                }

                // Fire-and-forget background task that is never awaited. Bindings are refreshed
                // one after another, settings and aliases first and then images, and only after
                // all of them LoadPenIconsAndActivateRibbonButtons runs through Runner.Run. Any
                // exception inside ends the task with a warning and never reaches the caller.
                Task.Run(async () =>
                {
                    try
                    {
                        foreach (var binding in SecureAccountBinding.All)
                        {
                            await SecureAccountBinding.LoadSettingsAndAliases(binding, false);
                            await binding.Branding.RetrieveAllImageAsync();
                        }

                        await Runner.Run(() =>
                        {
                            LoadPenIconsAndActivateRibbonButtons();
                        });
                    }
                    catch (Exception error)
                    {
                        logger.Warn(error, "Issue loading account icons and ribbon buttons.");
                    }
                });

                // These run at once on the calling thread with whatever icons and settings are
                // already loaded; the background task above repeats the icon and ribbon work once
                // fresh data arrives.
                LoadPenIcons();
                LoadActivationRibbonButtons();
                ReloadRibbonDefaultPENIcon("InitializeConfig");

                // This check comes after the icon and ribbon setup, so the ribbon is drawn even
                // when Init failed. Returning here still runs the finally block, but HookupEvents
                // is skipped there.
                if (!COlState.email2Loaded)
                {
                    logger.Info("An unhandled error occurred while loading the Secure MS Outlook Toolbar settings. The galvadex functionality will be disabled for this session");
                    COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.ErrorLoading]);
                    return false;
                }

                // Takes the major number before the first dot of HostVersion. For example,
                // "10.0.6" gives 10, which is below 11, so the warning is shown, but loading
                // carries on rather than returning false.
                if (Convert.ToInt32(HostVersion.Split('.')[0]) < 11  /*Office 2003*/)
                {
                    COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.OutlookVersionCheck]);
                }

                // An empty or missing value stores visible as the default. The toolbar is then
                // shown only when the value that was read contains TOOLBAR_VISIBLE.
                string visStr = CRegistry.GetCUValue("F988ED3DC2");
                if (string.IsNullOrEmpty(visStr))
                {
                    SaveToolbarVisibility(true);
                }
                UpdateMainBarVisibility(!string.IsNullOrEmpty(visStr) && visStr.Contains(TOOLBAR_VISIBLE), "InitializeConfig", false);

                CustomizeMenus();

                // Sets the current thread's culture to the resource culture at the end of a
                // successful load.
                Thread.CurrentThread.CurrentCulture = SecMsgResources.Culture;

                performanceLogging.WriteLog(
                    new MethodsPerformanceLogModel()
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });

                return true;
            }
            catch (Exception ex)
            {
                logger.Info(ex);
                return false;
            }
            finally
            {
                // Events are hooked only when COlState.Init succeeded. Attach runs before Instance
                // is given its application handler.
                if (COlState.email2Loaded)
                {
                    HookupEvents();
                }

                CMailItemEventHandlerCollection.Attach(this.outlookApp);
                CMailItemEventHandlerCollection.Instance.Application = new CApplicationMailItemEventHandler();
            }
        }

        #endregion

        [ComVisible(false)]
        public void CustomizeMenus()
        {
            var log = new PerformanceLogging();
            // Show the tests menu only when enabled.
            rmnTests.Visible = Preferences.RuntimeOps.EnableTestMenu;

            // #1. Report online functionality does not exist in Outlook.
            ecbmiRepOnline.Visible = false;

            // #2. Check for updates functionality should only be available for clickonce and clicktwice deployment installs for Outlook
            CustomizeCheckForUpdatesRibbonButton(true);    // Conditions checked inside the function
            // The command-bar item uses the same deployment test that
            // CustomizeCheckForUpdatesRibbonButton applies to the ribbon button.
            ecbmiCheckForUpdates.Visible = COlState.isClickOnceDeployed || COlState.isClickTwiceDeployed;

            adxrbLiveChat.Visible = false;

            // #3. Check/hide help menu items based on what help links the package is licensed for
            CActivation activation = CConfig.GetDefaultActivation();
            // Without a default activation or its feature list, the help links are driven by a
            // feature list built from an empty dictionary, so every control still gets a value.
            if ((activation != null) && (activation.packageFeatures != null))
            {
                // The ribbon has no entry for helpItem2; that feature only drives the command-bar
                // item below.
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbHelpItem1, activation.packageFeatures.helpItem1);
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbHelpItem3, activation.packageFeatures.helpItem3);
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbHelpItem4, activation.packageFeatures.helpItem4);
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbHelpItem5, activation.packageFeatures.helpItem5);
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbPolicies, activation.packageFeatures.helpItem7Policies);
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbAbout, activation.packageFeatures.helpItem8About);

                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiHelpItem1, activation.packageFeatures.helpItem1);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiHelpItem2, activation.packageFeatures.helpItem2);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiHelpItem3, activation.packageFeatures.helpItem3);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiHelpItem4, activation.packageFeatures.helpItem4);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiHelpItem5, activation.packageFeatures.helpItem5);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiPolicies, activation.packageFeatures.helpItem7Policies);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiAbout, activation.packageFeatures.helpItem8About);
            }
            else
            {
                CActivation.PackageFeatureList p = new CActivation.PackageFeatureList(new Dictionary<string, Feature>());

                this.CustomizeHelpLink<ADXRibbonButton>(adxrbHelpItem1, p.helpItem1);
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbHelpItem3, p.helpItem3);
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbHelpItem4, p.helpItem4);
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbHelpItem5, p.helpItem5);
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbPolicies, p.helpItem7Policies);
                this.CustomizeHelpLink<ADXRibbonButton>(adxrbAbout, p.helpItem8About);

                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiHelpItem1, p.helpItem1);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiHelpItem2, p.helpItem2);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiHelpItem3, p.helpItem3);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiHelpItem4, p.helpItem4);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiHelpItem5, p.helpItem5);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiPolicies, p.helpItem7Policies);
                this.CustomizeHelpLink<ADXCommandBarButton>(ecbmiAbout, p.helpItem8About);
            }

            log.WriteLog(
                new MethodsPerformanceLogModel()
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
        }

        /// <summary>
        /// Chooses the ribbon layout. No activated account gives the deactivated layout. An
        /// activated default account gives the layout for its product type. If activated accounts
        /// exist but the default one is not activated, neither branch runs and only the
        /// send-for-approval buttons are updated.
        /// </summary>
        public void CustomizeUI()
        {
            var log = new PerformanceLogging();
            // Store title before changing and use it to restore to default if something goes wrong.
            string defaultaRibbonTitle = rtabEmail2ExplorerTab.Caption;
            UserGroupEnum userGroup = UserGroupEnum.EdocUser;

            try
            {
                var available = SecureAccountBinding.Activated;

                if (!available.Any())
                {
                    CustomizeUIDeactivatedState();
                }
                else
                {
                    var loggedIn = SecureAccountBinding.Default?.IsActivated ?? false;
                    if (loggedIn)
                    {
                        // Parses the user group name from the default account's settings; a
                        // missing name is parsed as an empty string.
                        Enum.TryParse(SecureAccountBinding.Default?.UserSettings?.UserGroup.Type ?? "", out userGroup);

                        // A null ServiceSettings or ProductType falls to the default case.
                        // SecureWebmail and SecureFileSharing share one layout, and
                        // SecureLargeFile also applies the new-secure-button rule.
                        switch (SecureAccountBinding.Default?.ServiceSettings?.ProductType)
                        {
                            case ProductTypeEnum.EmailMessagePrivacy:
                                CustomizeUiEmailMessagePrivacyProductType();
                                break;

                            case ProductTypeEnum.SecureWebmail:
                            case ProductTypeEnum.SecureFileSharing:
                                CustomizeUiSecureFileSharingKindProductType();
                                break;

                            case ProductTypeEnum.SecureLargeFile:
                                CustomizeUiSecureLargeFileProductType();
                                CustomizeNewSecureRibbonButtons(SecureAccountBinding.Default?.ServiceSettings);
                                break;
                            default:
                                // Any product type not listed is logged and then shown with the
                                // email message privacy layout.
                                logger.Warn("Can't identified product type of user acount, product type is set to: " + (SecureAccountBinding.Default?.ServiceSettings?.ProductType.ToString() ?? "unknown"));
                                CustomizeUiEmailMessagePrivacyProductType();
                                break;
                        }
                    }
                }

                // Runs on every path, including the deactivated one. There the default account or
                // its settings may be null, which turns every send-for-approval button off.
                CustomizeSendForApprovalButtons(SecureAccountBinding.Default?.ServiceSettings);

                log.WriteLog(
                    new MethodsPerformanceLogModel()
                    {
                        MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
                    });
            }
            catch (Exception ex)
            {
                // Any exception during customization is logged as a warning with the current and
                // the earlier tab caption and is not rethrown.
                logger.Warn(ex, "Can't set ribbon title from " + rtabEmail2ExplorerTab.Caption + " to " + defaultaRibbonTitle);
            }
        }

        /// <summary>
        /// Only retitles the explorer tab with the large-file resource text; no buttons are
        /// changed.
        /// </summary>
        public void CustomizeEmailSecureLargeFileProductType()
        {
            var log = new PerformanceLogging();

            string explorerTabRibbonTitle = SecMsgAddinResourceKey.Ribbon.ExplorerTab.SecureLargeFile;
            CustomizeExplorerTab(explorerTabRibbonTitle);

            log.WriteLog(
                new MethodsPerformanceLogModel()
                {
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
        }


        

        /// <summary>
        /// Layout for when no account is activated: hides the home group, the new, share, folder,
        /// approval, update, help and MFA controls in both explorer and compose ribbons, and sets
        /// the deactivated captions.
        /// </summary>
        private void CustomizeUIDeactivatedState()
        {
            var log = new PerformanceLogging();
            // What the ribbonbar and ribbon buttons should look like when the user is not logged in.
            string explorerTabRibbonTitle = SecMsgAddinResourceKey.Ribbon.ExplorerTab.NoDefaultPortal;
            string userAccountsCaption = SecMsgAddinResourceKey.Ribbon.Accounts.EmailMessagePrivacy;

            CustomizeExplorerTab(explorerTabRibbonTitle);
            CustomizeUserAccounts(userAccountsCaption);
            CustomizeHomeRibbonButtons(visibility: false);
            CustomizeNewSecureRibbonButton(visibility: false);
            // A null caption key leaves the web client menu's caption as it was and only hides it.
            CustomizeSecureWebmailRibbonButton(false, null);
            CustomizeShareSecureFileRibbonButton(false);
            CustomizeShareFolderRibbonButton(false);
            CustomizeSendDocumentsForApprovalRibbonButton(false);
            CustomizeCheckForUpdatesRibbonButton(false);
            CustomizeOnlineHelpMenuItem(false);
            CustomizeMfaButtons(false);
            CustomizeShareSecureFileMessageComposeRibbonButtons(visibility: false);
            CustomizeShareFolderMessageComposeRibbonButtons(visibility: false);
            CustomizeSendDocumentsForApprovalMessageComposeRibbonButtons(visibility: false);

            // Hide some ribbon menu seperators if we are not logged in.
            adxRibbonSeparator3.Visible = false;
            adxRibbonSeparator2.Visible = false;
            adxRibbonSeparator1.Visible = false;

            log.WriteLog(
                new MethodsPerformanceLogModel()
                {
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
        }

        /// <summary>
        /// Shared button set for a logged-in account. SecureLargeFile hides the new-secure and
        /// send-for-approval buttons, and every other product type shows them. The product routines
        /// run this first and then override parts of it.
        /// </summary>
        private void CustomizeUIActivatedState(ProductTypeEnum productType)
        {
            var log = new PerformanceLogging();
            // A helper function that is not meant to be used independently. Called by genric product type customizations.
            // What the ribbonbar and ribbon buttons should look like when the user is logged in.
            CustomizeNewSecureRibbonButton(visibility: productType != ProductTypeEnum.SecureLargeFile);
            CustomizeShareSecureFileRibbonButton(visibility: true);
            CustomizeSendDocumentsForApprovalRibbonButton(visibility: productType != ProductTypeEnum.SecureLargeFile);
            CustomizeCheckForUpdatesRibbonButton(visibility: true);
            CustomizeShareSecureFileMessageComposeRibbonButtons(visibility: true);
            CustomizeSendDocumentsForApprovalMessageComposeRibbonButtons(visibility: productType != ProductTypeEnum.SecureLargeFile);

            var sab = SecureAccountBinding.Default;
            if (sab != null)
            {
                // A feature the service settings do not name counts as off.
                var allowFolders = (bool)sab.ServiceSettings?.SecureLargeFiles && (bool)sab.ServiceSettings?.EnableAttachFolder;

                // The single MFA button depends on the default account, and the list of other
                // MFA-capable accounts decides whether the menu is used instead.
                CustomizeMfaButtons(IsAccountMfaAvailable(sab), SecureAccountBinding.Available
                        .Where(account => IsAccountMfaAvailable(account)).ToList());
                CustomizeShareFolderRibbonButton(visibility: allowFolders);
                CustomizeShareFolderMessageComposeRibbonButtons(visibility: allowFolders);
            }
            else
            {
                // With no default account, MFA is hidden and the explorer folder button is hidden;
                // the compose folder buttons are left as they were.
                CustomizeMfaButtons(false);
                CustomizeShareFolderRibbonButton(visibility: false);
            }

            adxRibbonSeparator3.Visible = true;
            adxRibbonSeparator2.Visible = true;
            adxRibbonSeparator1.Visible = true;

            log.WriteLog(
                new MethodsPerformanceLogModel()
                {
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
        }

        /// <summary>
        /// An account offers MFA only if the service enables MFA, the user has MFA on, a session
        /// token exists and the account is not blocked. A null anywhere along these paths counts as
        /// not available.
        /// </summary>
        private bool IsAccountMfaAvailable(SecureAccountBinding b)
        {
            if (b == null)
            {
                return false; // eg when dialog being opened and default not set yet (can't delete last one), toggle MFAed ones interpreted as default needed.
            }

            if (b.ServiceSettings?.EnableMfa?.Enabled == true
                && (b.UserSettings?.EnableMfa ?? false)
                && b.SessionToken != null)
            {
                return !b.IsBlocked;
            }

            return false;
        }

        /// <summary>
        /// Runs the shared activated step, then shows the home group and sets the email privacy
        /// captions.
        /// </summary>
        public void CustomizeUiEmailMessagePrivacyProductType()
        {
            var log = new PerformanceLogging();
            CustomizeUIActivatedState(ProductTypeEnum.EmailMessagePrivacy); // Calling the gensensitive code genric routine.

            string explorerTabRibbonTitle = SecMsgAddinResourceKey.Ribbon.ExplorerTab.EmailMessagePrivacy;
            string userAccountsCaption = SecMsgAddinResourceKey.Ribbon.Accounts.EmailMessagePrivacy;
            string secureWebmailCaption = SecMsgAddinResourceKey.Ribbon.SecureWebmail.EmailMessagePrivacy;

            CustomizeHomeRibbonButtons(visibility: true);
            CustomizeExplorerTab(explorerTabRibbonTitle);
            CustomizeUserAccounts(userAccountsCaption);
            CustomizeSecureWebmailRibbonButton(true, secureWebmailCaption);

            log.WriteLog(
                new MethodsPerformanceLogModel()
                {
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
        }

        public void CustomizeUiSecureFileSharingKindProductType()
        {
            var log = new PerformanceLogging();
            CustomizeUIActivatedState(ProductTypeEnum.SecureFileSharing); // Calling the gensensitive code genric routine.

            string explorerTabRibbonTitle = SecMsgAddinResourceKey.Ribbon.ExplorerTab.SecureFileSharing;
            string userAccountsCaption = SecMsgAddinResourceKey.Ribbon.Accounts.SecureFileSharing;
            string secureWebmailCaption = SecMsgAddinResourceKey.Ribbon.SecureWebmail.SecureFileSharing;

            // File-sharing accounts do not get the home ribbon group.
            CustomizeHomeRibbonButtons(visibility: false);
            CustomizeExplorerTab(explorerTabRibbonTitle);
            CustomizeUserAccounts(userAccountsCaption);
            CustomizeSecureWebmailRibbonButton(true, secureWebmailCaption);
            CustomizeNewSecureRibbonButton(visibility: false);

            log.WriteLog(
                new MethodsPerformanceLogModel()
                {
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
        }

        /// <summary>
        /// Unlike the other product routines, this one never touches the home group, so the group
        /// keeps whatever visibility an earlier call left. It also writes no performance log.
        /// </summary>
        public void CustomizeUiSecureLargeFileProductType()
        {
            CustomizeUIActivatedState(ProductTypeEnum.SecureLargeFile); // Calling the gensensitive code genric routine.

            string explorerTabRibbonTitle = SecMsgAddinResourceKey.Ribbon.ExplorerTab.SecureLargeFile;
            string userAccountsCaption = SecMsgAddinResourceKey.Ribbon.Accounts.SecureLargeFile;
            string secureWebmailCaption = SecMsgAddinResourceKey.Ribbon.SecureWebmail.SecureLargeFile;

            CustomizeExplorerTab(explorerTabRibbonTitle);
            CustomizeUserAccounts(userAccountsCaption);
            CustomizeSecureWebmailRibbonButton(true, secureWebmailCaption);
        }

        #region Utility functions made accessible for Wizards.
        /// <summary>
        /// Read-only access to ribbon controls so wizards can read or change them from outside the
        /// module.
        /// </summary>
        public ADXRibbonButton AdxrbSendDocsForApprovalExplorer2
        {
            get
            {
                return this.adxrbSendDocsForApprovalExplorer2;
            }
        }

        public ADXRibbonButton AdxrbSendDocsForApprovalExplorer
        {
            get
            {
                return this.adxrbSendDocsForApprovalExplorer;
            }
        }

        public ADXRibbonButton AdxrbSendDocForApproval
        {
            get
            {
                return this.adxrbSendDocForApproval;
            }
        }

        public ADXRibbonButton AdxrbSendDocForApprovalInsertTab
        {
            get
            {
                return this.adxrbSendDocForApprovalInsertTab;
            }
        }

        public ADXRibbonButton AdxrbSendDocsForApprovalExplorer3
        {
            get
            {
                return this.adxrbSendDocsForApprovalExplorer3;
            }
        }

        public ADXRibbonButton AdxrbNewExplorerHomeTab
        {
            get
            {
                return this.adxrbNewExplorerHomeTab;
            }
        }

        public ADXRibbonButton AdxrbNewPelleMexTab
        {
            get
            {
                return this.adxrbNewPelleMexTab;
            }
        }

        public ADXRibbonSeparator AdxRibbonSeparator4
        {
            get
            {
                return this.adxRibbonSeparator4;
            }
        }

        public ADXRibbonTab RtabEmail2ExplorerTab
        {
            get
            {
                return this.rtabEmail2ExplorerTab;
            }
        }

        public ADXRibbonButton AdxrbEmail2Accounts
        {
            get { return adxrbEmail2Accounts; }
        }

        public ADXRibbonMenu RmnWebClient
        {
            get { return rmnWebClient; }
        }

        public ADXRibbonMenu RmnMfa
        {
            get { return rmnMfa; }
        }

        #endregion

        // Granular, somewhat generic, container functions, related to ui customization. The primary function has the entire ui related to a particular
        // product type and those functions are called from CustomizeUIDeactiveState or CustomizeUiActivatedState.
        public void CustomizeSendForApprovalButtons(GetServiceSettingsResponse serviceSettings)
        {
            var log = new PerformanceLogging();
            bool dataSendForApproval = serviceSettings?.ESignatureCompose?.Enabled ?? false;

            // A missing registry value counts as false, so by default the buttons are enabled or
            // disabled rather than hidden.
            if (RegistryUtils.HideButtonsForSendDocumentsForApproval ?? false)
            {
                adxrbSendDocsForApprovalExplorer2.Visible = dataSendForApproval; // Critical: Don't use enable/disabled. This way M$ does not hang or show remanent temporary data.
                adxrbSendDocsForApprovalExplorer.Visible = dataSendForApproval;
                adxrbSendDocForApproval.Visible = dataSendForApproval;
                adxrbSendDocForApprovalInsertTab.Visible = dataSendForApproval;
                adxrbSendDocsForApprovalExplorer3.Visible = dataSendForApproval;

            }
            else
            {
                // Only four buttons are covered in this branch; the Explorer3 button keeps its
                // current state.
                adxrbSendDocsForApprovalExplorer2.Enabled = dataSendForApproval;
                adxrbSendDocsForApprovalExplorer.Enabled = dataSendForApproval;
                adxrbSendDocForApproval.Enabled = dataSendForApproval;
                adxrbSendDocForApprovalInsertTab.Enabled = dataSendForApproval;
            }

            log.WriteLog(
                new MethodsPerformanceLogModel()
                {
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
        }

        /// <summary>
        /// The argument is a resource key; the localized text looked up with it becomes the tab
        /// caption.
        /// </summary>
        void CustomizeExplorerTab(string ribbonTitle)
        {
            rtabEmail2ExplorerTab.Caption = SecMsgResources.Instance[ribbonTitle];
        }

        void CustomizeUserAccounts(string userAccountsCaption)
        {
            adxrbEmail2Accounts.Caption = SecMsgResources.Instance[userAccountsCaption];
        }

        void CustomizeHomeRibbonButtons(bool visibility)
        {
            this.rgNewEmail2Group.Visible = visibility;
        }

        void CustomizeNewSecureRibbonButton(bool visibility)
        {
            adxrbNewPelleMexTab.Visible = visibility;
        }

        public void CustomizeNewSecureRibbonButtons(GetServiceSettingsResponse serviceSettings)
        {
            // A missing registry value counts as true here. When the account is linked to the
            // portal, both new-secure buttons and the separator are hidden. When the flag is
            // false, nothing changes. serviceSettings is read without a null check.
            if (RegistryUtils.HideNewSecureButtons ?? true)
            {
                bool dataNewSecureMesVisibility = !serviceSettings.IsLinkedToBellalioPortPortal;
                adxrbNewExplorerHomeTab.Visible = dataNewSecureMesVisibility;
                adxrbNewPelleMexTab.Visible = dataNewSecureMesVisibility;
                adxRibbonSeparator4.Visible = dataNewSecureMesVisibility;
            }
        }

        public void CustomizeOnlineHelpMenuItem(bool visible)
        {
            adxrbHelpItem1.Visible = visible;
        }

        /// <summary>
        /// If the default account lacks MFA, both the button and the menu are hidden. Otherwise
        /// more than one MFA account shows the menu, for example two accounts give the menu. One
        /// account or a null list shows the single button, described with the default account's
        /// key.
        /// </summary>
        public void CustomizeMfaButtons(bool defaultAccountmfaButtonVisible, List<SecureAccountBinding> availableMfaAccountBindings = null)
        {
            if (defaultAccountmfaButtonVisible == false)
            {
                adxrbMfa.Visible = false;
                rmnMfa.Visible = false;
            }
            else
            {
                if (availableMfaAccountBindings != null && availableMfaAccountBindings.Count > 1)
                {
                    adxrbMfa.Visible = false;
                    rmnMfa.Visible = true;
                }
                else
                {
                    adxrbMfa.Visible = true;
                    rmnMfa.Visible = false;
                    adxrbMfa.Description = SecureAccountBinding.Default?.GetKey();
                }
            }
        }

        /// <summary>
        /// Visibility is always applied, but the caption is replaced only when a caption key is
        /// given.
        /// </summary>
        void CustomizeSecureWebmailRibbonButton(bool visibility, string secureWebmailCaption)
        {
            rmnWebClient.Visible = visibility;

            if (secureWebmailCaption != null)
            {
                rmnWebClient.Caption = SecMsgResources.Instance[secureWebmailCaption];
            }
        }

        void CustomizeShareSecureFileRibbonButton(bool visibility)
        {
            adxrbShareFileExplorer.Visible = visibility;
        }

        void CustomizeShareFolderRibbonButton(bool visibility)
        {
            adxrbShareFolderExplorer.Visible = visibility;
        }

        void CustomizeSendDocumentsForApprovalRibbonButton(bool visibility)
        {
            adxrbSendDocsForApprovalExplorer.Visible = visibility;
        }

        /// <summary>
        /// Passing true shows the button only for ClickOnce or ClickTwice deployments; passing
        /// false always hides it.
        /// </summary>
        void CustomizeCheckForUpdatesRibbonButton(bool visibility)
        {
            adxrbCheckForUpdates.Visible = visibility ? (COlState.isClickOnceDeployed || COlState.isClickTwiceDeployed) : false;
        }
    }
}
