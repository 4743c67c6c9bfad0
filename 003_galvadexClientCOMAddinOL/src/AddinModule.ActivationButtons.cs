/*
 * Builds the Outlook ribbon's per-account buttons, icons and captions, and keeps folder event
 * listeners for sent and deleted mail. Before the ribbon loads, image lists are filled and given
 * to buttons at index 0, the ribbon XML is edited according to the ribbon id, and localized
 * captions are set. When the ribbon has loaded, the activation menus are hidden and then one set
 * of button slots is shown for each activated account, with captions fetched from the account
 * session in a background task and applied through Runner.Run. A nested cache keeps one listener
 * per lowercased folder path, and ReleaseConnection disconnects and disposes them all. Most
 * methods write a performance log entry as they finish.
 */
namespace galvadex.Client.COMAddin.OL
{
	using AddinExpress.MSO;
	using AddinExpress.OL;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Linq;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using galvadex.Client.COMAddin.OL.Implementation.Messages;
	using NLog;
	using SecMsg.ClientLib;
	using SecMsg.Common;
	using Microsoft.Office.Interop.Outlook;
	using Application = Microsoft.Office.Interop.Outlook.Application;
	using Exception = System.Exception;
	using MessageBox = System.Windows.MessageBox;
	using galvadex.Client.COMAddin.OL.Implementation;
	using galvadex.Client.COMAddin.OL.Implementation.Accounts;
	using galvadex.Client.COMAddin.OL.Implementation.Activations;
	using galvadex.Client.COMAddin.OL.Implementation.Extensions;
	using galvadex.Client.COMAddin.OL.Implementation.FolderEventsHandlers;
	using galvadex.Client.COMAddin.OL.Implementation.Utilities;
	using galvadex.Client.COMAddin.OL.Legacy;
	using Fasterflect;
	using Infralution.Localization.Wpf;
	using Newtonsoft.Json;
	using SecMsg.ClientLib.Models;
	using SecMsg.ClientLib.Utilities;
	using Client.COMAddin.OL.Implementation.Models;
	using TextBox = System.Windows.Controls.TextBox;
	using System.Net.NetworkInformation;
	using Microsoft.ApplicationInsights;
	using Microsoft.ApplicationInsights.DataContracts;
	using Microsoft.ApplicationInsights.Extensibility;
    using System.Web;
    using File = System.IO.File;
    using Microsoft.Win32;

	public partial class AddinModule : ADXAddinModule
	{
		#region Class InvokedMethodInformation

        /// <summary>
        /// Holds what is needed to run a method later: a delegate in InvokeAction, or a reflected
        /// Method with its target Obj and its Arguments.
        /// </summary>
        private class InvokedMethodInformation
        {
            public Func<bool> InvokeAction { get; set; }
            public MethodInfo Method { get; set; }
            public object Obj { get; set; }
            public object[] Arguments { get; set; }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Fills fixed ribbon slots numbered 1 to 10 from the activated accounts. For example, with
        /// 3 accounts, slots Act1 to Act3 of each of the four button kinds are shown and Act4 to
        /// Act10 are hidden. It returns true on success. If anything throws, it logs the exception
        /// at Info level, skips the performance log and returns false.
        /// </summary>
        private bool LoadActivationRibbonButtons()
		{
			try
			{
				var oPl = new PerformanceLogging();
				var activated = SecureAccountBinding.Activated.ToList();
				var i = 0;

				foreach (var a in activated)
				{
					// The new-message and new-tab buttons pass true and the web button passes
					// false, so their Tag values end up 0, 0 and 1.
					EnableRibbonButton(string.Format("adxRibbonButton_galvadex_new_Act{0}", i + 1), a, true);
					EnableRibbonButton(string.Format("adxRibbonButton_galvadex_new_tab_Act{0}", i + 1), a, true);
					EnableRibbonButton(string.Format("adxRibbonButton_galvadex_web_Act{0}", i + 1), a, false);
					EnableMfaRibbonButton(string.Format("adxRibbonButton_mfa_Act{0}", i + 1), a);
					i++;
				}

				// The loop starts just after the last filled slot, so with no activated accounts
				// all ten slots of each kind are hidden.
				for (var j = i + 1; j <= 10; j++)
				{
					DisableRibbonButton(string.Format("adxRibbonButton_galvadex_new_Act{0}", j));
					DisableRibbonButton(string.Format("adxRibbonButton_galvadex_new_tab_Act{0}", j));
					DisableRibbonButton(string.Format("adxRibbonButton_galvadex_web_Act{0}", j));
					DisableRibbonButton(string.Format("adxRibbonButton_mfa_Act{0}", j));
				}

				oPl.WriteLog(new MethodsPerformanceLogModel
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return true;
			}
			catch (Exception ex)
			{
				logger.Info(ex);
			}
			return false;
		}

		/// <summary>
		/// The lookup uses 'as', so a missing control or one that is not an ADXRibbonButton is
		/// ignored without an error.
		/// </summary>
		private void DisableRibbonButton(string sRibbonBtnTagId)
		{
			var pl = new PerformanceLogging();
			var btn = FindRibbonControl(sRibbonBtnTagId) as ADXRibbonButton;
			if (btn != null)
			{
				btn.Visible = false;
			}

			pl.WriteLog(new MethodsPerformanceLogModel
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Shows one account's button. If the tag does not resolve to a control, it only logs and
		/// returns. The image, description (the binding key), Tag and visibility are set at once,
		/// but the caption comes from a fire-and-forget task, so it can change after this method
		/// returns. Until then the button keeps its earlier caption.
		/// </summary>
		private void EnableRibbonButton(string sRibbonBtnTagId, SecureAccountBinding binding, bool bIsNewE2m)
		{
			var oPl = new PerformanceLogging();
			var oButton = (ADXRibbonButton)FindRibbonControl(sRibbonBtnTagId);
			if (oButton == null)
			{
				oPl.WriteLog(new MethodsPerformanceLogModel
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return;
			}

			var oSession = Sessions.GetSessionFromBinding(binding);
			_ = Task.Run(async () =>
			{
				try
				{
					var sCaption = await oSession.GetPortalDisplayName(true);
					// Ampersands are doubled so the ribbon shows them as literal characters and
					// does not read them as accelerator markers. For example, "A&B" becomes
					// "A&&B".
					await Runner.Run(() => { oButton.Caption = sCaption.Replace("&", "&&"); });
				}
				catch (Exception ex)
				{
					// Errors from the display-name lookup are only logged and never reach the
					// caller. The button then keeps its previous caption.
					logger.Error(ex);
				}
			});

			oButton.ShowCaption = true;
			oButton.Image = binding.ImageIndex;
			oButton.Description = binding.GetKey();
			// Tag records the kind of button: 0 when bIsNewE2m is true, and 1 otherwise.
			oButton.Tag = bIsNewE2m ? 0 : 1;
			oButton.Visible = true;

			oPl.WriteLog(new MethodsPerformanceLogModel
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Works like EnableRibbonButton but only when IsAccountMfaAvailable returns true.
		/// Otherwise the button is left exactly as it was. It sets no Tag and writes no performance
		/// log.
		/// </summary>
		private void EnableMfaRibbonButton(string sRibbonBtnTagId, SecureAccountBinding binding)
		{
			var oButton = (ADXRibbonButton)FindRibbonControl(sRibbonBtnTagId);
			if (oButton == null)
			{
				return;
			}

			if (IsAccountMfaAvailable(binding))
			{
				var oSession = Sessions.GetSessionFromBinding(binding);
				_ = Task.Run(async () =>
				{
					try
					{
						var sCaption = await oSession.GetPortalDisplayName(true);
						await Runner.Run(() => { oButton.Caption = sCaption.Replace("&", "&&"); });
					}
					catch (Exception ex)
					{
						logger.Error(ex);
					}
				});

				oButton.ShowCaption = true;
				oButton.Image = binding.ImageIndex;
				oButton.Description = binding.GetKey();
				oButton.Visible = true;
			}
		}

		#endregion

		#region Public Event handlers

		/// <summary>
		/// Inserts a contextMenus block just before the closing customUI tag, adding a Galvadex
		/// menu to the mail-item context menu. Its getVisible points at ContextRibbonMenu_Callback.
		/// If the XML has no closing customUI tag, IndexOf returns -1 and Insert throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private void AddContextMenu2013EventHandler(ref string ribbonXml)
		{
			var pl = new PerformanceLogging();

			ribbonXml = ribbonXml.Insert(ribbonXml.IndexOf("</customUI>"),
				"\r\n<contextMenus>\r\n"
				+ "    <contextMenu idMso=\"ContextMenuMailItem\">\r\n"
				+ "     <menu id=\"Email2Ctx\" label=\"Galvadex\" getVisible=\"ContextRibbonMenu_Callback\">       \r\n"
				+ "     </menu >\r\n"
				+ "   </contextMenu>\r\n"
				+ "  </contextMenus>");

			pl.WriteLog(new MethodsPerformanceLogModel
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// handles the event the display callback method of Galvadex's menu context.
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public bool ContextRibbonMenu_Callback(IRibbonControl control)
		{
			// Runs when Outlook asks whether the context menu should be visible. When exactly one
			// item is selected and it is a MailItem (Outlook collections are 1-based, hence index
			// 1), the application is told about the context-menu display. Because the method
			// always returns false, the menu itself is never shown.
			var oSelection = control.Context as Selection;
			if (oSelection.Count == 1 && oSelection[1] is MailItem oExpMail2Message)
			{
				CMailItemEventHandlerCollection.Instance.Application.ApplicationItemContextMenuDisplay(oExpMail2Message);
			}

			return false;
		}

		/// <summary>
		/// Hides every activation entry in the web-client and MFA menus before
		/// LoadActivationRibbonButtons shows the slots for current accounts. This order lets the
		/// load re-show only the slots that are still valid.
		/// </summary>
		private void AddinModule_OnRibbonLoaded(object sender, IRibbonUI ribbon)
		{
			var pl = new PerformanceLogging();

			if (COlState.majorOlVersion == 15)
			{
				rtabEmail2ExplorerTab.Caption = rtabEmail2ExplorerTab.Caption.ToUpper();
			}

			HideAllActivations(rmnWebClient);
			HideAllActivations(rmnMfa);
			LoadActivationRibbonButtons();

			pl.WriteLog(new MethodsPerformanceLogModel
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Returns at once for a null binding, skipping the performance log. Otherwise it starts a
		/// background request for the portal display name with the refresh flag set and discards
		/// the result. Failures are only logged.
		/// </summary>
		[ComVisible(false)]
		public void SetGlobalSendSecureActivation(SecureAccountBinding oAct)
		{
			var pl = new PerformanceLogging();

			if (oAct == null)
			{
				return;
			}

			var oSession = Sessions.GetSessionFromBinding(oAct);
			_ = Task.Run(async () =>
			{
				try
				{
					await oSession.GetPortalDisplayName(true);
				}
				catch (Exception ex)
				{
					logger.Error(ex);
				}
			});

			pl.WriteLog(new MethodsPerformanceLogModel
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// When exactly one account is activated and the default binding has a 64-pixel branding
		/// icon, that icon is used. Otherwise the embedded default PNG is used. The branded path
		/// returns early, so it writes no performance log.
		/// </summary>
		public void SetNewButtonIcon()
		{
			var pl = new PerformanceLogging();

			if (SecureAccountBinding.Activated.ToList().Count == 1)
			{
				var img = SecureAccountBinding.Default.Branding?[PortalBrandingSize.Icon64]?.Image;
				if (img != null)
				{
					using (var stream = new MemoryStream())
					{
						// The image is re-encoded as PNG into memory so it reaches the same Stream
						// overload as the embedded resource.
						img.Save(stream, ImageFormat.Png);
						// Save leaves the stream at its end, so it is rewound; without this,
						// Image.FromStream would find no data to read.
						stream.Position = 0;
						SetNewButtonIcon(stream);
					}
					return;
				}
			}
			SetNewButtonIcon(torvelia.Client.ToolbarUi.Resources.ResourceHelper.LoadEmbeddedResource(typeof(AddinModule), "galvadex.Client.COMAddin.OL.Resources.new_ribbonbutton.png"));
			pl.WriteLog(new MethodsPerformanceLogModel
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Rebuilds the new-message, MFA and folder image lists. Each is cleared and then given a
		/// single image, so index 0, which OnRibbonBeforeLoad assigns to the buttons, always refers
		/// to the newest icon.
		/// </summary>
		public void SetNewButtonIcon(Stream iconStream)
		{
			var pl = new PerformanceLogging();

			NewButtonIcons.ImageSize = new Size(bigIconSize, bigIconSize);
			NewButtonIcons.Images.Clear();
			// Image.FromStream needs its stream for the image's whole life. Copying into a new
			// Bitmap and disposing the loaded image frees the list from the caller's stream, which
			// SetNewButtonIcon() disposes right after this call.
			using (var loadedIcon = Image.FromStream(iconStream))
			{
				NewButtonIcons.Images.Add(new Bitmap(loadedIcon));
			}

			// Both new-message buttons are invalidated so the ribbon asks for their images again.
			adxrbNewPelleMexTab.Invalidate();
			adxrbNewExplorerHomeTab.Invalidate();

			// The MFA icons are bigIconSize wide but 33 high, unlike the square new-message and
			// folder lists.
			MfaIconList.ImageSize = new Size(bigIconSize, 33);
			MfaIconList.Images.Clear();
			MfaIconList.Images.Add(Image.FromStream(torvelia.Client.ToolbarUi.Resources.ResourceHelper.LoadEmbeddedResource(typeof(AddinModule), "galvadex.Client.COMAddin.OL.Resources.mfaIcon.png")));

			FolderIconList.ImageSize = new Size(bigIconSize, bigIconSize);
			FolderIconList.Images.Clear();
			FolderIconList.Images.Add(Image.FromStream(torvelia.Client.ToolbarUi.Resources.ResourceHelper.LoadEmbeddedResource(typeof(AddinModule), "galvadex.Client.COMAddin.OL.Resources.folderIcon.png")));

			pl.WriteLog(new MethodsPerformanceLogModel
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Prepares the ribbon before Outlook loads it. SetNewButtonIcon runs first so the image
		/// lists are filled before the buttons are pointed at index 0. After that, the XML is
		/// edited according to RibbonId, captions are read from the localized resources, and
		/// CustomizeUI runs last.
		/// </summary>
		private void AddinModule_OnRibbonBeforeLoad(object sender, ADXRibbonBeforeLoadEventArgs e)
		{
			var oPl = new PerformanceLogging();

			logger.Info("Adding ContextMenuEventHandler to ribbon xml.");

			SetNewButtonIcon();

			adxrbNewExplorerHomeTab.ImageList = NewButtonIcons;
			adxrbNewExplorerHomeTab.Image = 0;

			adxrbNewPelleMexTab.ImageList = NewButtonIcons;
			adxrbNewPelleMexTab.Image = 0;

			adxrbMfa.ImageList = MfaIconList;
			adxrbMfa.Image = 0;

			rmnMfa.ImageList = MfaIconList;
			rmnMfa.Image = 0;

			adxrbShareFolderExplorer.ImageList = FolderIconList;
			adxrbShareFolderExplorer.Image = 0;

			adxrbShareFolderExplorerHomeTab.ImageList = FolderIconList;
			adxrbShareFolderExplorerHomeTab.Image = 0;

			adxrbShareFolderInspectorMessageTab.ImageList = FolderIconList;
			adxrbShareFolderInspectorMessageTab.Image = 0;

			adxrbShareFolderInspectorInsertTab.ImageList = FolderIconList;
			adxrbShareFolderInspectorInsertTab.Image = 0;

			adxrbShareFolderExplorerMessageTab.ImageList = FolderIconList;
			adxrbShareFolderExplorerMessageTab.Image = 0;
			
			// In the compose ribbon, the getVisible callback is stripped from every tab tag that
			// begins with that exact text, so those tabs no longer ask for their visibility.
			if ("Microsoft.Outlook.Mail.Compose".Equals(e.RibbonId))
			{
				e.Xml = e.Xml.Replace("<tab getVisible=\"getVisible_Callback\"", "<tab");
			}

			// The context menu is added only to the Explorer ribbon on host major version 15 or
			// later. The XML goes through a local variable because e.Xml is a property and cannot
			// be passed by ref.
			if (e.RibbonId == "Microsoft.Outlook.Explorer" && HostMajorVersion >= 15)
			{
				string ribbonXml = e.Xml;
				AddContextMenu2013EventHandler(ref ribbonXml);
				e.Xml = ribbonXml;
			}

			// Version 15 only uppercases the tab caption. Other versions get their Explorer tab
			// set up with the NoDefaultPortal resource key instead.
			if (COlState.majorOlVersion == 15)
			{
				rtabEmail2ExplorerTab.Caption = rtabEmail2ExplorerTab.Caption.ToUpper();
			}
			else
			{
				CustomizeExplorerTab(torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.ExplorerTab.NoDefaultPortal);
			}

			// Each caption is looked up by key through the SecMsgResources.Instance indexer.
			adxrbHelpItem1.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.OnlineHelp];
			adxrbPreferences.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.Preferences];
			adxrbMfa.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.MultiFactorAuthentication];
			rmnMfa.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.MultiFactorAuthentication];

			CustomizeUserAccounts(torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.Accounts.EmailMessagePrivacy);
			adxrbCheckForUpdates.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.CheckForUpdatesCaption];
			adxrbReportError.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.ReportAnError];
			rmnHelp.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.Help];

			adxrbLiveChat.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.ChatAndEmailSupportCaption];
			ecbmiHelpItem2.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.WhatsNew];
			ecbmiPolicies.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.PrivacyPolicy];
			adxrbPolicies.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.PrivacyPolicy];
			rmnAdvancedMenu.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.Advanced];
			adxrbProcessQueueAsync.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.ProcessPendingQueuedActions];
			adxRibbonGroup4.Caption = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.OptionsAndTools];

			CustomizeSecureWebmailRibbonButton(true, torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.Accounts.EmailMessagePrivacy);
			CustomizeUI();

			oPl.WriteLog(new MethodsPerformanceLogModel
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// With invoke true, the method only schedules itself through InvokeInMainThread with
		/// argument false, so the real work runs in that call. With false, it switches the explorer
		/// pane form back to reading mode. If the pane's current form is not an olfrmExplorerDS, it
		/// schedules itself again with the same arguments and keeps doing so until the form is
		/// there.
		/// </summary>
		[ComVisible(false)]
		public void ReturnToReadingMode(bool invoke)
		{
			var oPl = new PerformanceLogging();

			if (invoke)
			{
				// GetCurrentMethod is this method, so the scheduled call re-enters
				// ReturnToReadingMode with invoke set to false.
				InvokeInMainThread(100, this, (MethodInfo)MethodBase.GetCurrentMethod(), new object[] { false });
			}
			else
			{
				logger.Info("ReturnToReadingMode :: called.");

				if (paneExplorerDS.GetCurrentForm() is olfrmExplorerDS explorerForm)
				{
					// The inline response is closed before the action and mode are reset, and
					// RefreshSelectedItem runs last, once the form is in reading mode.
					explorerForm.DoCloseInlineResponse();
					explorerForm.currentAction = EInspectorAction.iaReadMail;
					explorerForm.Mode = olfrmExplorerDS.ExplorerPaneMode.ReadingMode;
					explorerForm.RefreshSelectedItem();
				}
				else
				{
					InvokeInMainThread(100, this, (MethodInfo)MethodBase.GetCurrentMethod(), new object[] { false });
				}
			}

			oPl.WriteLog(new MethodsPerformanceLogModel
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Raises UserInteraction with this module as sender and an empty EventArgs.
		/// </summary>
		public void RaiseUserInteraction()
		{
			UserInteraction.RaiseEvent(this, new EventArgs());
		}

        #endregion

        #region Class CSentItemsEventCache

        /// <summary>
        /// Keeps folder listeners in two dictionaries keyed by lowercased folder path, so each
        /// folder is connected at most once. One dictionary holds item-list listeners for sent-mail
        /// folders, and the other holds handlers that watch Deleted Items folders for queued entry
        /// ids. Nothing in this class removes entries. ReleaseConnection tears down every stored
        /// listener.
        /// </summary>
        internal class CSentItemsEventCache
        {
            private Dictionary<string, adxOlItemsListEvents> folderEventsList { get; set; }
            private Dictionary<string, galvadex.Client.COMAddin.OL.Implementation.FolderEventsHandlers.DeletedItemsFolderEventsHandler> deleteItemsfoldersEventsHandler = new Dictionary<string, DeletedItemsFolderEventsHandler>();

            public CSentItemsEventCache()
            {
                folderEventsList = new Dictionary<string, adxOlItemsListEvents>();
            }

            /// <summary>
            /// Registers a listener on the folder where the item's sent copy will be saved. The
            /// path is lowercased, so paths that differ only in case share one entry. An
            /// already-registered path returns early; the finally block still releases the folder,
            /// but no performance log is written. Any exception, including a null folder, is logged
            /// at Info level and swallowed.
            /// </summary>
            public void RegisterSentItemFolder(_MailItem e1mItem)
            {
                var pl = new PerformanceLogging();

                MAPIFolder oMAPIFolder = null;
                try
                {
                    oMAPIFolder = e1mItem.SaveSentMessageFolder;

                    string sFolderPath = oMAPIFolder.FolderPath.ToLower();
                    if (folderEventsList.ContainsKey(sFolderPath))
                    {
                        return;
                    }

                    adxOlItemsListEvents oFolderListEvents = new adxOlItemsListEvents(CurrentInstance);
                    // The listener is connected before it is stored, so a failed ConnectTo leaves
                    // no entry for that path and a later call tries again.
                    oFolderListEvents.ConnectTo(oMAPIFolder, true);

                    folderEventsList.Add(sFolderPath, oFolderListEvents);
                }
                catch (Exception ex)
                {
                    logger.Info(ex, "RegisterSentItemFolderHandler");
                }
                finally
                {
                    // The folder object is released in every path, including the early return and
                    // the exception path.
                    COlUtils.ReleaseCOMObjects(new object[] { oMAPIFolder });
                }

                pl.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
            }

            /// <summary>
            /// Queues the item's id for deletion from the Deleted Items folder that belongs to the
            /// item's parent folder. The first id for a folder creates and connects a handler, and
            /// later ids are added to that handler. COM objects added to comHost are disposed when
            /// the using block ends. There is no try/catch, so failures reach the caller.
            /// </summary>
            public void RegisterEmailToBeDeletedFromDeletedItemsFolder(_MailItem mailItemToDelete)
            {
                var performanceLog = new PerformanceLogging();

                using (var comHost = new CComContainer())
                {

                    // Only the item id is passed to the handler, not the item itself.
                    string sEntryID = mailItemToDelete.GetTorveliaItemId();

                    NameSpace oNamespace = comHost.Add(mailItemToDelete.Session, "RegisterEmailToBeDeletedFromDeletedItemsFolder");
                    MAPIFolder currentFolder = comHost.Add(mailItemToDelete.Parent as MAPIFolder, "RegisterEmailToBeDeletedFromDeletedItemsFolder");

				    // The related Deleted Items path is found from the item's current folder and
				    // then resolved to a folder through the session namespace.
				    string sDeletedItemsFolderPath = currentFolder.GetRelatedFolderPath(Redemption.rdoDefaultFolders.olFolderDeletedItems);
				    MAPIFolder deleteItemsOutlookFolder = comHost.Add(oNamespace.GetFolderFromPath(sDeletedItemsFolderPath), "RegisterEmailToBeDeletedFromDeletedItemsFolder");

				    // The lowercased path is used only as the dictionary key. The folder lookup
				    // above uses the path as returned.
				    string folderPath = sDeletedItemsFolderPath.ToLower();
                    if (!deleteItemsfoldersEventsHandler.ContainsKey(folderPath))
                    {
                        var oExpDeletedItemsFolderHandler = new DeletedItemsFolderEventsHandler(CurrentInstance);
                        oExpDeletedItemsFolderHandler.ConnectTo(deleteItemsOutlookFolder, true);
                        oExpDeletedItemsFolderHandler.AddEmailToDelete(sEntryID);

                        deleteItemsfoldersEventsHandler.Add(folderPath, oExpDeletedItemsFolderHandler);
                    }
                    else
                    {
                        deleteItemsfoldersEventsHandler[folderPath].AddEmailToDelete(sEntryID);
                    }
                }

                performanceLog.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
            }

            /// <summary>
            /// Disconnects every listener that is still connected and disposes all of them,
            /// sent-folder listeners first and then Deleted Items handlers.
            /// </summary>
            internal void ReleaseConnection()
            {
                var performanceLog = new PerformanceLogging();

                foreach (var oFolderListener in folderEventsList.Values)
                {
                    if (oFolderListener.IsConnected)
                    {
                        oFolderListener.RemoveConnection();
                    }

                    oFolderListener.Dispose();
                }

                foreach (var oFolderListener in deleteItemsfoldersEventsHandler.Values)
                {
                    if (oFolderListener.IsConnected)
                    {
                        oFolderListener.RemoveConnection();
                    }

                    oFolderListener.Dispose();
                }

                performanceLog.WriteLog(new MethodsPerformanceLogModel
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
                });
            }
        }

        #endregion
    }
}
