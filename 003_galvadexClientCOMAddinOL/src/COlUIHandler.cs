/*
 * Intercepts Outlook UI events for a secure-messaging add-in: the send event, built-in command bar
 * clicks, the add-in's own menu items and update checks. It also rewrites mail bodies so they
 * carry a generated signature block. ItemSend works through a chain of early exits, then sends the
 * message over REST and acts on the returned SendResult. A cancelled result schedules a close or
 * delete of the item, or both. Otherwise it queues an action under the item's id, which the next
 * ItemSend for that same item removes and runs. The static fields hold state that all calls share:
 * two one-shot flags, a set of entry ids to skip, the postponed-action queue and one timing
 * stopwatch. The event handlers wrap their work in COlState.DisableSecWarning and EnableSecWarning
 * (the latter in a finally), and write a performance record on every exit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using AddinExpress.MSO;
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Dialogs;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.Client.COMAddin.OL.Implementation.ESignature;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Features;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Implementation.Utilities.FeaturesPerformanceDataObjects;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.SecureMessaging.API.DTO;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using galvadex.Client.COMAddin.OL.Panes;
using NLog;
using Office = Microsoft.Office.Core;
using torvelia.Client.ToolbarUi.Resources;
using Redemption;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;

namespace galvadex.Client.COMAddin.OL
{
	using OL = Microsoft.Office.Interop.Outlook;

	/// <summary>
	/// Every member is static, so the flags, the queue and the stopwatch below are shared by every
	/// window and every send in the process.
	/// </summary>
	public class COlUIHandler
	{
		private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// A one-shot skip. ItemSend reads this flag before anything else, sets it back to false
		/// and returns without touching e.Cancel. Setting it once therefore lets exactly one send
		/// through unprocessed.
		/// </summary>
		public static bool IgnoreNextSend
		{
			get;
			set;
		}

		/// <summary>
		/// A one-shot request to make the next send secure. While it is set, ItemSend skips the
		/// first default-secure check. After the body and recipients are extracted, ItemSend copies
		/// the flag to vm.ForceSecureConversion and clears it. Any exit before that point leaves
		/// the flag set for the following send.
		/// </summary>
		public static bool ForceNextSecureConversion
		{
			get;
			set;
		}

		/// <summary>
		/// Outlook's send hook. Each exit sets e.Cancel to decide whether Outlook's own send goes
		/// ahead, or leaves it as it came in. A secure message ends with e.Cancel equal to
		/// SendResult.IsCancelled. Any exception cancels the send. The local function at the end
		/// holds the post-send work and reads vm, e and searchKey from this method.
		/// </summary>
		public static void ItemSend(object sender, ADXOlItemSendEventArgs e)
		{
			// One static stopwatch times every send. Its reading is logged only on the path that
			// reaches SecureMessageSendUsingRest.Send.
			COlUIHandler._messageSendingStopwacth.Restart();
			PerformanceLogging performanceLogging = new PerformanceLogging();
			string searchKey = null;
			SecureMessageViewModel vm = null;
			if (COlUIHandler.IgnoreNextSend)
			{
				COlUIHandler.IgnoreNextSend = false;
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return;
			}
			// The disposable is held until all branches and the finally have run, so draft saving
			// stays disabled for the whole handler, including the item.Save call further down.
			using (CMailItemEvents.DisableSaveDraft())
			{
				// COM objects obtained through this container are scoped to the using block, among
				// them the item that vm.GetMailItem returns later.
				using (var cComContainer = new CComContainer())
				{
					try
					{
						// This check runs on the raw event item before the null test below. The
						// `as` cast yields null for anything that is not a mail item.
						if (SendStopper.IsSendStopped(e.Item as OL._MailItem))
						{
							COlUIHandler.logger.Trace("Leaving ItemSend because item is a sync sent message.");
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						OL._MailItem item = e.Item as OL._MailItem;
						if (item == null)
						{
							COlUIHandler.logger.Info("Not a mail item so I'm letting it go.");
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						if (item != null)
						{
							COlUIHandler.logger.Info("Event: Item Send. ID: {0}.", new object[] { item.GetTorveliaItemId() });
						}
						if (!COlState.email2Loaded)
						{
							COlUIHandler.logger.Info("Leaving ItemSend because !COlState.email2Loaded.");
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						if (item.GetXHeader("X-Secure-Message-SyncSent") == "PreProcess")
						{
							COlUIHandler.logger.Info("Ignoring item because its a sent sync item.");
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						COlState.DisableSecWarning();
						// Each registered entry id skips exactly one send, because it is removed
						// when matched. An item with a null EntryID never matches.
						if (item.EntryID != null && COlUIHandler.IgnoreEntryIDs.Contains(item.EntryID))
						{
							COlUIHandler.IgnoreEntryIDs.Remove(item.EntryID);
							COlUIHandler.logger.Info("Leaving ItemSend because IgnoreEntryIDs contains: {0}.", new object[] { item.EntryID });
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						// The item id is the key for the postponed-action queue and for the
						// view-model lookup. The local function below also reads it when it queues
						// a new action.
						searchKey = item.GetTorveliaItemId();
						Action action = null;
						// This item is being sent a second time after a non-cancelled secure send.
						// The queued action is taken out atomically and run, and Outlook is
						// allowed to finish the send. TryRemove guarantees that an action runs at
						// most once.
						if (COlUIHandler.postponedSendActions.TryRemove(searchKey, out action))
						{
							e.Cancel = false;
							action();
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						// The view model is matched on OutlookId against the item id. If several
						// match, FirstOrDefault takes the first.
						vm = SecureMessageViewModel.All.FirstOrDefault<SecureMessageViewModel>((SecureMessageViewModel m) => m.OutlookId == searchKey);
						COlUIHandler.logger.Info("Preparing message to send.");
						if (vm == null)
						{
							COlUIHandler.logger.Info("Can't find the view model for this mail item. Therefore it's not a mailitem that's loaded in an inspector or explorer window so is part of some background automation process. E.g. user received a message with the voting option and voted, Outlook creates a reply and sends immediately (no inspector). Letting the mailitem go (Cancel == false).");
							e.Cancel = false;
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						// Only a message that is neither forced nor already secure is offered the
						// default-secure conversion here. A false flag cancels the send. A true
						// flag can still come back with a null view model, and the next check lets
						// that message through as a plain message.
						if (!COlUIHandler.ForceNextSecureConversion && !vm.IsSecure)
						{
							bool flag = false;
							vm = DefaultSecure.CheckDefaultSecure(vm, out flag);
							if (!flag)
							{
								e.Cancel = true;
								performanceLogging.WriteLog(new MethodsPerformanceLogModel()
								{
									MethodName = MethodBase.GetCurrentMethod().Name,
									MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
								});
								return;
							}
						}
						if (vm == null)
						{
							COlUIHandler.logger.Info("Looks like a basic message. Let it through.");
							e.Cancel = false;
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						// The item is fetched again through the view model so that later COM use
						// goes through this handler's container rather than the event's reference.
						item = vm.GetMailItem(cComContainer);
						if (!item.Saved)
						{
							COlUIHandler.logger.Debug("MailItem not saved so saving now.");
							item.Save();
						}
						// ExtractBodyInto and ExtractRecipientsInto write into NewMessageDetails.
						// When it is null, the code calls SetEditing(true) before extracting.
						if (vm.NewMessageDetails == null)
						{
							vm.SetEditing(new bool?(true));
						}
						bool flag2 = false;
						if (!MessageExtractor.ExtractBodyInto(item, vm.NewMessageDetails, out flag2))
						{
							COlUIHandler.logger.Error("Cannot extract body from MailItem. Cancelling send.");
							e.Cancel = true;
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						if (!MessageExtractor.ExtractRecipientsInto(item, vm.NewMessageDetails, false))
						{
							COlUIHandler.logger.Error("Cannot extract recipients from MailItem. Cancelling send.");
							e.Cancel = true;
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						if (COlUIHandler.ForceNextSecureConversion)
						{
							COlUIHandler.ForceNextSecureConversion = false;
							vm.ForceSecureConversion = true;
						}
						// flag3 starts true and is passed by ref to the force check. The same
						// variable is then reused as the out value of the second default-secure
						// check below.
						bool flag3 = true;
						// A failing force-send check cancels the send and ends the handler: the
						// item is neither sent nor closed.
						if (!ForceSendSecure.CheckForceSendSecure(vm, ref flag3))
						{
							e.Cancel = true;
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						// A view model that is still not secure after the force check gets one
						// more default-secure check. A null result ends the handler. It cancels
						// only when flag3 comes back false; otherwise e.Cancel keeps its incoming
						// value.
						if (!vm.IsSecure)
						{
							SecureMessageViewModel secureMessageViewModel = DefaultSecure.CheckDefaultSecure(vm, out flag3);
							if (secureMessageViewModel == null)
							{
								if (!flag3)
								{
									e.Cancel = true;
								}
								performanceLogging.WriteLog(new MethodsPerformanceLogModel()
								{
									MethodName = MethodBase.GetCurrentMethod().Name,
									MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
								});
								return;
							}
							vm = secureMessageViewModel;
						}
						// The rule receives the inverse of IsGuest together with the product type.
						// When an attachment is required and none was added, the handler shows an
						// OK dialog and blocks the send.
						if (ESignatureRules.IsAttachmentRequiredInResponse(!vm.PenInfo.IsGuest, vm.Binding.ServiceSettings.ProductType) && vm.NoNewAttachmentsOrESigDocumentsHasBeenAddedIntoMessage)
						{
							ToolbarMessage.ShowOk(SecMsgResources.Instance.GetString(SecMsgResourceKey.ViewCompose.NO_ATTACHMENT.TEXT, new object[0]), SecMsgResources.Instance.GetString(SecMsgResourceKey.ViewCompose.NO_ATTACHMENT.TITLE, new object[0]), new object[0]);
							e.Cancel = true;
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
						// The result drives the post-send work first. e.Cancel then mirrors
						// IsCancelled, so a cancelled result stops Outlook's own send while the
						// scheduled close or delete runs afterwards.
						SendResult sendResult = SecureMessageSendUsingRest.Send(vm, item);
						ExecutePostSendOperation(sendResult);
						e.Cancel = sendResult.IsCancelled;
						performanceLogging.WriteLog(new MethodsPerformanceLogModel()
						{
							MethodName = MethodBase.GetCurrentMethod().Name,
							MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
						});
						COlUIHandler._messageSendingStopwacth.Stop();
						// AttachmentsCount adds the two counts, but the Attachments list comes
						// from Union, which removes duplicates. For example, 2 files plus 1
						// signature document give a count of 3, and the list can be shorter than
						// that if an item appears in both. Recipients are also de-duplicated: To
						// [a, b] with Cc [b] gives a, b.
						FeatureMessageSendingPerformanceDataObject featureMessageSendingPerformanceDataObject = new FeatureMessageSendingPerformanceDataObject()
						{
							TimeTakenMs = COlUIHandler._messageSendingStopwacth.Elapsed.TotalMilliseconds,
							ExtensionData = new MessageSendingExtensionDataObject()
							{
								AttachmentsCount = vm.Attachments.Count + vm.ESignatureDocuments.Count,
								Attachments = (
									from attachment in vm.Attachments.Union<MailAttachment>(vm.ESignatureDocuments)
									select new AttachmentDetailsDataObject()
									{
										Size = attachment.Size,
										Type = (attachment.IsEsign ? TypeOfAttachmentEnumDataObject.DocumentForApproval.ToString() : TypeOfAttachmentEnumDataObject.SecureFile.ToString())
									}).ToList<AttachmentDetailsDataObject>(),
								Recipients = vm.NewMessageDetails.To.Union<string>(vm.NewMessageDetails.Cc).Union<string>(vm.NewMessageDetails.Bcc)
							}
						};
						PerformanceLogger.Instance.LogPerformanceEventDetails(featureMessageSendingPerformanceDataObject);
						return;
					}
					catch (Exception exception)
					{
						// Every exception cancels the send. The same exception is logged twice,
						// once bare and once with a message.
						COlUIHandler.logger.Error(exception);
						e.Cancel = true;
						COlUIHandler.logger.Error(exception, "ItemSend failed due to exception. Send cancelled.");
					}
					finally
					{
						COlState.EnableSecWarning();
					}
				}
			}
			// Every path through the try returns, so this line runs only after the catch.
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});

			// Cancelled results lead to a delete, a close, or both, and to closing the pushed
			// pages. A non-cancelled result queues an action for the second ItemSend of the same
			// item. These actions depend on the vm, e and searchKey that ItemSend set up.
			void ExecutePostSendOperation(SendResult sendResult)
			{
				if (sendResult.IsCancelled)
				{
					if (sendResult.DeleteMailNow)
					{
						if (sendResult.CloseMailNow)
						{
							// The work runs in a background task after a one-second delay, so it
							// starts after this handler has returned to Outlook. It then hands the
							// COM work to AddinModule.CurrentInstance.Runner.
							Task.Run(async () =>
							{
								try
								{
									await Task.Delay(TimeSpan.FromSeconds(1));
									await AddinModule.CurrentInstance.Runner.Run(() =>
									{
										using (CComContainer container = new CComContainer())
										{
											// If the view model gives no item, the code falls back
											// to the item from the send event and adds it to this
											// container.
											OL._MailItem mailItem = vm?.GetMailItem(container);
											if (mailItem == null)
											{
												mailItem = container.Add<OL.MailItem>(e.Item as OL.MailItem);
											}
											// The item is registered for removal from Deleted
											// Items before it is discarded or deleted. An explorer
											// inline response is discarded through the Redemption
											// SafeExplorer. An inspector item is closed without
											// saving and then deleted.
											AddinModule.CurrentInstance.sentItemsEvents.RegisterEmailToBeDeletedFromDeletedItemsFolder(mailItem);
											if (vm.IsExplorer)
											{
												OL.Explorer explorer = container.Add<OL.Explorer>(AddinModule.CurrentInstance.outlookApp.ActiveExplorer());
												if (explorer != null)
												{
													SafeExplorer safeExplorer = container.Add<SafeExplorer>(RedemptionLoader.NewSafeExplorer());
													safeExplorer.Item = explorer;
													safeExplorer.ActiveInlineResponseDiscard();
												}
											}
											else
											{
												mailItem.Close(OL.OlInspectorClose.olDiscard);
												COlUIHandler.logger.Debug("Deleting email with torveliaId: " + mailItem.GetTorveliaItemId() + ". This should move the email into the deleted folder.");
												mailItem.Delete();
											}
										}
									});
								}
								catch (Exception exception)
								{
									COlUIHandler.logger.Error(exception);
								}
							});
						}
						else
						{
							// This path deletes without closing and without the delay. The Runner
							// call is not awaited. A failed delete is logged at Info because the
							// server has already sent the message.
							AddinModule.CurrentInstance.Runner.Run(() =>
							{
								using (CComContainer container = new CComContainer())
								{
									OL._MailItem mailItem = vm.GetMailItem(container);
									try
									{
										mailItem.Delete();
									}
									catch (Exception exception)
									{
										COlUIHandler.logger.Info(exception, "Could not delete mail item on send. Server sent.");
									}
								}
							});
						}
					}
					else if (sendResult.CloseMailNow)
					{
						COlUIHandler.logger.Warn("Forcing closing Inspector window because Send set closeNow.");
						// This path closes the item without saving after the same one-second
						// delay, but does not delete it.
						Task.Run(async () =>
						{
							try
							{
								await Task.Delay(TimeSpan.FromSeconds(1));
								await AddinModule.CurrentInstance.Runner.Run(() =>
								{
									using (CComContainer container = new CComContainer())
									{
										vm.GetMailItem(container).Close(OL.OlInspectorClose.olDiscard);
									}
								});
							}
							catch (Exception exception)
							{
								COlUIHandler.logger.Error(exception);
							}
						});
					}
					// Both cancelled outcomes pop every page in sendResult.Pages on the content
					// form's thread. When ContentForm is null, nothing is popped.
					sendResult.ContentForm?.Invoke(new Action(() =>
					{
						foreach (FrameworkElement page in sendResult.Pages)
						{
							FrameworkElement element = page;
							sendResult.ContentForm?.Pop(ref element);
						}
					}));
					performanceLogging.WriteLog(new MethodsPerformanceLogModel()
					{
						MethodName = MethodBase.GetCurrentMethod().Name,
						MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
					});
					return;
				}
				// Keyed by the item's GetTorveliaItemId value. When ItemSend sees this item again,
				// the action is taken out and run, and the item is let through (Cancel = false).
				// TryAdd does nothing if the key is already present, so an action that is still
				// queued is never overwritten.
				COlUIHandler.postponedSendActions.TryAdd(searchKey, () =>
				{
					// This runs only when ItemSend later takes the action out of the queue. It
					// logs the message GUID and pops the pages, like the cancelled path does.
					COlUIHandler.logger.Info(string.Format("Notification message sent.\r\nGUID: {0}\r\n", vm.NewMessageDetails.MessageGuid));
					sendResult.ContentForm.Invoke(new Action(() =>
					{
						foreach (FrameworkElement page in sendResult.Pages)
						{
							FrameworkElement element = page;
							sendResult.ContentForm.Pop(ref element);
						}
					}));
				});
			}
		}

		/// <summary>
		/// Intercepts a built-in Office control. It works out whether the click came from an
		/// explorer or an inspector, and for a single mail item hands the control id to
		/// ComposeActionRegistry and Composing.DoAction. On the DoAction path e.Cancel is not set
		/// here. Non-mail items and a non-ADXBuiltInControl sender get Cancel = false, and
		/// exceptions set Cancel = true.
		/// </summary>
		public static void BuiltInControl_ActionEx(object sender, ADXCancelEventArgs e)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			string str = "";
			using (CComContainer cComContainer = new CComContainer())
			{
				try
				{
					COlUIHandler.logger.Info("BuiltInControl_ActionEx");
					COlState.DisableSecWarning();
					if (!COlState.email2Loaded || !(sender is ADXBuiltInControl))
					{
						e.Cancel = false;
						performanceLogging.WriteLog(new MethodsPerformanceLogModel()
						{
							MethodName = MethodBase.GetCurrentMethod().Name,
							MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
						});
						return;
					}
					else
					{
						// The bar name is lowercased, and "standard" gets a suffix from its
						// parent's type. For example, an explorer's Standard bar becomes
						// "standardExp". A Standard bar whose parent is neither type stays
						// "standard" and falls into the inspector branch.
						string lower = ((Office.CommandBarButton)e.Control).Parent.Name.ToLower();
						if (lower == "standard")
						{
							if (((Office.CommandBarButton)e.Control).Parent.Parent is OL.Explorer)
							{
								lower = lower + "Exp";
							}
							else if (((Office.CommandBarButton)e.Control).Parent.Parent is OL.Inspector)
							{
								lower = lower + "Insp";
							}
						}
						int id = ((ADXBuiltInControl)sender).Id;
						object activeInspectorItem = null;
						// These bar names count as explorer context: the explorer's Standard bar,
						// the context menu and the action bar. Every other name is treated as an
						// inspector.
						if (lower == "standardExp" || lower == "context menu" || lower == "action")
						{
							COlUIHandler.logger.Info(string.Format("BuiltInControl_ActionEx :: CmdBar: {0}. Explorer case. This could be the ALT+ shortcuts or right-click case", lower));
							str = "explorer";
							try
							{
								OL.Explorer explorer = cComContainer.Add<OL.Explorer>(COlState.adxModule.outlookApp.ActiveExplorer());
								if (explorer == null)
								{
									performanceLogging.WriteLog(new MethodsPerformanceLogModel()
									{
										MethodName = MethodBase.GetCurrentMethod().Name,
										MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
									});
									return;
								}
								else
								{
									OL.Selection selection = null;
									try
									{
										// A failure to read Selection is swallowed and leaves
										// selection null. The method then returns without changing
										// e.Cancel.
										selection = cComContainer.Add<OL.Selection>(explorer.Selection);
									}
									catch
									{
									}
									if (selection == null || selection.Count <= 0)
									{
										performanceLogging.WriteLog(new MethodsPerformanceLogModel()
										{
											MethodName = MethodBase.GetCurrentMethod().Name,
											MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
										});
										return;
									}
									else if (selection.Count <= 1)
									{
										activeInspectorItem = cComContainer.Add(selection[1]);
									}
									else
									{
										// With several items selected, only these two control ids
										// show a message and cancel the command. Any other id
										// returns with e.Cancel untouched.
										if (id == 356 || id == 1970)
										{
											COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.UiHandlerMultiMsgCtrFDisabled]);
											e.Cancel = true;
										}
										performanceLogging.WriteLog(new MethodsPerformanceLogModel()
										{
											MethodName = MethodBase.GetCurrentMethod().Name,
											MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
										});
										return;
									}
								}
							}
							catch (Exception exception)
							{
								// An exception here leaves activeInspectorItem null, so control
								// reaches the non-mail branch, which sets Cancel = false.
								COlUIHandler.logger.Info(exception, "BuiltInControl_ActionEx");
							}
						}
						else
						{
							COlUIHandler.logger.Info(string.Format("BuiltInControl_ActionEx :: CmdBar: {0}. Assuming Inspector case. This could be the ALT+ shortcuts case", lower));
							str = "inspector";
							// In the inspector case the item comes from the active inspector, not
							// from any selection.
							activeInspectorItem = cComContainer.Add(COlUtils.GetActiveInspectorItem(COlState.adxModule.outlookApp));
						}
						if (activeInspectorItem != null && activeInspectorItem is OL._MailItem)
						{
							// The string "explorer" or "inspector" is passed with the control id,
							// so the pushed action records where the click came from.
							Composing.DoAction(ComposeActionRegistry.Push(id, str), null, null, null);
						}
						else
						{
							e.Cancel = false;
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
							return;
						}
					}
				}
				catch (Exception exception1)
				{
					Exception exception = exception1;
					e.Cancel = true;
					COlUIHandler.logger.Info(exception, "BuiltInControl_ActionEx::" + str);
				}
				finally
				{
					COlState.EnableSecWarning();
				}
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Dispatches the add-in's menu items on the button's Parameter string. The "helpItem"
		/// prefix and its variants are compared case-insensitively, while the other values must
		/// match exactly. Any exception is logged and swallowed.
		/// </summary>
		public static void btnExplorerMenuItem_Click(object sender)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			try
			{
				COlState.DisableSecWarning();
				ADXCommandBarButton aDXCommandBarButton = sender as ADXCommandBarButton;
				if (aDXCommandBarButton == null)
				{
					performanceLogging.WriteLog(new MethodsPerformanceLogModel()
					{
						MethodName = MethodBase.GetCurrentMethod().Name,
						MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
					});
					return;
				}
				else
				{
					string parameter = aDXCommandBarButton.Parameter;
					if (parameter.StartsWith("helpItem", StringComparison.InvariantCultureIgnoreCase))
					{
						if (parameter.Equals("helpItem1", StringComparison.InvariantCultureIgnoreCase))
						{
							// The literal address is only a fallback. PackageFeatureLinkOnClick
							// prefers a link configured for the feature in the default activation.
							COlUIHandler.PackageFeatureLinkOnClick(parameter, "http://help.vendor.example/");
						}
						else if (parameter.Equals("helpItem2", StringComparison.InvariantCultureIgnoreCase))
						{
							COlUIHandler.PackageFeatureLinkOnClick(parameter, "http://www.vendor.example/whats_new");
						}
						else if (parameter.Equals("helpItem7Policies", StringComparison.InvariantCultureIgnoreCase))
						{
							COlUIHandler.PackageFeatureLinkOnClick(parameter, "http://www.vendor.example/policies");
						}
						else if (parameter.Equals("helpItem8About", StringComparison.InvariantCultureIgnoreCase))
						{
							ToolbarMessage.ShowAbout();
						}
						else
						{
							// An unknown help item passes an empty fallback, so a browser opens
							// only if the activation defines a link for it.
							COlUIHandler.PackageFeatureLinkOnClick(parameter, "");
						}
					}
					else if (parameter == "support")
					{
						ToolbarErrors.ShowContactSupportDialog(SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.Title], SecMsgResources.Instance[SecMsgAddinResourceKey.ReportError.ReportErrorTitle], "", 0, "", "");
					}
					else if (parameter == "updates")
					{
						COlUIHandler.CheckForUpdates();
					}
					else if (parameter == "settings" || parameter == "accounts")
					{
						// The settings and accounts items both go to ShowFromMenu, which receives
						// the parameter to tell them apart.
						AddinModule.CurrentInstance.ShowFromMenu(parameter);
					}
					else if (parameter == "invites")
					{
						COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.InviteButtonMessage], SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.InviteNewUsers], EMail2MsgBoxType.e2mOK);
					}
					else if (parameter == "reponline")
					{
						COlUtils.OpenBrowser("https://server.iad.liveperson.net/hc/YOUR_SITE_ID/?cmd=file&file=visitorWantsToChat&site=YOUR_SITE_ID&SESSIONVAR!opid=2&imageUrl=https://server.iad.liveperson.net/hcp/Gallery/ChatButton-Gallery/English/General/1a/&referrer='Outlook Toolbar'", null);
					}
				}
			}
			catch (Exception exception)
			{
				COlUIHandler.logger.Info(exception, "btnExplorerMenuItem_Click");
			}
			finally
			{
				COlState.EnableSecWarning();
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Resolves the link for a feature id. When the default activation has the feature, its
		/// extLink replaces the fallback even if that link is empty, and in that case nothing
		/// opens. When the feature is missing, the fallback is used, and an empty fallback opens
		/// nothing.
		/// </summary>
		public static void PackageFeatureLinkOnClick(string sFeatureID, string sDefaultUrl)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			string str = sDefaultUrl;
			CActivation defaultActivation = CConfig.GetDefaultActivation();
			Feature feature = null;
			if (defaultActivation != null && defaultActivation.packageFeatures != null && (feature = defaultActivation.packageFeatures.GetFeature(sFeatureID)) != null)
			{
				str = feature.uiAttributes.extLink;
			}
			if (!string.IsNullOrEmpty(str))
			{
				COlUtils.OpenBrowser(str, null);
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Chooses the update path from the deployment flags. isClickTwiceDeployed leads to the MSI
		/// check. A deployment that is not ClickOnce only logs. A check already in progress returns
		/// at once. Otherwise the ClickOnce manifest is compared with the installed version.
		/// </summary>
		public static void CheckForUpdates()
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			if (COlState.isClickTwiceDeployed)
			{
				COlUIHandler.CheckForMsiUpdates();
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
			}
			else if (!COlState.isClickOnceDeployed)
			{
				COlUIHandler.logger.Info("CheckForUpdates :: Called but plug-in deployed using MSI");
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
			}
			else if (COlState.updateNotificationInProgress)
			{
				COlUIHandler.logger.Info("CheckForUpdates :: Already checking for updates. Do not enter here again");
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
			}
			else
			{
				// The finally clears this flag on every path. It therefore only stops a second
				// check from starting while this synchronous call is still running, for example
				// while its dialog is open.
				COlState.updateNotificationInProgress = true;
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					ManifestInfo manifestInfo = (new ManifestInfo(null)).CheckForUpdates();
					// A null published version means the manifest could not be read, so the user
					// sees a service-unavailable error instead of an update result.
					if (manifestInfo.PublishedVersion == null)
					{
						COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.Errors.UiHandlerE2CasNotAvailErr]);
						COlState.updateNotificationInProgress = false;
						performanceLogging.WriteLog(new MethodsPerformanceLogModel()
						{
							MethodName = MethodBase.GetCurrentMethod().Name,
							MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
						});
					}
					else if (!manifestInfo.IsNewVersionPublished)
					{
						COlUIHandler.logger.Info("Add-in is up to date.");
						COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.NoUpdates], SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.Update]);
						COlState.updateNotificationInProgress = false;
						performanceLogging.WriteLog(new MethodsPerformanceLogModel()
						{
							MethodName = MethodBase.GetCurrentMethod().Name,
							MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
						});
					}
					else
					{
						Version publishedVersion = manifestInfo.PublishedVersion;
						NLog.Logger logger = COlUIHandler.logger;
						string str = "New version available: ";
						Version version = publishedVersion;
						logger.Info(str + (version != null ? version.ToString() : null));
						// A jump from major version 2 or lower to 3 or higher shows an
						// uninstall-first notice before the usual yes/no prompt. For example,
						// installed 2.5 and published 3.0 produce both dialogs.
						if (COlState.toolbarVersion.Major <= 2 && publishedVersion.Major >= 3)
						{
							COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.PelleMex.UninstallFirstToUpgradeMessage], SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.SuggestedUpdate.Title], EMail2MsgBoxType.e2mOK, null, "");
						}
						DialogResult dialogResult = COlUtils.Show(string.Format(SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.SuggestedUpdate.Body], publishedVersion.ToString()), SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.SuggestedUpdate.Title], EMail2MsgBoxType.e2mYesNo, null, "");
						COlState.updateNotificationInProgress = false;
						if (dialogResult != DialogResult.Yes)
						{
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
						}
						else
						{
							(new COlUIHandler.ClickOnceUpdateDelegate(COlUIHandler.DoClickOnceUpdate)).BeginInvoke(null, null);
							performanceLogging.WriteLog(new MethodsPerformanceLogModel()
							{
								MethodName = MethodBase.GetCurrentMethod().Name,
								MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
							});
						}
					}
				}
				finally
				{
					COlState.updateNotificationInProgress = false;
					Cursor.Current = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// The MSI update path. It does nothing unless the add-in is network-deployed. It reports
		/// "no updates" when auto-update is disabled or when no update location is returned. A
		/// non-empty location goes to LaunchMSIUpdates, but only after the user answers Yes.
		/// </summary>
		private static void CheckForMsiUpdates()
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			if (!COlState.adxModule.IsMSINetworkDeployed())
			{
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return;
			}
			if (!COlState.adxModule.IsMSIAutoUpdateEnabled())
			{
				COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.NoUpdates], SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.Update]);
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return;
			}
			string str = COlState.adxModule.CheckForMSIUpdates();
			if (string.IsNullOrEmpty(str))
			{
				COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.NoUpdates], SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.Update]);
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return;
			}
			if (COlUtils.Show(SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.UpdateQuestion], SecMsgResources.Instance[SecMsgAddinResourceKey.CheckForUpdates.SuggestedUpdate.Title], EMail2MsgBoxType.e2mYesNo, null, "") == DialogResult.Yes)
			{
				COlState.adxModule.LaunchMSIUpdates(str);
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		private static void DoClickOnceUpdate()
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			COlState.adxModule.CheckForUpdates();
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Returns the first selected item using Outlook's 1-based index, or null when there is no
		/// explorer, the selection cannot be read, or nothing is selected. The Selection object is
		/// released in the finally, but the returned item is not released here.
		/// </summary>
		public static object GetExplorerSelectedItem(OL._Explorer oExplorer)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			OL.Selection selection = null;
			if (oExplorer == null)
			{
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return null;
			}
			object item;
			try
			{
				try
				{
					selection = oExplorer.Selection;
				}
				catch
				{
				}
				if (selection == null || selection.Count <= 0)
				{
					performanceLogging.WriteLog(new MethodsPerformanceLogModel()
					{
						MethodName = MethodBase.GetCurrentMethod().Name,
						MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
					});
					item = null;
				}
				else
				{
					performanceLogging.WriteLog(new MethodsPerformanceLogModel()
					{
						MethodName = MethodBase.GetCurrentMethod().Name,
						MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
					});
					item = selection[1];
				}
			}
			finally
			{
				if (selection != null)
				{
					Marshal.ReleaseComObject(selection);
				}
			}
			return item;
		}

		/// <summary>
		/// Rewrites inline-image cid: references in an HTML body to plain attachment file names and
		/// marks those attachments as embedded. It returns true when at least one reference was
		/// replaced, and then writes the updated attachment info back to the item.
		/// </summary>
		public static bool FindAndReplaceCIDRefs(ref string sBody, CE2mItem e2mItem)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			if (e2mItem == null)
			{
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return false;
			}
			CEncoding cEncoding = e2mItem.attachments;
			if (cEncoding == null || cEncoding.length == 0)
			{
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return false;
			}
			bool flag = false;
			// Group 1 captures the opening quote, and \1 requires the same quote to close, so
			// group 2 is the src value. The tag must read "img" followed by a space.
			Regex regex = new Regex("<\\s*img [^\\>]*src\\s*=\\s*([\"\\'])(.*?)\\1");
			// The matches are taken from the body as it was before any replacement, so the loop is
			// not affected by the Replace calls below.
			foreach (Match match in regex.Matches(sBody))
			{
				string value = match.Groups[2].Value;
				if (!value.StartsWith("cid:"))
				{
					continue;
				}
				for (int i = 0; i < cEncoding.length; i++)
				{
					CEncoding child = cEncoding.GetChild(i);
					string str = child.GetValue("str-filename");
					// This is a prefix test. A src of "cid:logo.png@x1" matches an attachment
					// named "logo.png", and every occurrence of that whole src value in the body
					// becomes "logo.png".
					if (!value.StartsWith(string.Concat("cid:", str)))
					{
						continue;
					}
					flag = true;
					sBody = sBody.Replace(value, str);
					if (child.GetValueAsBool("bool-embedded"))
					{
						continue;
					}
					child.SetValue("bool-embedded", true);
					// Children are read by the 0-based index i but written back under a 1-based
					// key. For example, i = 0 is stored as "attach1", the same key scheme
					// ReplaceOlAttachments reads.
					cEncoding.SetValue(string.Concat("attach", (i + 1).ToString()), child);
				}
			}
			if (flag)
			{
				e2mItem.UpdateAttachmentsInfo(cEncoding);
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
			return flag;
		}

		/// <summary>
		/// Puts a signature block into the content and writes the content to the item. The block is
		/// manualE2k when given, otherwise one generated from e2mItem. When the content has no
		/// block, it is added. When it has blocks, they are all removed and a single new one is
		/// inserted. The write goes through Runner.RunAndWait, so it finishes before this method
		/// returns.
		/// </summary>
		public static void UpdateMailItemBody(OL._MailItem e1mItem, CE2mItem e2mItem, string sContent, OL.OlBodyFormat eFormat, string manualE2k = null)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			string str = (manualE2k == null ? e2mItem.GenerateSignature() : manualE2k);
			int num = 0;
			int num1 = 0;
			if (!CE2mItem.FindE2K(sContent, out num, out num1))
			{
				// In HTML the block goes in as a comment just before the last "</body". A "</body"
				// at index 0 counts as absent, so the comment is appended at the end instead.
				// Plain and rich text get the raw block after a blank line.
				if (eFormat == OL.OlBodyFormat.olFormatHTML && (num = sContent.LastIndexOf("</body")) > 0)
				{
					sContent = sContent.Insert(num, "\r\n<!--\r\n" + str + "\r\n-->");
				}
				else if (eFormat != OL.OlBodyFormat.olFormatHTML)
				{
					sContent = string.Concat(sContent, "\r\n\r\n", str);
				}
				else
				{
					sContent = string.Concat(sContent, "\r\n<!--\r\n", str, "\r\n-->");
				}
			}
			else
			{
				// Every existing block is removed. The new block goes where the last removed block
				// started, measured in the shortened text. For example, blocks at 100 and 300,
				// each 30 long: removing the first moves the second to 270, which is where the new
				// block is inserted.
				int num2 = num;
				sContent = sContent.Remove(num, num1);
				for (; CE2mItem.FindE2K(sContent, out num, out num1); num2 = num)
				{
					sContent = sContent.Remove(num, num1);
				}
				sContent = sContent.Insert(num2, str);
			}
			if (e2mItem != null && e2mItem.e2K != null && !string.IsNullOrEmpty(e2mItem.e2K.penGuid))
			{
				CConfig.pens.GetPEN(e2mItem.e2K.penGuid);
				SecureAccountBinding secureAccountBinding = SecureAccountBinding.Get(Guid.Parse(e2mItem.e2K.penGuid), e2mItem.ownerEmail);
				// Inline-image rewriting happens only for HTML items that have attachments, a
				// resolvable account binding and a store permitted by MessageRules.
				if (eFormat == OL.OlBodyFormat.olFormatHTML && e2mItem.attachmentsCount > 0 && secureAccountBinding != null && MessageRules.IsOlStoreAllowed(secureAccountBinding, e2mItem.olAccount))
				{
					COlUIHandler.FindAndReplaceCIDRefs(ref sContent, e2mItem);
				}
			}
			AddinModule.CurrentInstance.Runner.RunAndWait<OL._MailItem>((OL._MailItem mi) => {
				// In read-only read mode the content goes to the active explorer's reading pane
				// form as HTML, whatever the format, and the item is left unchanged. Rich text is
				// written as HTML.
				if (CConfig.readOnlyReadMode)
				{
					ExplorerReadingPaneForm readingPaneForm = AddinModule.CurrentInstance.GetReadingPaneForm(AddinModule.CurrentInstance.outlookApp.ActiveExplorer());
					if (readingPaneForm != null)
					{
						readingPaneForm.Html = sContent;
					}
				}
				else if (eFormat == OL.OlBodyFormat.olFormatHTML)
				{
					COlUtils.SetMailFormat(mi, OL.OlBodyFormat.olFormatHTML);
					mi.HTMLBody = sContent;
				}
				else if (eFormat != OL.OlBodyFormat.olFormatRichText)
				{
					COlUtils.SetMailFormat(mi, OL.OlBodyFormat.olFormatPlain);
					mi.Body = sContent;
				}
				else
				{
					COlUtils.SetMailFormat(mi, OL.OlBodyFormat.olFormatHTML);
					mi.HTMLBody = sContent;
				}
			}, e1mItem);
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Reads the item's current format and body on the Runner and passes them back into the
		/// main overload with a generated signature.
		/// </summary>
		public static void UpdateMailItemBody(OL._MailItem e1mItem, CE2mItem e2mItem)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			AddinModule.CurrentInstance.Runner.RunAndWait<OL._MailItem>((OL._MailItem mailItem) => {
				OL.OlBodyFormat mailFormat = COlUtils.GetMailFormat(mailItem);
				string mailItemBody = COlUtils.GetMailItemBody(mailItem, mailFormat);
				COlUIHandler.UpdateMailItemBody(mailItem, e2mItem, mailItemBody, mailFormat, null);
			}, e1mItem);
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Deletes all existing Outlook attachments and creates the temp folder. It stops there
		/// when e2mItem has no attachment encoding. Otherwise it walks the encoding keys attach1 to
		/// attachN.
		/// </summary>
		public static void ReplaceOlAttachments(OL._MailItem e1mItem, CE2mItem e2mItem)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			COlUIHandler.ClearOlAttachments(e1mItem);
			CfsHelper.CreateTempFolder();
			if (e2mItem.attachments == null)
			{
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return;
			}
			using (CComContainer cComContainer = new CComContainer())
			{
				OL.Attachments attachments = cComContainer.Add<OL.Attachments>(e1mItem.Attachments);
				for (int i = 1; i <= e2mItem.attachments.length; i++)
				{
					CEncoding valueAsChild = e2mItem.attachments.GetValueAsChild(string.Concat("attach", i.ToString()));
				}
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		public static void ClearOlAttachments(OL._MailItem e1mItem)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			using (CComContainer cComContainer = new CComContainer())
			{
				// The attachments are copied into a list first, so the delete loop does not walk
				// the collection it is shrinking.
				List<OL.Attachment> attachments = cComContainer.Add<OL.Attachments>(e1mItem.Attachments).ToList<OL.Attachment>(cComContainer);
				foreach (OL.Attachment attachment in attachments)
				{
					attachment.Delete();
				}
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
			}
		}

		/// <summary>
		/// Marks the message as hidden through SaveMsgInfo and replaces the item's body. A non-FYEO
		/// item that has an IM body gets that body plus a signature. Every other item gets a
		/// resource template with its placeholders filled in. Finally a do-not-reply reply-to is
		/// added and the item is saved. Failures are logged at Info and not rethrown.
		/// </summary>
		public static void UpdateHiddenMsgInfo(OL._MailItem e1mItem, CE2mItem e2mItem)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			try
			{
				if (e1mItem == null || e2mItem == null)
				{
					COlUIHandler.logger.Info("UpdateHiddenMsgInfo :: e1m or e2m are null");
					performanceLogging.WriteLog(new MethodsPerformanceLogModel()
					{
						MethodName = MethodBase.GetCurrentMethod().Name,
						MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
					});
					return;
				}
				else
				{
					CPEN pENWithDefault = CConfig.pens.GetPEN(e2mItem.e2K.penGuid);
					if (pENWithDefault == null)
					{
						NLog.Logger logger = COlUIHandler.logger;
						string penGuid = "UpdateHiddenMsgInfo :: Cannot find PEN for penGUID: " + e2mItem.e2K.penGuid;
						logger.Info(penGuid);
						performanceLogging.WriteLog(new MethodsPerformanceLogModel()
						{
							MethodName = MethodBase.GetCurrentMethod().Name,
							MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
						});
						return;
					}
					else
					{
						e2mItem.SaveMsgInfo(Ee2mRetrievalStatus.rsHidden, e2mItem.errorCode);
						string str = "";
						if (!e2mItem.isFYEO && e2mItem.containsIMBody)
						{
							str = e2mItem.imBody;
							int num = 0;
							// imBodyFormat 0 is treated as HTML: the signature goes in as a
							// comment before "</body", or is appended when "</body" is at index 0
							// or absent. Any other value appends the signature as plain text, and
							// the plain format is set below.
							if (e2mItem.imBodyFormat != 0)
							{
								str = string.Concat(str, "\r\n\r\n", e2mItem.GenerateSignature());
							}
							else if ((num = str.LastIndexOf("</body")) <= 0)
							{
								str = string.Concat(str, "\r\n<!--\r\n", e2mItem.GenerateSignature(), "\r\n-->");
							}
							else
							{
								str = str.Insert(num, "\r\n<!--\r\n" + e2mItem.GenerateSignature() + "\r\n-->");
							}
							if (COlState.majorOlVersion == 14)
							{
								// On major version 14 this only logs. The format change below
								// still runs.
								COlUIHandler.logger.Info("Outlook 2010 detected. Can't change bodyformat if this is an inspector closing...");
							}
							if (e2mItem.imBodyFormat != 0)
							{
								COlUtils.SetMailFormat(e1mItem, OL.OlBodyFormat.olFormatPlain);
								e1mItem.Body = str;
							}
							else
							{
								COlUtils.SetMailFormat(e1mItem, OL.OlBodyFormat.olFormatHTML);
								e1mItem.HTMLBody = str;
							}
						}
						else
						{
							if (!e2mItem.isFYEO)
							{
								str = SecMsgResources.Instance[SecMsgAddinResourceKey.Template.NoOutlookStore];
								str = str.Replace("[%servicename%]", pENWithDefault.penName);
								str = str.Replace("[%str-from%]", e2mItem.msgFromMember?.email);
								// The registration link is built by plain concatenation of the
								// PEN's web URL, the owner address and the mail GUID, as e and mg
								// query values.
								str = str.Replace("[%reglink%]", string.Concat(new string[] { pENWithDefault.wciUrl, "?e=", e2mItem.ownerEmail, "&mg=", e2mItem.e2K.mailGUID }));
							}
							else
							{
								// The penPass type selects the FYEO template, and every other type
								// selects FYEOUnique. Either way the sender's full name and the
								// signature are then filled in.
								str = (e2mItem.options.forYourEyesOnlyType != EForYourEyesOnlyType.penPass ? SecMsgResources.Instance[SecMsgAddinResourceKey.Template.FYEOUnique] : SecMsgResources.Instance[SecMsgAddinResourceKey.Template.FYEO]);
								str = str.Replace("[%str-from-shortname%]", e2mItem.msgFromMember.fullName);
							}
							str = str.Replace("[%strE2K%]", e2mItem.GenerateSignature());
							COlUtils.SetMailFormat(e1mItem, OL.OlBodyFormat.olFormatHTML);
							e1mItem.HTMLBody = str;
						}
						bool flag = false;
						// A warning is logged when the reply-to call fails or reports that the
						// field was not set. The save below happens in both cases.
						if (!COlUtils.AddReplyToEmail2Field(e1mItem, pENWithDefault.penProfile.doNotReplyEmailAddress, out flag) || !flag)
						{
							if (e2mItem != null && e2mItem.e2K != null)
							{
								COlUIHandler.logger.Info(string.Format("UpdateHiddenMsgInfo :: System Warning. The message id '{0}' may not contain the reply-to field", e2mItem.e2K.mailGUID));
							}
						}
						e1mItem.Save();
						COlUIHandler.logger.Info(string.Format("UpdateHiddenMsgInfo :: msg id {0} has been updated as hidden under location {1}: ", e2mItem.e2K.mailGUID, e2mItem.e2K.msgRefId));
					}
				}
			}
			catch (Exception exception)
			{
				COlUIHandler.logger.Info(exception, "UpdateHiddenMsgInfo");
			}
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Resolves the binding from its key and delegates to the binding overload.
		/// </summary>
		public static void ShowMailbox(string bindingKey)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			COlUIHandler.ShowMailbox(SecureAccountBinding.FromKey(bindingKey));
			performanceLogging.WriteLog(new MethodsPerformanceLogModel()
			{
				MethodName = MethodBase.GetCurrentMethod().Name,
				MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
			});
		}

		/// <summary>
		/// Opens the account's web app in a browser with a fresh session token. Null or blocked
		/// bindings do nothing, and a missing session only logs an error. The token is fetched in a
		/// background task that is not awaited, so this method returns before the browser opens.
		/// </summary>
		public static void ShowMailbox(SecureAccountBinding binding)
		{
			PerformanceLogging performanceLogging = new PerformanceLogging();
			if (binding == null || binding.IsBlocked)
			{
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
				return;
			}

			SecMsg.ClientLib.Session sessionFromBinding = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(binding);
			if (sessionFromBinding == null)
			{
				COlUIHandler.logger.Error(string.Format("No session for binding with portal guid: {0} and user: {1} / {2}", binding.PortalGuid, binding.PortalUser, binding.CaptionWithUser));
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
			}
			else
			{
				Task.Run(async () =>
				{
					try
					{
						// The session request is cancelled after 30 seconds. That failure, like
						// any other, falls back to a random GUID.
						var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
						Guid guid;
						try
						{
							guid = await sessionFromBinding.GetNewSessionGuid(cts.Token);
						}
						catch (Exception)
						{
							logger.Info("Can't get new guid because user's session has probably expired. Going to use random guid instead so web app will force them to log in.");
							guid = Guid.NewGuid();
						}

						// The token is formatted with "D", as 32 hex digits in hyphen-separated
						// groups, and appended as the t query value.
						COlUtils.OpenBrowser(binding.ServiceSettings.WebAppLink + "?t=" + guid.ToString("D"), null);
					}
					catch (Exception exception) 
					{
						logger.Error(exception, "Couldn't show mail box.");
						throw;
					}
				});
				performanceLogging.WriteLog(new MethodsPerformanceLogModel()
				{
					MethodName = MethodBase.GetCurrentMethod().Name,
					MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
				});
			}
		}

		/// <summary>
		/// Maps an item id to the action that the second ItemSend for that item must run.
		/// ExecutePostSendOperation adds entries and ItemSend removes them, so each entry is used
		/// at most once.
		/// </summary>
		private static ConcurrentDictionary<string, Action> postponedSendActions = new ConcurrentDictionary<string, Action>();

		private static readonly Stopwatch _messageSendingStopwacth = new Stopwatch();

		/// <summary>
		/// Entry ids whose next send ItemSend must skip. ItemSend removes an id when it matches, so
		/// each registration skips a single send.
		/// </summary>
		public static HashSet<string> IgnoreEntryIDs = new HashSet<string>();

		public enum EContentType
		{
			CurrentContent,
			ForceSecureContent,
			SecureContent,
			RetrievalStatus
		}

		/// <summary>
		/// Lets CheckForUpdates start DoClickOnceUpdate through BeginInvoke.
		/// </summary>
		private delegate void ClickOnceUpdateDelegate();
	}
}
