namespace galvadex.Client.COMAddin.OL
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Security.Principal;
	using System.Threading.Tasks;
	using System.Web;
	using System.Windows;
	using System.Windows.Forms;
	using AddinExpress.MSO;
	using AddinExpress.OL;
	using AddinExpress.Extensions;
	using torvelia.Client.ToolbarUi;
	using torvelia.Client.ToolbarUi.Dialogs.WPF;
	using torvelia.Client.ToolbarUi.Resources;
	using galvadex.Client.COMAddin.OL.Dialogs;
	using galvadex.Client.COMAddin.OL.Dialogs.WPF;
	using galvadex.Client.COMAddin.OL.Implementation;
	using galvadex.Client.COMAddin.OL.Implementation.Accounts;
	using galvadex.Client.COMAddin.OL.Implementation.Activations;
	using galvadex.Client.COMAddin.OL.Implementation.Async;
	using galvadex.Client.COMAddin.OL.Implementation.Extensions;
	using galvadex.Client.COMAddin.OL.Implementation.Messages;
	using galvadex.Client.COMAddin.OL.Implementation.SyncSentItems;
	using galvadex.Client.COMAddin.OL.Implementation.Utilities;
	using galvadex.Client.COMAddin.OL.Implementation.Workflow;
	using galvadex.client.OL.OutlookToolbar;
	using galvadex.client.OL.OutlookToolbar.Wpf;
	using Infralution.Localization.Wpf;
	using Microsoft.Win32;
	using NLog;
	using SecMsg.ClientLib;
	using SecMsg.ClientLib.Models;
	using SecMsg.ClientLib.Utilities;
	using SecMsg.Common.ErrorCodes;
	using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
	using DispatcherPriority = System.Windows.Threading.DispatcherPriority;
	using Exception = System.Exception;
	using Keys = System.Windows.Input.Key;
	using Clipboard = System.Windows.Forms.Clipboard;
	using _MailItem = Microsoft.Office.Interop.Outlook._MailItem;

	/// <summary>
	/// Summary description for AddinModule.
	/// </summary>
	public partial class AddinModule : ADXAddinModule
	{
		#region Variables and private property

		private string adminToRcpt { get; set; }

		[ComVisible(false)]
		public olfrmInspectorDS GetInspectorForm(_MailItem e1mItem, bool isActive = false)
		{
			var performanceLogging = new PerformanceLogging();
			if (e1mItem == null) return null;

			ADXOlForm inspForm = null;
			string mailItemEntryId = null;

			try
			{
				// EntryID can throw for an item whose COM object is no longer usable. In that case
				// no form can be matched, so the method returns null.
				mailItemEntryId = e1mItem.EntryID;
			}
			catch (COMException)
			{
				return null;
			}

			// Find the class of mailItem
			for (int iCollItems = 0; iCollItems < adxolfrmPanes.Items.Count; iCollItems++)
			{
				ADXOlFormsCollectionItem item = adxolfrmPanes.Items[iCollItems];
				// Explorer-docked forms have a known layout. Only items with an Unknown layout
				// hold inspector forms.
				if (item.ExplorerLayout != ADXOlExplorerLayout.Unknown) continue;
				for (int iFormItem = 0; iFormItem < item.FormInstanceCount; iFormItem++)
				{
					inspForm = item.FormInstances(iFormItem);
					if (!(inspForm is olfrmInspectorDS)) continue;
					// When isActive is true, inactive inspector forms are skipped even if their
					// item would match.
					if (isActive && !((ADXForm)inspForm).Active) continue;
					_MailItem mailItem = null;
					try
					{
						using (var container = new CComContainer())
						{
							var inspectorObj = inspForm.InspectorObj;
							if (inspectorObj == null) continue;

							// CurrentItem is read through late binding on the inspector object.
							// The container releases the resulting COM reference when the block
							// exits.
							mailItem = container.Add(
								(_MailItem)inspectorObj.GetType().InvokeMember("CurrentItem", BindingFlags.GetProperty, null, inspectorObj, new object[0]));

							if (mailItem == null) continue;
							// isDelayed dialogs will have null entry ids
							if (string.IsNullOrEmpty(mailItemEntryId) && string.IsNullOrEmpty(mailItem.EntryID))
							{
								// O365 delizips do not have entry ids
								var mailItemBody = mailItem.Body == null ? "" : mailItem.Body;
								var e1mItemBody = e1mItem.Body == null ? "" : e1mItem.Body;

								// Items with no EntryID are matched by subject, To line and body
								// length. Two unsaved items with equal values are treated as the
								// same message, and the first such form found is returned.
								if (mailItem.Subject == e1mItem.Subject && mailItem.To == e1mItem.To &&
									mailItemBody.Length == e1mItemBody.Length) //original and delized have equal sizes
								{
									performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
									logger.Info("::adxMOD.GetActiveInspectorForm:: Found match with two non-saved e1mItems");
									return inspForm as olfrmInspectorDS;
								}
							}
							else
							{
								// multi recipient dialogs will have the same entry ids
								if (mailItem.EntryID == mailItemEntryId)
								{
									performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
									return inspForm as olfrmInspectorDS;
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Any failure while reading a form ends the whole search with null, even
						// if later forms have not been checked.
						logger.Info(ex); // This can happen..hence info and not error
						return null;
					}
				}
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
			return null;
		}

		[ComVisible(false)]
		public OutlookTaskRunner Runner { get; private set; }

		public SentItemSynchronizer SentSync { get; private set; }

		[ComVisible(false)]
		public Implementation.Activations.PenIconCollection PenIcons => _penIcons;

		#endregion


		#region Utility functions
		private static Theme GetCurrentTheme()
		{
			var performanceLogging = new PerformanceLogging();
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\ThemeManager"))
			{
				if (key != null)
				{

					// Theme names are read only when visual styles are active. Otherwise, or when
					// the name is not one of the three mapped names, the classic theme is
					// returned.
					if ((string) key.GetValue("ThemeActive") == "1")
					{
						string themeName = (string) key.GetValue("ColorName");

						if (themeName != null)
						{
							// The names are compared case-insensitively.
							if (string.Compare(themeName, "NormalColor", true) == 0)
							{
								performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
								return Theme.XPBlue;
							}

							if (string.Compare(themeName, "HomeStead", true) == 0)
							{
								performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
								return Theme.XPGreen;
							}

							if (string.Compare(themeName, "Metallic", true) == 0)
							{
								performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
								return Theme.XPSilver;
							}
						}
					}
					key.Close();
				}
			}

			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
			return Theme.WindowsClassic;
		}

		/// <summary>
		///  Returns the Window Handle for the active Explorer (used to track classification and position)
		/// </summary>
		[ComVisible(false)]
		public int GetActiveExplorerHandle()
		{
			// Zero is returned whenever there is no Outlook application, no active explorer, or
			// the handle lookup fails.
			if (outlookApp == null) return 0;
			try
			{
				using (var cont = new CComContainer())
				{
					var olExp = cont.Add(outlookApp.ActiveExplorer());
					if (olExp != null) return GetWindowHandle(olExp);
				}
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "Can't get active explorer handle.");
			}
			return 0;
		}

		private int GetWindowHandle(object explorerOrInspector)
		{
			try
			{
				if (explorerOrInspector is IOleWindow)
				{
					IntPtr hwnd = IntPtr.Zero;
					IOleWindow olWindow = explorerOrInspector as IOleWindow;
					try
					{
						olWindow.GetWindow(out hwnd);
						// The handle is narrowed to int for callers that store window handles as
						// int. Zero means no window was found.
						if (hwnd != IntPtr.Zero) return hwnd.ToInt32();

						return 0;
					}
					finally
					{
						// The window handle is not a COM reference, so nothing is released here.
					}
				}
			}
			catch (Exception ex)
			{
				logger.Info(ex);
			}
			return 0;
		}

		private void adxolfrmPanes_ADXReadingPaneHide(object sender, ReadingPaneHideEventArgs args)
		{
			var performanceLogging = new PerformanceLogging();
			logger.Info(
				$"adxolfrmPanes_ADXReadingPaneHide :: ReadingPane hidden. Previous value '{COlState.paneIsVisible}'");
			COlState.paneIsVisible = false;

			using (var cont = new CComContainer())
			{
				// An inline response in the active explorer is left untouched when the pane hides.
				if (CMailItemEventHandlerCollection.Instance.ActiveExplorer.IsInlineResponse) return;
				var item = COlUtils.GetSelectedMailItem(COlState.adxModule.outlookApp);
				cont.Add(item);
				if (item == null) return;

				var model = CurrentInstance.RetrievedMessages.GetMessageByEntryId(item);
				if (model != null)
				{
					// Only FYEO or confidential messages that were already retrieved are
					// considered for hiding.
					if (model.Options.IsFYEO || model.Options.IsConfidential)
					{
						if (MessageHiding.HideMessageIfNeeded(
								CMailItemEventHandlerCollection.Instance.ActiveExplorer,
								model, null, hidden: false))
						{
							// The item is saved only when HideMessageIfNeeded reports that it
							// changed something, which avoids a needless save of unchanged items.
							item.Save();
						}
					}
				}
			}

			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
			return;
		}

		private void adxolfrmPanes_ADXReadingPaneShow(object sender, ReadingPaneShowEventArgs args)
		{
			var performanceLogging = new PerformanceLogging();
			logger.Info($"adxolfrmPanes_ADXReadingPaneShow :: ReadingPane visible (layout '{args.ReadingPaneLayout}'). Previous value '{COlState.paneIsVisible}'");
			COlState.paneIsVisible = true;

			// Only the pane registered at index 1 of the collection is checked. If it has no live
			// instance yet, there is nothing to update, so the handler returns early.
			if (adxolfrmPanes.Items[1].FormInstanceCount <= 0)
			{
				performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
				return;
			}

			if (adxolfrmPanes.Items[1].FormInstances(0) == null)
			{
				performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
				return;
			}
			if (CMailItemEventHandlerCollection.Instance.ActiveExplorer.IsInlineResponse)
			{
				performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
				return;
			}

			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });

		}
		#endregion

		#region Ribbon handling

		private async void DynamicRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
		{
			var performanceLogging = new PerformanceLogging();
			if (sender is ADXRibbonSplitButton)
			{
				var button = sender as ADXRibbonSplitButton;
				// A split button with no description has no account bound to it. The welcome flow
				// runs first, and then a new secure message is composed.
				if (string.IsNullOrEmpty(button.Description))
				{
					welcome.Welcome();
					ComposeActionRegistry.Push(ComposeAction.NewSecure, button.Description);
					Composing.DoAction(ComposeAction.NewSecure, null, null, null);
				}
				else if (button.Tag == 0) // new secure
				{
					ComposeActionRegistry.Push(ComposeAction.NewSecure, button.Description);
					Composing.DoAction(ComposeAction.NewSecure, null, null, null);
				}
				else // sent|received items
				{
					COlUIHandler.ShowMailbox(button.Description);
				}
			}
			else if (sender is ADXRibbonButton)
			{
				var button = sender as ADXRibbonButton;
				// If the active potal url has mfa enabled, the button is of this time
				// we want to launch a message right from the mfa url
				// Generate a valid activation for the current portal binding and send over to MFA
				// description there holds the key of that account, so we need to unpack
				if (button.Id.Contains("adxRibbonButton_mfa_Act"))
				{
					// The description holds the account's key, "PortalUser|PortalGuid"
					// (EnableMfaRibbonButton); the MFA page is the account's web app.
					var account = SecureAccountBinding.FromKey(button.Description);
					// The token load is not awaited, so the click handler returns at once and the
					// ribbon is not held up by the network call.
					_ = Task.Run(async () => await account.LoadMfaTokenIntoWebStore(account.ServiceSettings?.WebAppLink, WebStore));
					return;
				}
				if (button.Tag == 0) // new secure
				{
					ComposeActionRegistry.Push(ComposeAction.NewSecure, button.Description);
					Composing.DoAction(ComposeAction.NewSecure, button.Description, null, null);
				}
				else // sent|received items
				{
					COlUIHandler.ShowMailbox(button.Description);
				}
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
		}

		/// <summary>
		/// The command-bar menu's Preferences ("settings") and Accounts items open what the ribbon
		/// buttons open.
		/// </summary>
		internal void ShowFromMenu(string parameter)
		{
			adxrbRibbonButton_OnClick(parameter == "settings" ? adxrbPreferences : adxrbEmail2Accounts, null, false);
		}

		private async void adxrbRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
		{
			var performanceLogging = new PerformanceLogging();
			if (sender == adxrbReportError)
			{
				ToolbarErrors.ShowContactSupportDialog(
					SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.Title],
					SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.WindowTitle],
					"", 0, "", "");

			}
			else if (sender == adxrbHelpItem1)
			{
				// Mail-only and SLFA accounts get their own help path suffix; any other product
				// type uses the base URL.
				var packageFeaturesLink = new Dictionary<ProductTypeEnum, string>
				{
					{ProductTypeEnum.MailOnly, "/emp"},// mailOnly
					{ProductTypeEnum.attachmentSecurity, string.Empty},// not mailonly
					{ProductTypeEnum.Enterprise, string.Empty},// not mailOnly
					{ProductTypeEnum.SLFA, "/slfa"}
				};
				var productType = string.Empty;
				if (SecureAccountBinding.Default?.ServiceSettings != null)
				{
					packageFeaturesLink.TryGetValue(SecureAccountBinding.Default.ServiceSettings.ProductType, out productType);
				}
				COlUIHandler.PackageFeatureLinkOnClick("helpItem1", Configuration.HelpPageUrl + productType);
			}
			else if (sender == adxrbHelpItem3)
			{
				COlUIHandler.PackageFeatureLinkOnClick("helpItem3", "");
			}
			else if (sender == adxrbHelpItem4)
			{
				COlUIHandler.PackageFeatureLinkOnClick("helpItem4", "");
			}
			else if (sender == adxrbHelpItem5)
			{
				COlUIHandler.PackageFeatureLinkOnClick("helpItem5", "");
			}
			else if (sender == adxrbLiveChat)
			{
				COlUtils.OpenBrowser(
					"https://server.iad.liveperson.net/hc/YOUR_LIVEPERSON_SITE_ID/?cmd=file&file=visitorWantsToChat&site=YOUR_LIVEPERSON_SITE_ID&SESSIONVAR!opid=2&imageUrl=https://server.iad.liveperson.net/hcp/Gallery/ChatButton-Gallery/English/General/1a/&referrer='OL Toolbar 2010'", null);
			}
			else if (sender == adxrbPolicies)
			{
				COlUIHandler.PackageFeatureLinkOnClick("helpItem7Policies",
					"http://help.vendor.example/trust-center/pellemex-privacy-policy");
			}
			else if (sender == adxrbAbout)
			{
				ToolbarMessage.ShowAbout();
			}
			else if (sender == adxrbCheckForUpdates)
			{
				COlUIHandler.CheckForUpdates();
			}
			else if (sender == adxrbProcessQueueAsync)
			{
				logger.Info("Advanced.ProcessQueueAsync :: Calling QueueHandlerLauncher.Start");
				QueueHandlerLauncher.Start(true);
			}
			else if (sender == adxrbPreferences)
			{
				// The old values are captured before the dialog opens, so that only settings that
				// actually changed trigger the follow-up work below.
				var oldWidth = Preferences.MessageDetailsWidth;
				var oldLogLevel = Preferences.LoggingLevel;
				var form = new PreferencesForm();
				form.SetOwnerToMainWindow();
				form.Preferences = new ViewModels.Preferences();
				form.Preferences.Load();
				var result = form.ShowDialog();

				// ShowDialog returns a nullable bool. Only an explicit true commits the changes,
				// so cancel or close leaves the current preferences in place.
				if (result == true)
				{
					form.Preferences.CommitChanges();
					Preferences = form.Preferences;

					// Every open pellemex form is resized only when the width setting
					// changed.
					if (Preferences.MessageDetailsWidth != oldWidth)
					{
						foreach (var pelleMexForm in CurrentInstance.GetAllForms())
							pelleMexForm.UpdateWidth();
					}

					if (Preferences.LoggingLevel != oldLogLevel)
					{
						SetLogConfiguration(LogLevel.FromString(Preferences.LoggingLevel));
					}
				}
			}
			else if (sender == adxrbEmail2Accounts)
			{
				var viewModel = ViewModelExtensions.Create();
				var form = new AccountsListForm();
				form.SetOwnerToMainWindow();
				form.DataContext = viewModel;
				form.ShowDialog();
			}
			else if (sender == adxrbMfa)
			{
				var binding = SecureAccountBinding.Default;
				// The control's context is not an address, so the MFA page is the account's web-app
				// link. As with the account buttons, the load runs in the background without being awaited.
				_ = Task.Run(async () => await binding.LoadMfaTokenIntoWebStore(control.Context as string, WebStore));
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
		}

		internal void ReloadRibbonDefaultPENIcon(string source)
		{
			var performanceLogging = new PerformanceLogging();
			logger.Info($"**** Loading Ribbon configuration. Source: {source}");
			var defaultActivation = SecureAccountBinding.Default;

			// clobber the static reference to SendSecure with the default account if it's stale
			// (as of 9/8/2021, omitting this just means that disabling the active binding will cause the hamburger menu to vanish.
			//  It will be fixed upon restarting Outlook.)
			SetGlobalSendSecureActivation(defaultActivation);

			//  If there's no default and no enabled bindings, NoActivationsEnabled and we're done
			if (defaultActivation == null && !SecureAccountBinding.Activated.Any())
			{
				logger.Info("**** Ribbon PEN Icon cannot find default activation");
				NoActivationsEnabled();
				performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
				return;
			}

			// Activated bindings can exist without a default. In that case the method returns
			// without customizing menus or UI.
			if (defaultActivation == null)
			{
				performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
				return;
			}
			CustomizeMenus();

			CustomizeUI();

			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });

		}

		private void NoActivationsEnabled()
		{
			var performanceLogging = new PerformanceLogging();
			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
		}

		private void ClearPenIcons()
		{
			var performanceLogging = new PerformanceLogging();
			// The loop stops at i > 0, so index 0 in both image lists is never removed. The
			// account icons built by LoadPenIcons always start at index 1.
			for (int i = imlPenIcons.Images.Count - 1; i > 0; i--)
			{
				imlPenIcons.Images.RemoveAt(i);
				// Both lists are trimmed at the same index. imlPenIcons and imlDefaultPenIcons
				// must therefore hold the same number of images, or RemoveAt on the second list
				// goes out of range.
				imlDefaultPenIcons.Images.RemoveAt(i);
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
		}
		#endregion


		#region Portal Activation Management
		public async Task ReloadAccountRibbonButtons(IAccountBinding binding)
		{
			var performanceLogging = new PerformanceLogging();
			var account = (SecureAccountBinding)binding;
			// All branding images are fetched before the ribbon is rebuilt, so the icon lists are
			// loaded from completed images.
			await account.Branding.RetrieveAllImageAsync();

			// The ribbon work is passed to Runner, which is why it is run separately from the
			// image download above.
			await Runner.Run(LoadPenIconsAndActivateRibbonButtons);
			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
		}

		public void LoadPenIconsAndActivateRibbonButtons()
		{
			var performanceLogging = new PerformanceLogging();
			// The order matters. Icons must be in the image lists and ImageIndex values assigned
			// before the activation buttons and default icon refer to them.
			SetNewButtonIcon();
			LoadPenIcons();
			LoadActivationRibbonButtons();
			ReloadRibbonDefaultPENIcon("LoadPenIconsAndActivateRibbonButton");
			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
		}

		private void LoadPenIcons()
		{
			var performanceLogging = new PerformanceLogging();

			// Taken on imlPenIcons so a clear-and-refill cannot interleave with another reload of
			// the same lists.
			lock (imlPenIcons)
			{
				logger.Info("Resetting pen icons.");
				ClearPenIcons();
				// Numbering starts at 1 to match the entry that ClearPenIcons keeps at index 0.
				// With three accounts the lists get entries 1, 2 and 3, and each account's
				// ImageIndex points at its own pair.
				var index = 1;

				foreach (var account in SecureAccountBinding.All)
				{
					logger.Info($"Resetting pen icon for {account.PortalGuid}");
					var img32 = account.Branding?[PortalBrandingSize.Icon32];
					var img16 = account.Branding?[PortalBrandingSize.Icon16];
					var ebImg = img32?.Image;
					var defaultImg = img16?.Image;
					// The GUID is copied into a local so that each Changed handler keeps the
					// portal it was registered for, not the loop variable.
					var portalGuid = account.PortalGuid;

					// A change to the 32px image goes to the large-image argument of ResetPenIcon.
					// A change to the 16px image goes to the small-image argument. The other
					// argument is null, and ResetPenIcon skips null images.
					if (img32 != null)
						img32.Changed += (sender, args) => Runner.Run(() => ResetPenIcon(portalGuid, null, args.Image));
					if (img16 != null)
						img16.Changed += (sender, args) => Runner.Run(() => ResetPenIcon(portalGuid, args.Image, null));

					// The 16px image goes into imlPenIcons and the 32px image into
					// imlDefaultPenIcons. Either one may be null when the account has no branding.
					imlPenIcons.Images.Add(defaultImg);
					imlDefaultPenIcons.Images.Add(ebImg);
					account.ImageIndex = index++;
				}
				logger.Info($"Done resetting pen icons.");
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
		}
		[ComVisible(false)]
		public void ResetPenIcon(Guid portalGuid, Image smallImg, Image img)
		{
			var performanceLogging = new PerformanceLogging();
			foreach (var account in SecureAccountBinding.All)
			{
				var pg = account.PortalGuid;
				if (pg != portalGuid) continue;

				// FYEO PENs have unique portalguid created at installation
				// The imageIndex is -1 in this case
				// In order to keep the ribbon button exists, make sure to keep things straight
				// Each time an activation is added, we need to keep track of the PG and image index
				// In future calls, we do not want to assign a new image index to an existing portal guid
				// Assigning a new index will break the existing button
				// When an activation is deleted for example, we will reset the index to whatever it was originally
				// The possibility of duplicate pens appearing will be low at this point

				var key = pg.ToString("D");
				// When we have an index location, the images will exist at the specified index location
				// Refer to 'decription' in lookuptable
				if (account.ImageIndex == -1)
				{
					account.ImageIndex = imlPenIcons.Images.Count;
					imlPenIcons.Images.Add(key, smallImg);
					imlDefaultPenIcons.Images.Add(key, img);
					break;
				}
				if (smallImg != null)
				{
					// An existing slot is replaced in place, so ribbon buttons that already refer
					// to this index keep working.
					imlPenIcons.Images[account.ImageIndex] = smallImg;
				}
				if (img != null)
				{
					imlDefaultPenIcons.Images[account.ImageIndex] = img;
				}
				break;
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
		}




		private void HideAllActivations(ADXRibbonMenu ribbonMenu)
		{
			var performanceLogging = new PerformanceLogging();
			// Only the menu's direct buttons and submenus are hidden. Other control types, and the
			// controls inside submenus, keep their visibility.
			foreach (var ctrl in ribbonMenu.Controls)
			{
				if (ctrl is ADXRibbonButton)
				{
					((ADXRibbonButton)ctrl).Visible = false;
				}
				else if (ctrl is ADXRibbonMenu)
				{
					((ADXRibbonMenu)ctrl).Visible = false;
				}
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
		}

		#endregion
	}


}
