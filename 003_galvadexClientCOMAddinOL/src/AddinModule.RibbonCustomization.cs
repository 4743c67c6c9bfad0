/*
 * Adjusts the add-in's ribbon and command-bar buttons and finds the pane forms that Add-in Express
 * hosts in Outlook windows. Button visibility and enabled state follow an account binding's
 * service settings, and help-link buttons take their caption and visibility from a feature flag.
 * Built-in controls and explorer menu items are wired to the shared COlUIHandler, and built-in
 * command-bar buttons can have their OnAction cleared. The lookups scan form-instance collections
 * in index order and return the first match by window handle, page, message or predicate, or null.
 * Many methods create a PerformanceLogging object on entry and write the method name and declaring
 * type just before they return.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Views.ContentViews.Pages;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Panes;
using NLog;
using Newtonsoft.Json;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using SecMsg.ClientLib.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Web;
using AddinExpress.MSO;
using AddinExpress.OL;
using ImpromptuInterface;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SecureMessaging.Messaging.API.ServiceModel;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using SecMsg.ClientLib.Models;
using Fasterflect;
using torvelia.Client.ToolbarUi.Dialogs.WPF;

namespace galvadex.Client.COMAddin.OL
{
	/// <summary>	
	///   Add-in Express Outlook Add-in Module
	/// </summary>
	public partial class AddinModule : ADXAddinModule
	{
		#region customize ribbon button visibility
		/// <summary>
		/// Gives all four Share Secure File buttons, on both inspector and explorer ribbons, the
		/// same visibility.
		/// </summary>
		private void CustomizeShareSecureFileMessageComposeRibbonButtons(bool visibility)
		{
			adxrbShareSecureFile.Visible = visibility;
			adxrbShareSecureFile2.Visible = visibility;
			adxrbShareFileExplorer2.Visible = visibility;
			adxrbShareFileExplorer3.Visible = visibility;
		}

		/// <summary>
		/// Gives all four Share Folder buttons, on the inspector and explorer message, insert and
		/// home tabs, one shared visibility value.
		/// </summary>
		private void CustomizeShareFolderMessageComposeRibbonButtons(bool visibility)
		{
			adxrbShareFolderInspectorMessageTab.Visible = visibility;
			adxrbShareFolderInspectorInsertTab.Visible = visibility;
			adxrbShareFolderExplorerHomeTab.Visible = visibility;
			adxrbShareFolderExplorerMessageTab.Visible = visibility;
		}

		/// <summary>
		/// Gives all four Send Documents for Approval buttons, on inspector and explorer ribbons,
		/// the same visibility.
		/// </summary>
		private void CustomizeSendDocumentsForApprovalMessageComposeRibbonButtons(bool visibility)
		{
			adxrbSendDocForApproval.Visible = visibility;
			adxrbSendDocForApprovalInsertTab.Visible = visibility;
			adxrbSendDocsForApprovalExplorer2.Visible = visibility;
			adxrbSendDocsForApprovalExplorer3.Visible = visibility;
		}
		#endregion

		/// <summary>
		/// Enables the inspector-side approval buttons and folder-sharing buttons from the given
		/// binding's service settings. Any exception is logged as a warning, and the buttons keep
		/// whatever state they had before.
		/// </summary>
		public void CustomizeInspectorRibbonButtonsAccordingServiceSettings(IAccountBinding secureAccountBinding)
		{
			try
			{
				// A null binding yields false here through the null-conditional and
				// null-coalescing operators.
				var isSendDocForApprovalAllowed = secureAccountBinding?.ServiceSettings.ESignatureCompose.Enabled ?? false;
				// Folder sharing needs both SecureLargeFiles and EnableAttachFolder to be true.
				// The binding is dereferenced directly, and the nullable results are cast to bool,
				// so a null binding or null settings throws here and control goes to the catch.
				var isShareFolderAllowed = (bool)secureAccountBinding.ServiceSettings?.SecureLargeFiles &&
										   (bool)secureAccountBinding.ServiceSettings?.EnableAttachFolder;

				adxrbSendDocForApproval.Enabled = isSendDocForApprovalAllowed;
				adxrbSendDocForApprovalInsertTab.Enabled = isSendDocForApprovalAllowed;

				adxrbShareFolderInspectorMessageTab.Enabled = isShareFolderAllowed;
				adxrbShareFolderInspectorInsertTab.Enabled = isShareFolderAllowed;
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "Can't configure buttons on the Inspector command bar.");
			}
		}

		/// <summary>
		/// Does the same job as the inspector version for the two inline-response explorer buttons.
		/// It uses the same settings rules, and any exception is logged rather than rethrown.
		/// </summary>
		public void CustomizeExplorerRibbonButtonsAccordingServiceSettings(IAccountBinding secureAccountBinding)
		{
			try
			{
				adxrbSendDocsForApprovalExplorer3.Enabled = secureAccountBinding?.ServiceSettings.ESignatureCompose.Enabled ?? false;
				// As on the inspector side, both large-file and attach-folder settings must be
				// true. A null binding or null settings throws here and the exception is caught
				// below.
				adxrbShareFolderExplorerMessageTab.Enabled = (bool)secureAccountBinding.ServiceSettings?.SecureLargeFiles &&
															 (bool)secureAccountBinding.ServiceSettings?.EnableAttachFolder;
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "Can't configure buttons on the inline Explorer response command bar.");
			}
		}

		/// <summary>
		/// Ribbon callback that decides the Enabled value of the Send Doc for Approval button each
		/// time the ribbon asks for it. Only an Enabled query in an Inspector context holding a
		/// MailItem changes e.Value. Every other case leaves e.Value as Add-in Express supplied it.
		/// </summary>
		private void adxrbSendDocForApproval_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
			{
				Inspector inspector = e.Context as Inspector;
				if (inspector != null)
				{
					try
					{
						MailItem mailItem = inspector.CurrentItem as MailItem;
						if (mailItem != null)
						{
							// Finds the account binding of the open message view model whose
							// OutlookId matches this item. If no view model matches, or the match
							// has no binding, the default account binding is used instead.
							var torveliaMailItemId = mailItem.GetTorveliaItemId();
							var binding = SecureMessageViewModel.All.FirstOrDefault(v => v.OutlookId == torveliaMailItemId)?.Binding;
							if (binding == null)
							{
								binding = SecureAccountBinding.All.FirstOrDefault(b => b.IsDefault);
							}

							var userType = binding?.UserSettings?.UserGroup.Type ?? "";
							UserGroupEnum userGroupEnum;
							Enum.TryParse(userType, out userGroupEnum);

							// Comparing with true maps a missing binding or missing settings to
							// false, so the button is disabled instead of an exception being
							// thrown.
							e.Value = binding?.ServiceSettings?.ESignatureCompose.Enabled == true;
							// This early return skips the performance log written at the end of
							// the method.
							return;
						}
					}
					catch (Exception ex)
					{
						logger.Warn(ex, "Can't configure the SendDocForApproval buttons on the Inspector command bar.");
					}
				}
			}
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
		}

		/// <summary>
		/// T is unconstrained, so the button is cast through object to reach Caption and Visible.
		/// Types other than ADXRibbonButton and ADXCommandBarButton are left untouched.
		/// </summary>
		private void CustomizeHelpLink<T>(T adxButton, Feature feature)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			// A null feature returns at once, leaving caption and visibility unchanged and writing
			// no performance log.
			if (feature == null)
			{
				return;
			}
			// The link counts only when the flag is on and both the custom text and the external
			// link are non-empty. Example: value true, customText "Help", extLink empty gives
			// false, so the button is hidden and keeps its old caption.
			bool actual = (feature.value && feature.uiAttributes != null) && 
				!string.IsNullOrEmpty(feature.uiAttributes.customText) 
				&& !string.IsNullOrEmpty(feature.uiAttributes.extLink);
			if (actual)
			{
				if (adxButton is ADXRibbonButton)
				{
					((ADXRibbonButton)((object)adxButton)).Caption = feature.uiAttributes.customText;
				}
				else if (adxButton is ADXCommandBarButton)
				{
					((ADXCommandBarButton)((object)adxButton)).Caption = feature.uiAttributes.customText;
				}
			}

			// Visibility is always set from the computed flag, so a button that was shown before
			// is hidden once the feature no longer qualifies.
			if (adxButton is ADXRibbonButton)
			{
				((ADXRibbonButton)((object)adxButton)).Visible = actual;
			}
			else if (adxButton is ADXCommandBarButton)
			{
				((ADXCommandBarButton)((object)adxButton)).Visible = actual;
			}
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
		}

		#region Private implementation ......................................  

		/// <summary>
		/// Routes item send, the three built-in explorer actions and every explorer menu item to
		/// COlUIHandler. Each += adds another delegate, so calling this twice would make each
		/// handler run twice per event.
		/// </summary>
		private void HookupEvents()
		{
			adxolEvents.ItemSend += COlUIHandler.ItemSend;

			bicExplorerNew.ActionEx += COlUIHandler.BuiltInControl_ActionEx;
			bicExplorerForwardAsAttach.ActionEx += COlUIHandler.BuiltInControl_ActionEx;
			bicExplorerForwardItems.ActionEx += COlUIHandler.BuiltInControl_ActionEx;

			ecbmiHelpItem1.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiHelpItem2.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiHelpItem3.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiHelpItem4.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiHelpItem5.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiCheckForUpdates.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiPreferences.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiAccounts.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiReportBug.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiPolicies.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiAbout.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiInviteFriends.Click += COlUIHandler.btnExplorerMenuItem_Click;
			ecbmiRepOnline.Click += COlUIHandler.btnExplorerMenuItem_Click;
		}

		/// <summary>
		/// Turns the toolbar on when the toggle menu item is not in the pressed state, and reports
		/// the user interaction first.
		/// </summary>
		private void ecbmiToggleToolbar_Click(object sender)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			RaiseUserInteraction();
			UpdateMainBarVisibility(ecbmiToggleToolbar.State != Microsoft.Office.Core.MsoButtonState.msoButtonDown, nameof(ecbmiToggleToolbar_Click), true);
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
		}
		 
		#region anything else

		/// <summary>
		/// Writes only the name of the calling source to the info log.
		/// </summary>
		private void UpdateMainBarVisibility(bool bVisible, string sSource, bool bWarnUser)
		{
			logger.Info("UpdateMainBarVisibility called from " + sSource);
		}
		#endregion

		// This method may be used by external code, for example to 
		// create a button on a toolbar
		public ADXCommandBarButton AddCommandBarButton()
		{ return new ADXCommandBarButton(this.components); }

		// This method may be used by external code, for example to 
		// create a popup/submenu on a toolbar
		public ADXCommandBarPopup AddCommandBarPopup()
		{ return new ADXCommandBarPopup(this.components); }

		/// <summary>
		/// Clears OnAction on each given built-in control that is a CommandBarButton with a
		/// non-null OnAction. Null entries and other control types are skipped. A failure on one
		/// control is logged at info level and the loop continues with the next one.
		/// </summary>
		private void ResetBuiltInControls(params ADXBuiltInControl[] aoBuiltInControls)
		{
			Microsoft.Office.Core.CommandBarButton objCB = null;

			try
			{
				// The security warning is turned off around the COM property writes, and the
				// finally block turns it back on even if the loop throws.
				this.DisableSecWarning();

				foreach (ADXBuiltInControl bic in aoBuiltInControls)
				{
					if (bic == null)
						continue;
					try
					{
						objCB = bic.ControlObj as Microsoft.Office.Core.CommandBarButton;

						if (objCB == null || objCB.OnAction == null)
							continue;
						try
						{
							objCB.OnAction = string.Empty;
						}
						catch (Exception e2)
						{
							logger.Info(e2, "ResetBuiltInControl (id: " + bic.Id.ToString() + ")");
						}
					}
					catch (Exception ex)
					{
						logger.Info(ex);
					}
				}
			}
			finally
			{
				this.EnableSecWarning();
			}
		}

		#region browser extension tasking

		/// <summary>
		/// Matches the given explorer to a reading-pane form by comparing window handles. It
		/// returns the first form whose explorer has the same handle, or null when none does.
		/// </summary>
		[ComVisible(false)]
		public ExplorerReadingPaneForm GetReadingPaneForm(Microsoft.Office.Interop.Outlook._Explorer explorer)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			int winHandle = GetWindowHandle(explorer);
			for (int i = 0; i < paneReadingExplorerPanel.FormInstanceCount; i++)
			{
				// Each form's ExplorerObj is cast to _Explorer before its handle is taken, so a
				// form bound to another window type would throw here.
				if (GetWindowHandle((Microsoft.Office.Interop.Outlook._Explorer)paneReadingExplorerPanel.FormInstances(i).ExplorerObj) == winHandle)
				{
					performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
					return paneReadingExplorerPanel.FormInstances(i) as ExplorerReadingPaneForm;
				}
			}
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
			return null;
		}

		/// <summary>
		/// Finds the content pane form that hosts the given page.
		/// </summary>
		public MessageContentPaneForm FindContentPane(FrameworkElement p)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			for (int i = 0; i < adxOlFormsCollectionItem1.FormInstanceCount; i++)
			{
				var mcp = adxOlFormsCollectionItem1.FormInstances(i) as MessageContentPaneForm;
				if (mcp != null && mcp.CurrentPage == p)
				{
					performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
					return mcp;
				}
			}
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
			return null;
		}

		/// <summary>
		/// Prefers an open page dialog that shows the message, unless skipDialogs is set, and
		/// otherwise searches the content panes of the current module instance. The message is
		/// matched by equality with msg through TestMessage.
		/// </summary>
		public static IContentViewPage FindContentPane(SecureMessageViewModel msg, bool skipDialogs = false)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			if (!skipDialogs)
			{
				// this is trying to determine if the dialog has the message in question.
				var dialog = torvelia.Client.ToolbarUi.Dialogs.WPF.PageDialog.FindDialog((pd) => pd.TestMessage((other) => other == msg));
				if (dialog != null)
				{
					performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
					return dialog;
				}
			}
			// The performance log is written before the pane search below runs, so the time of
			// that search is not part of this entry.
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
			// Uses the predicate overload below, so the result is the first
			// MessageContentPaneForm, in index order, that holds the message.
			return CurrentInstance.FindContentPane((candidatePane) =>
			{
				if (candidatePane.TestMessage((other) => other == msg))
				{
					return true;
				}
				return false;
			});
		}


		/// <summary>
		/// Runs matchFunc on each MessageContentPaneForm in the main content-pane collection and
		/// returns the first one it accepts. Instances of other types are skipped without calling
		/// the predicate.
		/// </summary>
		public MessageContentPaneForm FindContentPane(Func<MessageContentPaneForm, bool> matchFunc)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			for (int i = 0; i < adxOlFormsCollectionItem1.FormInstanceCount; i++)
			{
				var mcp = adxOlFormsCollectionItem1.FormInstances(i) as MessageContentPaneForm;
				if (mcp != null && matchFunc(mcp))
				{
					performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
					return mcp;
				}
			}
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
			return null;
		}

		/// <summary>
		/// Finds the bottom reading-pane form attached to the given Outlook window by comparing its
		/// CurrentOutlookWindowHandle with the window's handle.
		/// </summary>
		public MessageContentPaneForm GetBottomContentPane(object OutlookWindow)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			// A null window returns null before any handle lookup, and no performance log is
			// written on this path.
			if (OutlookWindow == null)
			{
				return null;
			}
			IntPtr hWnd = new IntPtr();
			if (OutlookWindow != null)
			{
				hWnd = (IntPtr)GetWindowHandle(OutlookWindow);
			}
			for (int i = 0; i < adxOlFormsCollectionItemBottomReadingPane.FormInstanceCount; i++)
			{
				var mcp = adxOlFormsCollectionItemBottomReadingPane.FormInstances(i) as MessageContentPaneForm;
				if (mcp != null && (IntPtr)mcp.CurrentOutlookWindowHandle == hWnd)
				{
					performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
					return mcp;
				}
			}
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
			return null;
		}

		/// <summary>
		/// Works like the predicate overload of FindContentPane, but searches the bottom
		/// reading-pane collection instead of the main content-pane collection.
		/// </summary>
		public MessageContentPaneForm FindBottomContentPane(Func<MessageContentPaneForm, bool> matchFunc)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			for (int i = 0; i < adxOlFormsCollectionItemBottomReadingPane.FormInstanceCount; i++)
			{
				var mcp = adxOlFormsCollectionItemBottomReadingPane.FormInstances(i) as MessageContentPaneForm;
				if (mcp != null && matchFunc(mcp))
				{
					performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
					return mcp;
				}
			}
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
			return null;
		}

		/// <summary>
		/// Works like GetBottomContentPane, but searches the main content-pane collection. A null
		/// window returns null at once.
		/// </summary>
		public MessageContentPaneForm GetContentPane(object OutlookWindow)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			if (OutlookWindow == null)
			{
				return null;
			}
			IntPtr hWnd = new IntPtr();
			if (OutlookWindow != null)
			{
				hWnd = (IntPtr)GetWindowHandle(OutlookWindow);
			}

			for (int i = 0; i < adxOlFormsCollectionItem1.FormInstanceCount; i++)
			{
				var mcp = adxOlFormsCollectionItem1.FormInstances(i) as MessageContentPaneForm;
				// Both handles are compared as IntPtr, so the int handle from GetWindowHandle and
				// the stored handle must hold the same value.
				if (mcp != null && (IntPtr)mcp.CurrentOutlookWindowHandle == hWnd)
				{
					performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
					return mcp;
				}
			}
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
			return null;
		}


		#endregion


		/// <summary>
		/// Returns the active explorer pellemex form whose cached explorer handle equals the
		/// given explorer's handle. A null explorer means the active explorer.
		/// </summary>
		[ComVisible(false)]
		public AddinExpress.OL.ADXOlForm GetActiveExplorerPelleMexPane(Microsoft.Office.Interop.Outlook._Explorer explorer)
		{
			// Searches every item of the pane collection and each of its instances, and considers
			// only active olfrmExplorerDS forms.
			PerformanceLogging performanceLogging = new PerformanceLogging();
			int explViewHandle = -1; 
			if (explorer == null)
			{
				// A null explorer means the currently active explorer, so its handle becomes the
				// target.
				explViewHandle = GetActiveExplorerHandle();
			}
			else
			{
				explViewHandle = GetWindowHandle(explorer);
			}

			// Find the explorer with the corresponding window handle
			for (int i = 0; i < adxolfrmPanes.Items.Count; i++)
			{
				for (int j = 0; j < adxolfrmPanes.Items[i].FormInstanceCount; j++)
				{
					AddinExpress.OL.ADXOlForm frm = adxolfrmPanes.Items[i].FormInstances(j) as AddinExpress.OL.ADXOlForm;
					if (frm != null && frm.Active && frm is olfrmExplorerDS)
					{
						// The first active explorer form found without an ExplorerObj ends the
						// whole search with null, even if a later form would have matched.
						if (frm.ExplorerObj == null)
						{
							performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
							logger.Info("AddinModule.GetActivePelleMexPane found an active explorer instance but the ExplorerObj reference is null");
							return null;
						}

						// The olfrmExplorerDS derives from ADXOlForm just to get the right infrastructure for creating ADXOlFormsCollection
						// Casting it to olfrmExplorerDS so we have access to the derived class' properties and methods.
						olfrmExplorerDS explViewperspective = frm as olfrmExplorerDS;

						// An explorerID of zero or less means the handle has not been cached yet.
						// It is computed once from the form's explorer and reused on later calls.
						if (explViewperspective.explorerID <= 0)
						{
							explViewperspective.explorerID = GetWindowHandle(frm.ExplorerObj);
						}

						// A form whose cached handle differs from the target is logged and
						// skipped, and the scan goes on. Example: cached 1234 and target 1234
						// returns this form; a target of 5678 moves on to the next instance.
						if (explViewperspective.explorerID != explViewHandle)
						{
							logger.Info("AddinModule.GetActivePelleMexPane found an active explorer instance but the ExplorerObj does not match the Explorer instance passed. HashCode: " + explViewperspective.explorerID.ToString());
						}
						else
						{
							performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
							return explViewperspective;
						}
					}
				}
			}
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
			return null;
		}
		/// <summary>
		/// Applies the first item of the pane collection to the given inspector. Indexing [0]
		/// requires that the collection hold at least one item.
		/// </summary>
		[ComVisible(false)]
		public void RestoreInspectorForm(object inspector)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			this.adxolfrmPanes.Items[0].ApplyTo(inspector);
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
		}
		/// <summary>
		/// Delegates to GetInspectorForm, passing true as the second argument.
		/// </summary>
		[ComVisible(false)]
		public olfrmInspectorDS GetActiveInspectorForm(Microsoft.Office.Interop.Outlook._MailItem e1mItem)
		{
			return GetInspectorForm(e1mItem, true);
		}
		/// <summary>
		///   Returns the pellemex implementations of all active forms.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<IPelleMexForm> GetAllForms()
		{
			// This is an iterator, so nothing runs until the caller enumerates it. The performance
			// log is written only if enumeration reaches the end, so a caller that stops early,
			// such as FirstOrDefault, leaves no log entry.
			PerformanceLogging performanceLogging = new PerformanceLogging();
			for (int i = 0; i < adxolfrmPanes.Items.Count; i++)
			{
				for (int j = 0; j < adxolfrmPanes.Items[i].FormInstanceCount; j++)
				{
					AddinExpress.OL.ADXOlForm frm = adxolfrmPanes.Items[i].FormInstances(j) as AddinExpress.OL.ADXOlForm;
					//if the form is active get a reference to the inspector form 
					if (frm != null && frm.Active)
					{
						var explorerFrm = frm as olfrmExplorerDS;
						var inspectorFrm = frm as olfrmInspectorDS;
						// Only active forms are considered. An explorer form's Implementation is
						// checked before an inspector form's.
						if (explorerFrm != null && explorerFrm.Implementation != null)
						{
							yield return explorerFrm.Implementation;
						}
						else if (inspectorFrm != null && inspectorFrm.Implementation != null)
						{
							yield return inspectorFrm.Implementation;
						}
						else
						{
							// This warning also fires for an explorer or inspector form whose
							// Implementation is null, and such forms are not yielded.
							logger.Warn("Found form that's not olfrmExplorerDS or olfrmInspectorDS..");

						}
					}
				}
			}
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
		}

		/// <summary>
		///   Return innspector forms (COM forms)...
		/// </summary>
		/// <returns></returns>
		public IEnumerable<olfrmInspectorDS> GetInspectorForms()
		{
			// This is a lazy iterator over the active forms in every pane-collection item. It
			// yields only olfrmInspectorDS instances and silently skips other form types.
			PerformanceLogging performanceLogging = new PerformanceLogging();
			for (int i = 0; i < adxolfrmPanes.Items.Count; i++)
			{
				olfrmInspectorDS inspectorForm;
				for (int j = 0; j < adxolfrmPanes.Items[i].FormInstanceCount; j++)
				{
					AddinExpress.OL.ADXOlForm frm = adxolfrmPanes.Items[i].FormInstances(j) as AddinExpress.OL.ADXOlForm;
					//if the form is active get a reference to the inspector form 
					if (frm != null && frm.Active)
					{
						inspectorForm = frm as olfrmInspectorDS;
						if (inspectorForm != null)
						{
							yield return inspectorForm;
						}
					}
				}
			}
			// Reached only when the caller enumerates all of the forms, so a partial enumeration
			// writes no performance log.
			performanceLogging.WriteLog(
						 new MethodsPerformanceLogModel
						 {
							 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
							 MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
						 });
		}


		#endregion
	}
}
