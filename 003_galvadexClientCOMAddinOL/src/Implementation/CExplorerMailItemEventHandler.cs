/*
 * Connects one Outlook explorer window to the add-in's mail-item event handling. It keeps event
 * handlers attached to the selected mail item and passes inline replies and drafts to the
 * explorer's side pane form. Explorer_Activate and both selection-change handlers go through
 * AttachToSelection, which compares the first selected item with the tracked one and reattaches
 * handlers only when it differs. The flags _attachedToSelection, ignoreNextSelectionChange and
 * IsInlineResponse are shared by these handlers and decide what each call does. When the pane form
 * is not available yet, the work is retried from background tasks through AddinModule's Runner.
 */
using System;
using System.Threading.Tasks;
using galvadex.Client.COMAddin.OL.Implementation.EventHandling;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation
{
	public partial class CExplorerMailItemEventHandler : CMailItemEvents
	{
		public CInlineResponseMailItemEventHandler InlineResponseHandler { get; set; }

		/// <summary>
		/// Becomes true the first time AttachToSelection finds a mail item at the head of the
		/// selection. An empty or non-mail selection leaves it false, so Explorer_Activate tries to
		/// attach again on later activations.
		/// </summary>
		private bool _attachedToSelection { get; set; }

		/// <summary>
		/// Reports InlineResponse while IsInlineResponse is set, from ExplorerInlineResponseOpenEx
		/// or an inline response found on selection change until ExplorerInlineResponseCloseEx;
		/// otherwise reports Explorer.
		/// </summary>
		public override EAttachedTo AttachedTo
		{
			get
			{
				using (new CComContainer())
				{
					return IsInlineResponse ? EAttachedTo.InlineResponse : EAttachedTo.Explorer;
				}
			}
		}

		/// <summary>
		/// When true, Explorer_SelectionChange takes the Outbox branch: it may re-send the selected
		/// item, and it never attaches handlers or raises SelectionChange.
		/// </summary>
		public bool IsOutbox { get; private set; }

		public bool IsAttached { get; private set; }

		public bool IsInlineResponse { get; private set; }

		/// <summary>
		/// The explorer COM object this handler follows; Dispose releases it and sets it to null.
		/// </summary>
		private Microsoft.Office.Interop.Outlook.Explorer _explorer;

		public Microsoft.Office.Interop.Outlook.Explorer Explorer
		{
			get
			{
				return _explorer;
			}
		}

		///<summary>Attached to selected item. Returns <c>true</c> if handled;<c>false</c> if already handled.<c>null</c> otherwise - non-MailItem. 
		/// </summary>
		private bool? AttachToSelection()
		{
			// Only the first selected item is considered. For example, selecting three messages
			// attaches to the first one, and selecting the already tracked message again returns
			// false and leaves the handlers unchanged.
			using (var cc = new CComContainer())
			{
				logger.Trace("CExplorerMailItemEventHandler :: AttachToSelection 1");
				var selection = cc.Add(_explorer.Selection);
				Microsoft.Office.Interop.Outlook.MailItem selItem = null;

				if (selection != null && selection.Count >= 1)
				{
					logger.Trace("CExplorerMailItemEventHandler :: AttachToSelection 2");
					// Outlook's Selection collection is 1-based, so index 1 is the first selected
					// item.
					selItem = selection[1] as Microsoft.Office.Interop.Outlook.MailItem;

					if (selItem != null)
					{
						logger.Trace("CExplorerMailItemEventHandler :: AttachToSelection 3");
						// The flag is raised before the comparison, so it is set even when the
						// same item turns out to be selected. triggerSelectionChange only decides
						// whether the log line below is written.
						bool triggerSelectionChange = !_attachedToSelection;
						_attachedToSelection = true;
						try
						{
							// If the tracked item cannot be read or compared, the exception is
							// logged and the item is treated as different, so handlers are
							// reattached to the new selection.
							if (selItem.IsSame(
								GetCurrentItem(cc))
							)
							{
								logger.Trace("CExplorerMailItemEventHandler :: AttachToSelection 4");
								//same
								return false;
							}
						}
						catch (Exception ex)
						{
							logger.Error(ex, "Cannot compare to previous selection. Might have been discarded message. Ignoring it.");
						}

						logger.Trace("CExplorerMailItemEventHandler :: AttachToSelection 5");
						AttachHandlers(selItem);
						logger.Trace("CExplorerMailItemEventHandler :: AttachToSelection 6");
						if (triggerSelectionChange)
						{
							logger.Trace($"Starting up explorer. Triggering SelectionChange handler so we can set up the D/S for the selected item.");
						}
					}
					else
					{
						logger.Trace("CExplorerMailItemEventHandler :: AttachToSelection 7");
						return null; //not a mail item
					}

				}
				else
				{
					logger.Trace("CExplorerMailItemEventHandler :: AttachToSelection 8");
					// With no selection, handlers are attached to null and the method returns
					// true, so callers treat this as a new selection.
					AttachHandlers(null);

					logger.Trace("CExplorerMailItemEventHandler :: AttachToSelection 9");
				}
			}
			return true;
		}

		#region Events handling

		private void Explorer_Activate()
		{
			// Any explorer activation marks the add-in UI as ready.
			if (!AddinModule.IsUiReady)
			{
				logger.Trace("CExplorerMailItemEventHandler :: Explorer_Activate 1");
				AddinModule.IsUiReady = true;
			}

			// Attaches here only until a mail item has been found once; after that, attachment is
			// left to the selection-change handlers.
			if (!_attachedToSelection)
			{
				logger.Trace("CExplorerMailItemEventHandler :: Explorer_Activate 2");
				AttachToSelection();
				logger.Trace("CExplorerMailItemEventHandler :: Explorer_Activate 3");
			}
			logger.Trace("CExplorerMailItemEventHandler :: Explorer_Activate 4");
			OnActivate();
			logger.Trace("CExplorerMailItemEventHandler :: Explorer_Activate 5");
		}

		/// <summary>
		/// Try to pass the item to the pane of the current Explorer
		/// </summary>
		/// <param name="mi"></param>
		/// <returns><c>true</c> if the pane was not found and it should be tried again</returns>
		private bool ContinueInlineResponse(Microsoft.Office.Interop.Outlook._MailItem mi)
		{
			logger.Trace("CExplorerMailItemEventHandler :: ContinueInlineResponse 1");
			// Looks up the pane form for this handler's explorer, or the current Folder-state form
			// when no explorer is held. A true result tells the loop in
			// WaitAndContinueInlineResponse to try again.
			var explorer = this.Explorer;
			olfrmExplorerDS paneForm = null;
			if (explorer != null)
			{
				logger.Trace("CExplorerMailItemEventHandler :: ContinueInlineResponse 2");
				paneForm = AddinModule.CurrentInstance.paneExplorerDS.GetForm(explorer) as olfrmExplorerDS;
			}
			else
			{ //for some reason explorer was null so find active explorer pane
				logger.Trace("CExplorerMailItemEventHandler :: ContinueInlineResponse 3");
				paneForm = AddinModule.CurrentInstance.paneExplorerDS.GetCurrentForm(AddinExpress.OL.EmbeddedFormStates.Folder) as olfrmExplorerDS;
			}
			if (paneForm != null)
			{
				logger.Trace("CExplorerMailItemEventHandler :: ContinueInlineResponse 4");
				paneForm.DoInlineResponse(mi as Microsoft.Office.Interop.Outlook.MailItem);
				return false;
			}
			logger.Trace("CExplorerMailItemEventHandler :: ContinueInlineResponse 5");
			return true;
		}

		/// <summary>
		/// Try to pass the item to the pane of the current Explorer
		/// </summary>
		/// <param name="mi"></param>
		/// <returns><c>true</c> if the pane was not found and it should be tried again</returns>
		private bool ContinueInlineDraft(Microsoft.Office.Interop.Outlook._MailItem mi, bool invoke)
		{
			logger.Trace("CExplorerMailItemEventHandler :: ContinueInlineDraft 1");
			// Uses the same pane lookup as ContinueInlineResponse but passes the item unchanged to
			// DoInlineDraft. It is called by the 50-try retry loop in
			// ExplorerInlineResponseOpenEx, which stops on a false result.
			var explorer = this.Explorer;
			olfrmExplorerDS paneForm = null;
			if (explorer != null)
			{
				logger.Trace("CExplorerMailItemEventHandler :: ContinueInlineDraft 2");
				paneForm = AddinModule.CurrentInstance.paneExplorerDS.GetForm(explorer) as olfrmExplorerDS;
			}
			else
			{ //for some reason explorer was null so find active explorer pane
				logger.Trace("CExplorerMailItemEventHandler :: ContinueInlineDraft 3");
				paneForm = AddinModule.CurrentInstance.paneExplorerDS.GetCurrentForm(AddinExpress.OL.EmbeddedFormStates.Folder) as olfrmExplorerDS;
			}
			if (paneForm != null)
			{
				logger.Trace("CExplorerMailItemEventHandler :: ContinueInlineDraft 4");
				paneForm.DoInlineDraft(mi);
				return false;
			}
			logger.Trace("CExplorerMailItemEventHandler :: ContinueInlineDraft 5");
			return true;
		}


		/// <summary>
		/// Raised at the end of Explorer_SelectionChange(bool) with the newly attached mail item,
		/// or null when a non-mail item is selected. It is not raised for a reselected item, an
		/// inline response, the Outbox, or when the preview pane is hidden.
		/// </summary>
		public Action<SelectionChangeEventArgs> SelectionChange { get; set; }

		public class SelectionChangeEventArgs : EventArgs
		{
			public object Item { get; private set; }
			public SelectionChangeEventArgs(object item)
			{
				Item = item;
			}
		}

		/// <summary>
		/// One-shot flag set just before the Outbox re-send. The next Explorer_SelectionChange call
		/// only clears it and returns, skipping performance logging and attachment.
		/// </summary>
		private bool ignoreNextSelectionChange;

		/// <summary>
		/// Runs performance bookkeeping first, then either the Outbox re-send, full selection
		/// handling (preview pane visible, which also checks for an inline response) or plain
		/// reattachment.
		/// </summary>
		private void Explorer_SelectionChange()
		{
			logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 1");
			if (ignoreNextSelectionChange)
			{
				logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 2");
				ignoreNextSelectionChange = false;
				return;
			}

			try
			{
				// Example: on the first call the counter becomes 1 and the folder-switch check
				// runs. On the second call it becomes 2, LoadStopwatch's elapsed time is logged
				// once as load time, and the counter goes back to 0. LoadMeasurementLogged then
				// blocks any further load logging.
				AddinModule.CurrentInstance.FolderSwitchingStopwatch.Stop();
				AddinModule.CurrentInstance.CounterLoadMeasurement++;

				if (AddinModule.CurrentInstance.CounterLoadMeasurement == 2 && !AddinModule.CurrentInstance.LoadMeasurementLogged)
				{
					logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 3");
					AddinModule.CurrentInstance.LoadMeasurementLogged = true;
					AddinModule.CurrentInstance.CounterLoadMeasurement = 0;
					AddinModule.CurrentInstance.LoadStopwatch.Stop();

					var newPerformanceTimeLog =
						new Utilities.FeaturesPerformanceDataObjects.FeatureLoadingOutlookPerformanceDataObject
						{
							TimeTakenMs = AddinModule.CurrentInstance.LoadStopwatch.Elapsed.TotalMilliseconds
						};

					Utilities.PerformanceLogger.Instance.LogPerformanceEventDetails(newPerformanceTimeLog);
				}
				else if (SecMsg.ClientLib.Utilities.PerformanceTimesLogging.IsPerformanceTimeLogValid(AddinModule.CurrentInstance.FolderSwitchingMeasurementLogged, AddinModule.CurrentInstance.FolderSwitchingMeasurementCurrentLoggedTime, AddinModule.CurrentInstance.FolderSwitchingStopwatch.Elapsed.ToString()))
				{
					logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 4");
					// Stores the elapsed text that IsPerformanceTimeLogValid compares against as
					// the last logged switch time.
					AddinModule.CurrentInstance.FolderSwitchingMeasurementCurrentLoggedTime = AddinModule.CurrentInstance.FolderSwitchingStopwatch.Elapsed.ToString();
					AddinModule.CurrentInstance.FolderSwitchingMeasurementLogged = true;

					// The from-folder is the previously stored ExplorerCurrentFolder and the
					// to-folder is the explorer's current folder, each with its item count.
					// Afterwards the stored folder is updated and the stopwatch reset, so the next
					// switch is measured from zero.
					var newSwitchTime = new Utilities.FeaturesPerformanceDataObjects.FeatureSwitchingFoldersPerformanceDataObject
					{
						TimeTakenMs = AddinModule.CurrentInstance.FolderSwitchingStopwatch.Elapsed.TotalMilliseconds,
						ExtensionData = new Utilities.FeaturesPerformanceDataObjects.FolderSwitchExtensionDataObject
						{
							FolderSwitchFolderData = new Utilities.FeaturesPerformanceDataObjects.FolderSwitchFolderDataDataObject
							{
								FromFolder = new Utilities.FeaturesPerformanceDataObjects.OutlookFolderDetailsDataObject
								{
									Name = AddinModule.CurrentInstance.ExplorerCurrentFolder.Name,
									MessageCount = AddinModule.CurrentInstance.ExplorerCurrentFolder.Items.Count
								},
								ToFolder = new Utilities.FeaturesPerformanceDataObjects.OutlookFolderDetailsDataObject
								{
									Name = Explorer.CurrentFolder.Name,
									MessageCount = Explorer.CurrentFolder.Items.Count
								}
							}
						}
					};

					Utilities.PerformanceLogger.Instance.LogPerformanceEventDetails(newSwitchTime);

					logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 5");
					AddinModule.CurrentInstance.ExplorerCurrentFolder = Explorer.CurrentFolder;
					AddinModule.CurrentInstance.FolderSwitchingStopwatch.Reset();
				}

				// Cleared at the end of every pass.
				if (AddinModule.CurrentInstance.FolderSwitchingMeasurementLogged)
				{
					logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 6");
					AddinModule.CurrentInstance.FolderSwitchingMeasurementLogged = false;
				}
			}
			catch (Exception ex)
			{
				// Logging failures are only recorded; selection handling below still runs.
				logger.Error(ex, "Unable to complete performance logging");
			}

			if (IsOutbox)
			{
				logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 7");
				using (var cc = new CComContainer())
				{
					var selection = cc.Add(_explorer.Selection);
					Microsoft.Office.Interop.Outlook.MailItem selItem = null;
					logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 8");
					if (selection != null && selection.Count >= 1)
					{
						selItem = cc.Add(selection[1] as Microsoft.Office.Interop.Outlook.MailItem);
						if (selItem != null)
						{
							logger.Info("Selected item is in Outbox. Reseting Submitted state by sending.");
						}

						try
						{
							logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 9");

							// Only an item with an empty ReceivedByEntryID is re-sent. Both flags
							// are raised before Send(), so the next selection change here is
							// skipped once and IgnoreNextSend is set for this same send.
							if (string.IsNullOrEmpty(selItem?.ReceivedByEntryID) && selItem != null)
							{
								ignoreNextSelectionChange = true;
								COlUIHandler.IgnoreNextSend = true;
								//reset OutboxItem
								selItem.Send();
							}
						}
						catch (Exception ex)
						{
							logger.Error(ex);
						}
					}
				}

				logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 10");
				// The Outbox branch ends here, without attaching handlers or raising
				// SelectionChange.
				return;
			}

			// With the preview pane visible, an inline response can be active, so the full handler
			// runs with checkInline set. Otherwise only the selection is reattached.
			if (Explorer.IsPaneVisible(Microsoft.Office.Interop.Outlook.OlPane.olPreview))
			{
				logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 11");
				Explorer_SelectionChange(true);
			}
			else
			{
				logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChange 12");
				AttachToSelection();
			}
		}



		private void Explorer_SelectionChange(bool checkInline)
		{
			logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 1");
			// In a disallowed folder the toolbar state is reset to None and nothing is attached.
			if (COlUtils.IsActiveExplorerCurrentFolderDisallowed(Explorer))
			{
				logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 2");
				logger.Info("AttachToExplorer :: Current folder is not supported.");
				if (CurrentViewModel != null) CurrentViewModel.State = torvelia.Client.ToolbarUi.PelleMexState.None;
				return;
			}
			// While IsInlineResponse is true, nothing beyond the folder check happens. That is why
			// ExplorerInlineResponseCloseEx clears it before calling this method.
			if (!IsInlineResponse)
			{
				logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 3");
				Microsoft.Office.Interop.Outlook.MailItem selItem = null;
				using (var cc = new CComContainer())
				{
					// ActiveInlineResponse is read late-bound through dynamic only when the host
					// major version is 15 or higher and checkInline is set. Otherwise selItem
					// stays null and the regular selection path runs.
					if (AddinModule.CurrentInstance.HostMajorVersion >= 15 && checkInline)
					{
						logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 4");
						selItem = cc.Add(((dynamic)_explorer).ActiveInlineResponse as Microsoft.Office.Interop.Outlook.MailItem);
						logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 5");
					}
					if (selItem == null)
					{//not an inline response
						logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 6");
						var cc1 = AttachToSelection();
						// Handles the three results of AttachToSelection. False (same item)
						// returns without a callback. Null (non-mail item) clears handlers and
						// raises SelectionChange with null. True reads the current item back from
						// handlers, when present, to pass to SelectionChange.
						if (!cc1.HasValue || !cc1.Value)
						{
							//same selection? or not a mailitem

							//stop
							if (cc1 == false)
							{
								//same selection
								logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 7");
								logger.Debug("Same mail item selected, stopping now.");
								return;
							}
							if (!cc1.HasValue)
							{
								//non-MailItem, reset
								logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 8");
								this.handlers = null;
								logger.Debug("Non-MailItem selected.");
							}
						}
						else if (this.handlers != null)
						{//set
							logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 9");
							selItem = this.handlers.GetCurrentItem(cc) as Microsoft.Office.Interop.Outlook.MailItem;
						}
						logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 10");
					}
					else
					{
						logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 11");
						//inline response, attach it
						(this).AttachHandlers(selItem);
						IsInlineResponse = true;
						logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 12");
						return;
					}

					if (SelectionChange != null)
					{
						logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 13");
						SelectionChange(new SelectionChangeEventArgs(selItem));
					}
				}
			}
			logger.Trace("CExplorerMailItemEventHandler :: Explorer_SelectionChangeB 14");
		}
		#endregion

		/// <summary>
		/// The explorer COM object is released before base disposal runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			logger.Trace("CExplorerMailItemEventHandler :: Dispose 1");
			if (_explorer != null)
			{
				logger.Trace("CExplorerMailItemEventHandler :: Dispose 2");
				System.Runtime.InteropServices.Marshal.ReleaseComObject(_explorer);
				_explorer = null;
				logger.Trace("CExplorerMailItemEventHandler :: Dispose 3");
			}
			logger.Trace("CExplorerMailItemEventHandler :: Dispose 4");
			base.Dispose(disposing);
		}

		internal void ExplorerInlineResponseOpenEx(Microsoft.Office.Interop.Outlook._MailItem mi, Microsoft.Office.Interop.Outlook._Explorer _Explorer)
		{
			logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 1");
			// Set first, so AttachedTo reports InlineResponse and Explorer_SelectionChange(bool)
			// stays idle while the reply is open.
			IsInlineResponse = true;

			using (var cc = new CComContainer())
			{
				logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 2");

				// An Outbox parent folder is only logged; it does not change the path taken.
				var parentFolder = cc.Add(mi.Parent as Microsoft.Office.Interop.Outlook.MAPIFolder);
				if (parentFolder != null && parentFolder.IsOutbox())
				{
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 3");
					logger.Info($"Creating instance. Folder '{parentFolder.FolderPath}' (Outbox folder found)");
				}

				logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 4");
				olfrmExplorerDS form = AddinModule.CurrentInstance.paneExplorerDS.GetCurrentForm(AddinExpress.OL.EmbeddedFormStates.Folder) as olfrmExplorerDS;
				// mi is added to the container only when a form exists. In the other branches it
				// is passed to background retries that run after this using block ends.
				if (form != null) cc.Add(mi);
				logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 5");
				// Checks the Drafts folder of the collection's ActiveExplorer, which is not
				// necessarily this handler's explorer.
				if (CMailItemEventHandlerCollection.Instance.ActiveExplorer.IsCurrentFolderDrafts())
				{
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 6");
					if (form == null)
					{
						logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 7");
						// Retries up to 50 times, 200 ms apart, which is about 10 seconds plus the
						// time each attempt takes. Each attempt goes through Runner.Run, and the
						// loop ends once ContinueInlineDraft returns false; one more delay still
						// follows a successful attempt.
						AddinModule.CurrentInstance.Runner.RunTaskInBackground(async (Microsoft.Office.Interop.Outlook._MailItem m) =>
						{
							var tryAgain = true;
							int tries = 50;
							while (tryAgain && tries > 0)
							{
								logger.Trace($"CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 8 : Retry: {tries}");
								await AddinModule.CurrentInstance.Runner.Run((m2) =>
								{
									tryAgain = ContinueInlineDraft(m2, true);
								}, m);
								await Task.Delay(TimeSpan.FromMilliseconds(200));
								tries--;
							}
						}, mi);
					}
					else
					{
						logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 9");
						form.DoInlineDraft(mi);
					}
				}
				else if (form == null)
				{//this is needed when trying inline response but inline response is not instantiated yet
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 10");
					// The form does not exist yet, so lookups are retried for at most 200 ms.
					WaitAndContinueInlineResponse(mi, TimeSpan.FromMilliseconds(200));
				}
				else
				{
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 11");
					// The reply action is set on the form before DoInlineResponse runs.
					form.currentAction = Legacy.EInspectorAction.iaReplayMail;
					form.DoInlineResponse(mi as Microsoft.Office.Interop.Outlook.MailItem);
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 12");
				}
				logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 13");
				// OnActivate runs in every branch, even while pane work is still pending in the
				// background.
				OnActivate();
				logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseOpenEx 14");
			}
		}
		private void WaitAndContinueInlineResponse(Microsoft.Office.Interop.Outlook._MailItem mailItem, TimeSpan timeLimit)
		{
			logger.Trace("CExplorerMailItemEventHandler :: WaitAndContinueInlineResponse 1");
			// The time limit starts counting when the source is created. For example, with the 200
			// ms passed by ExplorerInlineResponseOpenEx, waiting stops 200 ms after this line,
			// however many attempts have run.
			var cancellationTokenSource = new System.Threading.CancellationTokenSource(timeLimit);
			var token = cancellationTokenSource.Token;
			try
			{
				logger.Trace("CExplorerMailItemEventHandler :: WaitAndContinueInlineResponse 2");
				AddinModule.CurrentInstance.Runner.RunBackgroundTask(new Action<Microsoft.Office.Interop.Outlook._MailItem>((mi) =>
				{
					bool tryAgain = true;
					while (tryAgain)
					{
						logger.Trace("CExplorerMailItemEventHandler :: WaitAndContinueInlineResponse 3");
						var ms = new System.Threading.ManualResetEventSlim();
						// The finally block releases the wait even if ContinueInlineResponse
						// throws. In that case tryAgain keeps its earlier value, true, so the
						// lookup is tried again.
						AddinModule.CurrentInstance.Runner.Run((m) =>
						{
							try
							{
								tryAgain = ContinueInlineResponse(m);
							}
							catch (Exception ex)
							{
								logger.Warn(ex);
							}
							finally
							{
								ms.Set();
							}
						}, mi);
						// Throws OperationCanceledException once the token's time limit is
						// reached, which ends the retry loop.
						ms.Wait(token);
					}
				}), mailItem);
				logger.Trace("CExplorerMailItemEventHandler :: WaitAndContinueInlineResponse 4");
			}
			catch (OperationCanceledException)
			{
				logger.Warn("Timed out.");
			}
			catch (Exception ex)
			{
				logger.Error(ex);
			}
		}

		internal void ExplorerInlineResponseCloseEx(Microsoft.Office.Interop.Outlook._Explorer _Explorer)
		{
			logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 1");
			// Cleared first, because Explorer_SelectionChange(bool) below does nothing while it is
			// set.
			IsInlineResponse = false;
			using (var cc = new CComContainer())
			{
				logger.Info("adxolEvents_ExplorerInlineResponseClose :: called.");
				logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 2");
				// Looks for the form in this order: the current Folder-state form, then the active
				// explorer's form, then falls back to ReturnToReadingMode(true).
				var paneForm = AddinModule.CurrentInstance.paneExplorerDS.GetCurrentForm(AddinExpress.OL.EmbeddedFormStates.Folder) as olfrmExplorerDS;

				logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 3");
				if (paneForm != null)
				{
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 4");
					// Closes the reply and switches the pane to reading mode before re-running
					// selection handling. checkInline is false there, so the closing inline
					// response is not attached again, and the pane refreshes afterwards.
					paneForm.DoCloseInlineResponse();
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 5");
					paneForm.currentAction = Legacy.EInspectorAction.iaReadMail;
					paneForm.Mode = olfrmExplorerDS.ExplorerPaneMode.ReadingMode;
					logger.Debug("Calling Explorer_SelectionChange from within ExplorerInlineResponseCloseEx.");
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 6");
					Explorer_Activate();
					Explorer_SelectionChange(false);
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 7");
					paneForm.RefreshSelectedItem();
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 8");
				}
				else
				{//try to get active explorer
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 9");
					var explorer = cc.Add(AddinModule.CurrentInstance.outlookApp.ActiveExplorer());
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 10");
					paneForm = AddinModule.CurrentInstance.paneExplorerDS.GetForm(explorer) as olfrmExplorerDS;
					logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 11");
					if (paneForm != null)
					{
						logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 12");
						paneForm.DoCloseInlineResponse();
						logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 13");
						paneForm.currentAction = Legacy.EInspectorAction.iaReadMail;
						paneForm.Mode = olfrmExplorerDS.ExplorerPaneMode.ReadingMode;
						logger.Debug("Calling Explorer_SelectionChange from within ExplorerInlineResponseCloseEx.");
						logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 14");
						Explorer_Activate();
						Explorer_SelectionChange(false);
						logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 15");
						paneForm.RefreshSelectedItem();
						logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 16");
					}
					else
					{
						logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 17");
						// With no pane form found at all, the add-in is returned to reading mode.
						AddinModule.CurrentInstance.ReturnToReadingMode(true);
					}

				}
				logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 18");
				// OnDeactivate runs in every branch after the pane has been handled.
				OnDeactivate();
				logger.Trace("CExplorerMailItemEventHandler :: ExplorerInlineResponseCloseEx 19");
			}
		}

		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
	}
}
