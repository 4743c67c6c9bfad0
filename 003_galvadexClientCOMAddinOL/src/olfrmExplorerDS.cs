/*
 * Hosts the add-in's secure-messaging pane as a form docked in an Outlook explorer. The form
 * builds a WPF control lazily on the UI thread and forwards most calls to it through the
 * Implementation property. Explorer selection changes arrive through ExplorerSelectionChange or
 * DoSelectionChange, which filter out active inline responses, repeated items, non-mail
 * selections, the Outbox and new installs, then reach ContinueSelectionChange with a fresh
 * cancellation token. Inline responses and drafts use the same token reset, and closing an inline
 * response can store a draft in the bound session and copy its view model to a pop-out that has
 * the same draft key. Whether a selection counts as new depends on previousId, previousHash and
 * the static COlState.explorerSelectedItem, and Outlook access is bracketed by DisableSecWarning
 * and EnableSecWarning.
 */
#region #r

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using NLog;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using torvelia.Client.ToolbarUi;
using System.Threading;
using System.Threading.Tasks;
using AddinExpress.OL;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Drafts;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Sending;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Panes;
using galvadex.Client.COMAddin.OL.Panes.Views.WPF;
using Microsoft.Office.Interop.Outlook;
#endregion
namespace galvadex.Client.COMAddin.OL
{
    public partial class olfrmExplorerDS : AddinExpress.OL.ADXOlForm, IPelleMexForm
    {
        #region Stubs

        /// <summary>
        /// Null until the Implementation getter first builds the control. After that it records
        /// which kind of control was built, and a mismatch with the wanted kind makes the getter
        /// clear the form and rebuild.
        /// </summary>
        private bool? usingWPF;
        /// <summary>
        /// Backing field for Implementation, where null means no pane control exists. Members that
        /// read this field directly rather than the property need the control to exist already:
        /// CompleteConfigEditingPane, DoInlineResponse and the CleanUpDS call in DoSelectionChange.
        /// </summary>
        private IPelleMexFormImpl implementation;

        private System.ComponentModel.IContainer components;
        private PictureBox picExpandDisabled;
        private PictureBox picCollapse;
        private PictureBox picExpandEnabled;
        /// <summary>
        /// Drives deferred selection handling in tmrSelection_Tick. The tick stops the timer and
        /// re-arms it with an interval of 90 only when DoSelectionChange reports true.
        /// </summary>
        private System.Windows.Forms.Timer tmrSelection;
        public ImageList imlArrows;
        /// <summary>
        /// Incremented atomically by ResetSelectionChangeToken on every selection hand-off, inline
        /// response and inline draft, so it counts token resets.
        /// </summary>
        private long currentSelection;

        internal IPelleMexFormImpl Implementation
        {
            // Runs on the UI thread through the add-in runner and blocks the caller until that
            // work finishes. When the runner is missing it returns null without creating anything.
            // The control is otherwise built once and reused, and a performance record is written
            // on every read.
            get
            {
                PerformanceLogging log = new PerformanceLogging();
                // Called on every read of the property, before the runner check.
                AnyConverterFunctions.Initialize();
                if (AddinModule.CurrentInstance.Runner == null)
                    return null;
                return AddinModule.CurrentInstance.Runner
                    .RunAndWaitForUIThread(() =>
                    {
                        // If using WPF and existing implementation is not WPF, recreate.
                        bool isWpf = true;
                        // Rebuild only when a control already exists and was built for the other
                        // kind. Clearing Controls first takes the old control off the form before
                        // the field is dropped.
                        if (implementation != null && isWpf != usingWPF)
                        {
                            Controls.Clear();
                            implementation = null;
                        }

                        if (implementation == null)
                        {
                            usingWPF = isWpf;

                            // The new control receives currExplorer, which is null if ExplorerObj
                            // is unset or cannot be read.
                            implementation = new WpfPelleMexControl(PelleMexParentType.Explorer, currExplorer);

                            // MessageChanged is wired only here. The setter below does not wire
                            // it.
                            implementation.MessageChanged += MessageChanged;

                            ((WpfPelleMexControl)implementation).FullRefresh +=
                                (object sender, FullRefreshEventArgs args) =>
                                {                                   
                                    // Clearing the remembered EntryID lets DoSelectionChange run
                                    // in full. Without it, the EntryID comparison there could see
                                    // the same item and only update the width.
                                    COlState.explorerSelectedItem = "";
                                    DoSelectionChange(args.MailItem);
                                };

                            // The selected item is cast to MailItem, so a non-mail selection
                            // passes null to SetCurrentItem. The container is disposed as soon as
                            // that call returns.
                            using (var container = new CComContainer())
                                implementation.SetCurrentItem(
                                    container.Add(
                                        COlUIHandler.GetExplorerSelectedItem(ExplorerObj as _Explorer) as MailItem,
                                        nameof(Implementation)));
                            // GetFolderFunc lets the control ask for the active explorer's current
                            // folder later. AfterRefresh calls DoSelectionChange with no item, so
                            // it reads the explorer's selection itself.
                            implementation.GetFolderFunc = GetFolder;
                            implementation.AfterRefresh += (object sender, EventArgs args) => { DoSelectionChange(); };
                            var ctrl = implementation as Control;
                            ctrl.Dock = DockStyle.Fill;
                            Controls.Add(ctrl);
                            // Both the control and the form fill their parent, so the pane takes
                            // the whole region the host gives the form.
                            Dock = DockStyle.Fill;
                        }                      

                        log.WriteLog(new MethodsPerformanceLogModel()
                        {
                            MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                            MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        });

                        return implementation;
                    });
            }
            // Unlike the getter, the setter runs on the calling thread, does not add the control
            // to Controls, and wires neither MessageChanged nor FullRefresh. Setting null clears
            // every control on the form, not only the pane. Each non-null set attaches one more
            // AfterRefresh handler to the given value.
            set
            {
                PerformanceLogging log = new PerformanceLogging();
                if (value == null)
                {
                    Controls.Clear();
                    implementation = null;
                    return;
                }

                implementation = value;
                using (var container = new CComContainer())
                {
                    implementation.SetCurrentItem(
                        container.Add(
                            COlUIHandler.GetExplorerSelectedItem(ExplorerObj as _Explorer) as MailItem));
                };
                implementation.GetFolderFunc = GetFolder;
                implementation.AfterRefresh += (object sender, EventArgs args) => { DoSelectionChange(); };

                log.WriteLog(new MethodsPerformanceLogModel()
                {
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                });
            }
        }

        /// <summary>
        /// Reads the field only, so checking availability never triggers the lazy creation done by
        /// the Implementation getter.
        /// </summary>
        bool IsImplementationAvailable => implementation != null;
        // ReSharper disable once IdentifierTypo
        private void MessageChanged(object sender, EventArgs e)
        {
            // React re-runs UpdatePaneVisibility whenever Message.State changes, so pane visibility follows the
            // slip's state.
            Implementation.Message.React<object>(
            () => Implementation.Message.State, UpdatePaneVisibility);
        }

        /// <summary>
        /// Returns the active explorer's CurrentFolder. The explorer goes into the container and is
        /// disposed with it, while the folder object is handed to the caller.
        /// </summary>
        private object GetFolder()
        {
            using (var container = new CComContainer())
                return container.Add(AddinModule.CurrentInstance.outlookApp.ActiveExplorer()).CurrentFolder;
        }

        #endregion

        public EInspectorAction currentAction { get; set; }

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reads and writes go through Implementation, so either one creates the pane control if it
        /// does not exist yet.
        /// </summary>
        public int explorerID
        {
            get => Implementation.explorerID;
            set => Implementation.explorerID = value;
        }

        /// <summary>
        /// Id of the last selection handled by ExplorerSelectionChange; a new selection with the
        /// same id ends that method early. ResetPreviousItem sets it back to empty.
        /// </summary>
        private string previousId = string.Empty;

        /// <summary>
        /// InitializeComponent is timed in its own performance record, separate from the record for
        /// the whole constructor. The form registers itself for selection changes with
        /// CMailItemEventHandlerCollection before it is first shown, and
        /// olfrmExplorerDS_ADXBeforeFormShow makes the same call again.
        /// </summary>
        public olfrmExplorerDS()
        {
            PerformanceLogging log = new PerformanceLogging();
            System.Windows.Forms.Application.EnableVisualStyles();

            PerformanceLogging initCompLog = new PerformanceLogging();
            InitializeComponent();
            initCompLog.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = "InitializeComponent",
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });

            logger.Info("olfrmExplorerDS:: New instance created");

            CMailItemEventHandlerCollection.AttachPelleMexToSelectionChange(this);

            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            PerformanceLogging log = new PerformanceLogging();
            if ( disposing )
            {
                // The pane control is disposed through its own DisposeResources and removed from
                // Controls before base.Dispose runs, so the base class's disposal of child
                // controls no longer includes it.
                if (implementation != null)
                {
                    implementation.DisposeResources(disposing);
                    Controls.Remove((Control)implementation);
                    implementation = null;
                }
            }
            base.Dispose( disposing );
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        private void OlfrmExplorerDS_ADXFolderSwitch(object sender, ADXFolderSwitchEventArgs args)
        {
        }

        /// <summary>
        /// Returns the explorer's selected item only when it is a _MailItem, otherwise null. The
        /// finally re-enables the security warning on every exit, including the early return when
        /// ExplorerObj is null; that return also skips the performance record.
        /// </summary>
        private object GetCurrentMailItem()
        {
            try
            {
                PerformanceLogging log = new PerformanceLogging();
                COlState.DisableSecWarning();             
                if (ExplorerObj == null)
                    return null;               
                var o = COlUIHandler.GetExplorerSelectedItem(ExplorerObj as _Explorer);
                log.WriteLog(new MethodsPerformanceLogModel()
                {
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                });
                return o is _MailItem ? o : null;
            }
            finally
            {
                COlState.EnableSecWarning();
            }
        }

        /// <summary>
        /// Calls the action exactly once. It passes null when the form has no explorer, and
        /// otherwise the selected item cast to MailItem, which is null for a non-mail selection.
        /// The action runs while the security warning is disabled and before the container holding
        /// the item is disposed.
        /// </summary>
        private void ActOnCurrentItem(Action<MailItem> action)
        {
            PerformanceLogging log = new PerformanceLogging();
            using (var container = new CComContainer())
            {
                try
                {
                    COlState.DisableSecWarning();
                    MailItem mailItem = null;           
                    if (ExplorerObj == null)
                        action(null);
                    else
                    {
                        mailItem = container.Add(COlUIHandler.GetExplorerSelectedItem(ExplorerObj as _Explorer) as MailItem);
                        action(mailItem);
                    }
                }
                finally
                {
                    COlState.EnableSecWarning();
                }
            }
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Null when the form is not attached to an explorer or reading it throws. Both cases are
        /// logged at Info level instead of being raised.
        /// </summary>
        private _Explorer currExplorer
        {
            get
            {
                try
                {
                    if (ExplorerObj == null)
                    {
                        logger.Info("olfrmExplorerDs::currExplorer :: this.ExplorerObj returned a null reference");
                        return null;
                    }
                    return ExplorerObj as _Explorer;
                }
                catch (Exception ex)
                {
                    logger.Info(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds the folder key used in comparisons with the COlState folder names: two
        /// backslashes followed by the full folder name in lower case. For a full name Box\Outbox
        /// the result is \\box\outbox. Returns an empty string when there is no folder or the
        /// lookup throws.
        /// </summary>
        public string currFolder
        {
            get
            {
                try
                {
                    if (FolderObj == null)
                    {
                        logger.Info("olfrmExplorerDs::currFolder :: this.FolderObj returned a null reference");
                        return "";
                    }
                    return "\\\\" + MapiHelper.GetFullFolderName((MAPIFolder)FolderObj).ToLower();
                }
                catch (Exception ex)
                {
                    logger.Info(ex);
                    return "";
                }
            }
        }

        public void ConfigureDSasE1M()
        {
            PerformanceLogging log = new PerformanceLogging();
            Implementation.ConfigureDSasE1M();
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Makes recipientList match the approved To and Cc lists. Recipients whose SMTP address is
        /// not found in either list are removed, then list entries not matched to an existing
        /// recipient are added. Both lists are lowercased first, and null or empty lists become
        /// empty strings. An empty approval list therefore removes every recipient whose address
        /// resolves and adds nothing.
        /// </summary>
        private void ReplaceRecipients(string sSource, Recipients recipientList, string sMsgGuid, string sToList, string sCcList)
        {
            PerformanceLogging log = new PerformanceLogging();
            // START - Replace recipient list with GUI-provided list
            Recipient currRecipient = null;            
            logger.Info($"InspectorDS.ReplaceRecipients :: msg: '{sMsgGuid}'; toList: '{sToList}'; ccList: '{sCcList}'; source: '{sSource}'");
            if (string.IsNullOrEmpty(sToList))
            {
                sToList = "";
            }
            else
            {
                sToList = sToList.ToLower();
            }

            if (string.IsNullOrEmpty(sCcList))
            {
                sCcList = "";
            }
            else
            {
                sCcList = sCcList.ToLower();
            }

            try
            {       
                Stack<int> remove_list = new Stack<int>();
                List<string> skip_list = new List<string>();

                // Outlook collections are 1-based, so i runs from 1 to Count. Indices to remove
                // are only collected here, so no deletion shifts items while the loop is still
                // walking them.
                for (int i = 1; i <= recipientList.Count; i++)
                {
                    try
                    {
                        currRecipient = recipientList[i];
                        if (!currRecipient.Resolved)
                        {
                            currRecipient.Resolve();
                        }

                        var sSmtpAddress = COlUtils.GetSMTPEmailAddress(currRecipient.Address.ToLower(), COlState.exchangeModeLive);

                        // A recipient without an SMTP address ends the whole method at once.
                        // Nothing collected so far is removed and no approved address is added,
                        // but the finally blocks still release the current recipient.
                        if (string.IsNullOrEmpty(sSmtpAddress))
                        {
                            logger.Info($"InspectorDS.ReplaceRecipients :: Cannot find SMTP email address for a given recipient. Source: {currRecipient.Address.ToLower()}");
                            return;
                        }

                        sSmtpAddress = sSmtpAddress.ToLower();                        
                        // This is a substring test against the whole lowered list string, not a
                        // match against single entries.
                        if (sToList.Contains(sSmtpAddress) || sCcList.Contains(sSmtpAddress))
                        {
                            // This recipient is pre-approved, do not remove it from the recipient list
                            skip_list.Add(sSmtpAddress);
                            continue;
                        }
                        else
                        {
                            // This recipient is not pre-approved, so we need to remove it from the recipient list
                            remove_list.Push(i);
                            logger.Info($"InspectorDS.ReplaceRecipients :: Found and removed address '{sSmtpAddress}' not pre-approved for msg '{sMsgGuid}' (source '{sSource}')");
                        }
                    }
                    finally
                    {
                        // Each recipient's COM reference is released when its iteration ends,
                        // including on continue and return. The variable is set to null so the
                        // outer finally does not release it a second time.
                        if (currRecipient != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(currRecipient);
                            currRecipient = null;
                        }
                    }
                }

                // Popping from the stack removes the highest index first, so lower indices stay
                // valid. With recipients 1 to 3 where 1 and 3 are unapproved, the stack holds 1
                // then 3. Recipient 3 is removed, then 1, and the approved recipient that was at 2
                // remains.
                while (remove_list.Count > 0)
                {
                    recipientList.Remove(remove_list.Pop());
                }

                if (!string.IsNullOrEmpty(sToList))
                {
                    // Entries are split on comma or semicolon. An entry is added only if it is
                    // non-empty and did not match an existing approved recipient; for the list
                    // a;;b the split gives a, an empty entry and b, and the empty entry is
                    // skipped.
                    string[] sToListArr = sToList.Split(',', ';');
                    if (sToListArr != null && sToListArr.Length > 0)
                    {
                        foreach (string sTo in sToListArr)
                        {
                            if (!string.IsNullOrEmpty(sTo) && !skip_list.Contains(sTo))
                            {
                                logger.Info($"InspectorDS.ReplaceRecipients :: Adding missing pre-approved TO address '{sTo}' to msg '{sMsgGuid}' (source '{sSource}')");
                                recipientList.Add(sTo);
                            }
                        }
                    }
                }

                // Cc entries follow the same rule as To entries, checked against the same
                // skip_list.
                if (!string.IsNullOrEmpty(sCcList))
                {
                    string[] sCcListArr = sCcList.Split(',', ';');
                    if (sCcListArr != null && sCcListArr.Length > 0)
                    {
                        foreach (string sCc in sCcListArr)
                        {
                            if (!string.IsNullOrEmpty(sCc) && !skip_list.Contains(sCc))
                            {
                                logger.Info($"InspectorDS.ReplaceRecipients :: Adding missing pre-approved CC address '{sCc}' to msg '{sMsgGuid}' (source '{sSource}')");
                                recipientList.Add(sCc);                                
                            }
                        }
                    }
                }
            }
            finally
            {
                if (currRecipient != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(currRecipient);                    
                }
            }
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
            // END - Replace recipient list with GUI-provided list            
        }

        /// <summary>
        /// Requires the pane control to exist already, because it reads the field rather than the
        /// lazily creating property.
        /// </summary>
        public void CompleteConfigEditingPane()
        {
            PerformanceLogging log = new PerformanceLogging();
            implementation.CompleteConfigEditingPane();
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Reading it goes through Implementation, so it may create the pane control.
        /// </summary>
        private string inlineResponseDraftId
        {
            get => Implementation.inlineResponseDraftId;
        }

        /// <summary>
        /// Prepares the pane each time the form is about to show. It registers selection handling,
        /// lets the implementation react, and then inspects the destination folder. A missing
        /// folder, or a Drafts, Outbox or Deleted Items folder, leads only to UpdateWidth, and any
        /// other folder needs no further step here. Exceptions from the folder checks are logged
        /// and swallowed.
        /// </summary>
        private void olfrmExplorerDS_ADXBeforeFormShow()
        {
            PerformanceLogging log = new PerformanceLogging();
            // Nothing is done until the email component has loaded. SuspendLayout is balanced
            // by ResumeLayout in the finally block below.
            if (!COlState.email2Loaded) return;
            SuspendLayout();
            logger.Info("olfrmExplorerDS_ADXBeforeFormShow :: Called");
            CMailItemEventHandlerCollection.AttachPelleMexToSelectionChange(this);
            Implementation.AdxBeforeFormShow();
            MAPIFolder subsequentFolder = null;
                      
            try
            {
                COlState.DisableSecWarning();
                // FolderObj is cast to MAPIFolder only when it is present. A failed cast throws
                // into the catch below.
                if (FolderObj != null)
                {
                    subsequentFolder = (MAPIFolder)FolderObj;
                }

                if (subsequentFolder == null)  // e2m or e1m
                {
                    logger.Info("olfrmExplorerDS_ADXBeforeFormShow :: OLForm FolderSwitch event didn't get a valid destination folder");

                    // This if is mostly for the initial load.  For version 2, it's necessary after new user sign on.  For both,
                    // the selection change event doesn't fire because the explorer is closed and reopened before that event
                    // gets called.
                    UpdateWidth();
                    return;
                }

                // Uses the same key format as currFolder, so it can be compared directly with the
                // COlState full folder names.
                var lastFolderPath = "\\\\" + MapiHelper.GetFullFolderName(subsequentFolder).ToLower();

                // Just return because neither the Drafts nor the Outbox is an e2m or an e1m folder
                if (lastFolderPath == COlState.draftsFullFoldername
                    || lastFolderPath == COlState.outboxFullFoldername
                    || lastFolderPath == COlState.deletedItemsFullFoldername) // e2m or e1m
                {
                    logger.Info("olfrmExplorerDS_ADXBeforeFormShow :: Destination folder is a banned");
                    UpdateWidth();
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.Info(ex);
            }
            finally
            {
                // Runs on every exit from the try, including the early returns, so the security
                // warning is re-enabled and the layout resumed. The performance record below is
                // written only when no early return happened.
                COlState.EnableSecWarning();
                ResumeLayout();
            }
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Returns the implementation's result. tmrSelection_Tick sets the form's Width to 1 when
        /// this returns true.
        /// </summary>
        public bool UpdateWidth()
        {
            return Implementation.UpdateWidth();
        }

        #region picExpand_MouseEnter
        /// <summary>
        /// On hover, the blue component of the expand picture's background rises from 128 to 140.
        /// MouseLeave restores 128.
        /// </summary>
        private void picExpand_MouseEnter(object sender, EventArgs e)
        {
            picExpandEnabled.BackColor = Color.FromArgb(4, 66, 140);
        }
        #endregion picExpand_MouseEnter

        #region picExpand_MouseLeave
        private void picExpand_MouseLeave(object sender, EventArgs e)
        {
            picExpandEnabled.BackColor = Color.FromArgb(4, 66, 128);
        }
        #endregion picExpand_MouseLeave

        #region picExpand_Click
        /// <summary>
        /// COlState.paneIsVisible is reached through the type, so the flag is shared with every
        /// other reader of it. UpdateWidth then recomputes this form's width.
        /// </summary>
        private void picExpand_Click(object sender, EventArgs e)
        {
            PerformanceLogging log = new PerformanceLogging();
            COlState.paneIsVisible = true;
            UpdateWidth();
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }
        #endregion picExpand_Click

        #region picCollapse_Click
        /// <summary>
        /// Mirrors picExpand_Click: it clears the shared flag before the width update.
        /// </summary>
        private void picCollapse_Click(object sender, EventArgs e)
        {
            PerformanceLogging log = new PerformanceLogging();
            COlState.paneIsVisible = false;
            UpdateWidth();
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }
        #endregion picCollapse_Click

        /// <summary>
        /// Cancelled and replaced by ResetSelectionChangeToken. Its token goes to the
        /// implementation with each selection, inline response or inline draft, so the token handed
        /// out before becomes cancelled when a new one is issued.
        /// </summary>
        CancellationTokenSource _selectionChangeTokenSource;

        string _previousHash;
        /// <summary>
        /// Set to the id of the last mail item handed on, to a fresh random GUID string when the
        /// selection held no mail item, and to null by ResetPreviousItem.
        /// </summary>
        private string previousHash { 
            get
            {
                return _previousHash;
            }            
            set
            {
                _previousHash = value;
            }
        }

        /// <summary>
        /// Handles an explorer selection event. After notifying the implementation, it stops if an
        /// inline response is active, takes the single selected mail item, and hands that item or
        /// null to ContinueSelectionChange. The hand-off happens only if the item's id differs from
        /// previousId. Early returns skip the performance record.
        /// </summary>
        public void ExplorerSelectionChange(object selection)
        {
            PerformanceLogging log = new PerformanceLogging();            
            logger.Info("Explorer::SelectionChange event started.");
            Implementation.SelectionChanging();
            using (var container = new CComContainer())
            {
                if (CMailItemEventHandlerCollection.Instance.ActiveType
                    == CMailItemEvents.EAttachedTo.InlineResponse)
                {
                    logger.Info("ActiveType is InlineResponse. Exiting.");
                    return;
                }

                logger.Info("ExplorerSelectionChange: ActiveType == "
                    + CMailItemEventHandlerCollection.Instance.ActiveType.ToString());
                // ActiveInlineResponse is read only on host major version 15 or later. A mail item
                // there means an inline reply is showing, so the selection is left alone.
                if (AddinModule.CurrentInstance.HostMajorVersion >= 15)
                {
                    if (container.Add(container.Add(AddinModule.CurrentInstance.outlookApp.ActiveExplorer())
                        .ActiveInlineResponse) is _MailItem)
                    {
                        logger.Info("Explorer::SelectionChange - Explorer has an inline-response item but this is a selection change event. " 
                            + "Exiting selection change handler assuming an inline-reply is showing. Exiting.");
                        return;
                    }
                }

                logger.Info("olfrmExplorerDS_ADXSelectionChange :: Called");
                _MailItem mItem = null;
                var selection_ = container.Add<Selection>(currExplorer.Selection);
                // Zero or several selected items leave mItem null, as does a single item that is
                // not a mail item. For example, selecting two messages gives null.
                if (selection_.Count == 1)
                {
                    mItem = selection_[1] as _MailItem;                                       
                }

                // mItem may be null when nothing is selected or several items are, so
                // GetTorveliaItemId must accept a null receiver. Two null selections in a row give
                // equal ids and return early.
                string currId = mItem.GetTorveliaItemId();

                if (currId == previousId)
                {
                    logger.Debug("Previous msg matches current message so stopping selection change early.");
                    return;
                }

                // previousId is updated before the transaction starts and before
                // ContinueSelectionChange. A repeat of this selection is therefore ignored even if
                // the rest of the method throws.
                previousId = currId;

                OutlookTransaction.Start("SC", "Explorer changing selection, new message subject "+mItem?.Subject);

                if (mItem == null)
                {                    
                    previousHash = Guid.NewGuid().ToString();
                    logger.Debug("CurrentItem is null. Nothing to do. Exiting.");
                    ContinueSelectionChange(null);
                }
                else
                {
                    var currentHash = mItem.GetTorveliaItemId();

                    previousHash = currentHash;
                    ContinueSelectionChange(mItem);
                }

                logger.Debug("Explorer::SelectionChange event leaving normally.");
            }
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }
       
        #region tmrSelection_Tick
        /// <summary>
        /// While an inline response is active, the tick returns without stopping the timer, so it
        /// fires again at the current interval until that state ends. Otherwise the timer is
        /// stopped, the width updated, and DoSelectionChange run with the security warning
        /// disabled. A true result re-arms the timer at 90 milliseconds.
        /// </summary>
        private void tmrSelection_Tick(object sender, EventArgs e)
        {
            PerformanceLogging log = new PerformanceLogging();
            if (CMailItemEventHandlerCollection.Instance.ActiveType == CMailItemEvents.EAttachedTo.InlineResponse)
            {
                return;
            }
             
            tmrSelection.Stop();
            tmrSelection.Enabled = false;
            logger.Info("tmrSelection_Tick :: Called");
            if (UpdateWidth())
                Width = 1;
            try
            {
                COlState.DisableSecWarning();
                if (DoSelectionChange())
                {
                    tmrSelection.Interval = 90;
                    tmrSelection.Enabled = true;
                }
            }
            finally
            {
                COlState.EnableSecWarning();
            }
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        } 
        #endregion tmrSelection_Tick

        /// <summary>
        /// Uses a default interval of 400, which is passed unchanged to the implementation.
        /// </summary>
        public void RefreshSelectedItem()
        {
            PerformanceLogging log = new PerformanceLogging();
            RefreshSelectedItem(400);
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        public void RefreshSelectedItem(int iInterval)
        {
            PerformanceLogging log = new PerformanceLogging();
            Implementation.RefreshSelectedItem(iInterval);
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Runs its checks in order: an active inline response, a new install, a missing or
        /// non-mail selection, the Outbox folder, and an item whose EntryID matches
        /// COlState.explorerSelectedItem. Each failing check returns false. The new-install,
        /// non-mail and Outbox cases also clear explorerSelectedItem and call ConfigureDSasE1M,
        /// while the repeat case only updates the width. When selItem is given, it takes the place
        /// of the explorer's current selection.
        /// </summary>
        private bool DoSelectionChange(object selItem = null)
        {
            PerformanceLogging log = new PerformanceLogging();
            using (var container = new CComContainer())
            {
                if (AddinModule.CurrentInstance.HostMajorVersion >= 15)
                {
                    if (container.Add(container.Add( AddinModule.CurrentInstance.outlookApp.ActiveExplorer()).ActiveInlineResponse) is _MailItem)
                    {
                        logger.Info("Explorer has an inline-response item but this is a selection change event. " +
                                    "Exiting selection change handler assuming an inline-reply is showing.");
                        return false;
                    }
                }

                // SelectionChanging is called only after the inline-response check here, whereas
                // ExplorerSelectionChange calls it first.
                Implementation.SelectionChanging();
                // Read before the checks so that the non-mail branch can tell whether a previously
                // selected item needs clearing.
                var curSelectedItem = container.Add(COlState.GetSelectedItem());
                try
                {
                    _Explorer currExplorer = (ExplorerObj as _Explorer);

                    // During a new install the selection is deferred, and
                    // CConfig_onNewInstallCompleted reruns DoSelectionChange when the install
                    // completes. Each call made during the install subscribes that handler once
                    // more.
                    if (CConfig.isNewInstall)
                    {
                        logger.Info("System warning. IsNewInstall :: Skipping this action for now");
                        COlState.explorerSelectedItem = "";
                        CConfig.onNewInstallCompleted += CConfig_onNewInstallCompleted;
                        //Disable inspector DS
                        ConfigureDSasE1M();
                        return false;
                    }

                    if (selItem == null)
                        selItem = container.Add(COlUIHandler.GetExplorerSelectedItem(currExplorer));

                    if (selItem == null || !(selItem is _MailItem))
                    {
                        logger.Info(
                            "System warning. DoSelectionChange :: GetExplorerSelectedItem returned null (or not e1m). This would imply the user switched folder");
                        if (curSelectedItem != null)
                        {
                            logger.Info("DoSelectionChange :: COlState.e1mSelectedItem is available");
                            // COlState.SelectedItem is cleared only if a selected item was
                            // recorded. explorerSelectedItem is cleared either way.
                            COlState.SelectedItem = null;
                        }
                        COlState.explorerSelectedItem = "";
                        //Disable inspector DS
                        ConfigureDSasE1M();
                        return false;
                    }

                    _MailItem curE1mItem = selItem as _MailItem;
                    if (curE1mItem == null)
                    {
                        COlState.explorerSelectedItem = "";
                        //Disable inspector DS
                        ConfigureDSasE1M();
                        return false;
                    }

                    // currFolder is in the lowercased double-backslash form, matching
                    // COlState.outboxFullFoldername.
                    if (currFolder == COlState.outboxFullFoldername)
                    {
                        logger.Info(
                            "olfrmExplorerDS_ADXSelectionChange :: found Outbox (nothing wrong, just avoid treating it as e2m)");
                        COlState.explorerSelectedItem = "";
                        //Disable inspector DS
                        ConfigureDSasE1M();
                        return false;
                    }

                    // The same item as last time gets only a width refresh. The FullRefresh
                    // handler and ResetPreviousItem clear this value to force a full pass.
                    if (COlState.explorerSelectedItem == curE1mItem.EntryID)
                    {
                        UpdateWidth();
                        return false;
                    }

                    // Reads the field, which is set by now because Implementation was read at the
                    // top of the method. The pane is cleaned before the new item is handed on.
                    implementation.CleanUpDS();
                    ContinueSelectionChange(curE1mItem);

                    log.WriteLog(new MethodsPerformanceLogModel()
                    {
                        MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    });
                    return false;
                }
                catch (Exception ex)
                {
                    logger.Info(ex, "tmrSelection_Tick");
                    // Any exception is logged and reported as false, the same result as the other
                    // exits, so tmrSelection_Tick does not re-arm the timer.
                    return false;
                }
                finally
                {
                    logger.Info("Exiting DoSelectionChange.");
                }
            }
        }

        /// <summary>
        /// Order matters here. The old source is cancelled before it is replaced, so every holder
        /// of its token sees cancellation, and callers must read _selectionChangeTokenSource.Token
        /// only after this returns to get the new token.
        /// </summary>
        private void ResetSelectionChangeToken(string eventDescriptor, bool shouldResetPreviousItem)
        {
            _selectionChangeTokenSource?.Cancel();
            _selectionChangeTokenSource = new CancellationTokenSource();
            Interlocked.Increment(ref currentSelection);
            logger.Debug(eventDescriptor+" - Incrementing currentSelection to prevent overwrite with selection change.");
            // When asked, previousHash, previousId and explorerSelectedItem are all cleared, so an
            // item handled before the reset is not treated as a repeat afterwards.
            if (shouldResetPreviousItem)
                ResetPreviousItem();
        }

        /// <summary>
        /// Every call cancels the token given to the previous call, then passes a new token to the
        /// implementation along with the item, which may be null.
        /// </summary>
        private void ContinueSelectionChange(_MailItem e1mItem)
        {
            PerformanceLogging log = new PerformanceLogging();
            ResetSelectionChangeToken("Continue Selection Change", false);
            var token = _selectionChangeTokenSource.Token;
            Implementation.ContinueSelectionChange(e1mItem, token);
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// The install-completed event may arrive on another thread. Invoke runs DoSelectionChange
        /// on the form's UI thread and waits for it to finish.
        /// </summary>
        private void CConfig_onNewInstallCompleted(object sender, EventArgs e)
        {
            PerformanceLogging log = new PerformanceLogging();
            // For making the call back to UI thread
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate () {
                    DoSelectionChange();
                }));
            }
            else DoSelectionChange();
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        private void olfrmExplorerDS_ADXAfterFormHide(
            object sender,
            ADXAfterFormHideEventArgs e)
        {
        }

        private void olfrmExplorerDS_Activated(object sender, EventArgs e)
        {
        }

        #region olfrmExplorerDS_ADXAfterFormShow
        private void olfrmExplorerDS_ADXAfterFormShow()
        {
            PerformanceLogging log = new PerformanceLogging();
            // Checks the field first so that showing the form never creates the pane control. The
            // implementation hears about the show only if it already exists.
            if (IsImplementationAvailable)
                Implementation.AdxAfterFormShow();
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }
        #endregion olfrmExplorerDS_ADXAfterFormShow

        private void olfrmExplorerDS_ADXPostMessageReceived(object sender, ADXPostMessageReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Clears the selection memory so the next explorer selection is handled in full, then
        /// starts the inline response with a new token. It reads the field directly, so the pane
        /// control must already exist. Afterwards previousHash holds the item's id, or null for a
        /// null item.
        /// </summary>
        public void DoInlineResponse(MailItem e1mItem)
        {
            PerformanceLogging log = new PerformanceLogging();
            ResetSelectionChangeToken("Inline Response opening", true);
            implementation.DoInlineResponse(e1mItem, _selectionChangeTokenSource.Token);
            previousHash = (e1mItem == null) ? null : e1mItem.GetTorveliaItemId();
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Applies the same reset as DoInlineResponse but goes through Implementation, which
        /// creates the pane if needed. previousHash stays cleared.
        /// </summary>
        public void DoInlineDraft(_MailItem e1mItem)
        {
            PerformanceLogging log = new PerformanceLogging();
            ResetSelectionChangeToken("Inline Draft opening", true);
            Implementation.DoInlineDraft(e1mItem, _selectionChangeTokenSource.Token);
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// The two modes the pane can be in. Mode forwards reads and writes to the implementation.
        /// </summary>
        public enum ExplorerPaneMode
        {
            ReadingMode,
            EditingMode,
        }

        public ExplorerPaneMode Mode
        {
            get { return Implementation.Mode; }
            set { Implementation.Mode = value; }
        }

        /// <summary>
        /// Saves the state of a closing inline response. It clears the selection memory, then
        /// classifies the view model: null means discarded, true means a draft stored under a key
        /// taken from the message, and an editing secure message that is not a draft is stored
        /// under a key built from its own ids. A stored draft goes to the session bound to the pen,
        /// into the mail item, and to the server in a background task, and any other view model
        /// holding the same key receives a copy. Finally the explorer selection is read again.
        /// </summary>
        internal void DoCloseInlineResponse()
        {
            PerformanceLogging log = new PerformanceLogging();
            ResetPreviousItem();
            var vm = Implementation.Message;
            // Save draft
            if (vm != null)
            {         
                bool? save;
                // Reading Subject makes a deleted or inaccessible mail item throw, which sends
                // save to null through the catch. Otherwise save takes the result of
                // DraftKey.IsDraft.
                try
                {
                    using (var cc = new CComContainer())
                        // ReSharper disable once UnusedVariable
                        save = null != vm.GetMailItem(cc).Subject;
                    save = DraftKey.IsDraft(vm);

                }
                catch
                {
                    save = null;
                }
                
               // The discarded case returns before the implementation closes its inline response,
               // before the refresh at the end, and without a performance record.
               if (save == null)// Draft was Cancelled (or deleted)
               {
                    logger.Debug("Draft was discarded.");
                    return; // No saving required.
                }
               else if (save == true) // IsDraft == true, we're saving the Draft.
                {
                    var key = DraftKey.FromMessage(vm, false);
                    //cache the draft key in the view model
                    if (vm.NewMessageDetails != null)
                        vm.NewMessageDetails.DraftKey = key;
                    // The session is looked up from the pen binding. Without a session the key is
                    // still cached on the view model, but nothing is stored or saved.
                    var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(vm.PenInfo.Binding);
                    var parentMessageGuid = vm.NewMessageDetails.ParentMessageGuid;
                    var draft = new SecureMessageDraftInfo(parentMessageGuid);
                    draft.Extract(vm);
                    if (session != null)
                    {
                        session.Store(key, draft);
                        using var container = new CComContainer();

                        var mailItem = vm.GetMailItem(container);
                        // Writes the key into the mail item before the body and recipients are
                        // extracted from it.
                        key.ToMailItem(mailItem);
                        
                        // while we need to save body and recipients, we only want to do so if we are saving
                        // DraftKey. We first need to prevent the save operation from overwriting the current
                        // Body text with what its cached from settings. This might happen if user did an insert
                        // signature operation and we have not yet got the callback back.
                        var dirty = false; // don't care.
                        MessageExtractor.ExtractBodyInto(mailItem, vm.NewMessageDetails, out dirty);
                        MessageExtractor.ExtractRecipientsInto(mailItem, vm.NewMessageDetails);
                        // The save runs on the thread pool and is not awaited, so closing
                        // continues while it runs.
                        Task.Run(async () =>
                        {
                            var client = await session.GetClient();
                            var result = await client.SaveMessage(vm);
                            return result;
                        });
                    }
                    else
                    {
                        logger.Warn("Cannot find session so not saving draft.");
                    }

                    // Only the draft branch returns the view model to Basic state and hides it.
                    // The secure-editing branch below leaves both unchanged.
                    vm.State = PelleMexState.Basic;
                    vm.SetHidden();

                    // Find any pop-out inline responses or pop-out previews that have closed and whose
                    // presenter is still displaying...
                    foreach (var mailItemEvents in CMailItemEventHandlerCollection.Instance)
                    {
                        // Walks every registered handler. A different view model holding an equal
                        // draft key gets this view model's contents copied into it.
                        if (mailItemEvents.CurrentViewModel != null && mailItemEvents.CurrentViewModel.NewMessageDetails != null)
                        {
                            DraftKey ivrDraftKey = mailItemEvents.CurrentViewModel.NewMessageDetails.DraftKey as DraftKey;                         
                            // To be safe, don't copy from ourselves to ourselves.
                            if (key.Equals(ivrDraftKey) && mailItemEvents.CurrentViewModel != vm)
                            {
                                logger.Info("Detected a pop-out, transfering vm to pop-out.");
                                vm.CopyTo(mailItemEvents.CurrentViewModel);
                            }
                        }
                    }
                }
                else if (vm.IsEditing && vm.IsSecure)
                {
                    // A key can be built only when the pen has an activation id and new-message
                    // details exist. Otherwise nothing is stored and no pop-out is updated.
                    if (vm.PenInfo?.ActivationGuid != null && vm.NewMessageDetails != null)
                    {
                        // Unlike the draft branch, this key is built from the view model's message
                        // id, pen id and account address.
                        var key = new DraftKey(vm.MessageGuid, vm.PenInfo.PenGuid, vm.PenInfo.AccountEmailAddress);
                        //cache the draft key in the view model
                        if (vm.NewMessageDetails != null)
                            vm.NewMessageDetails.DraftKey = key;
                        var session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(vm.PenInfo.Binding);
                        var parentMessageGuid = vm.NewMessageDetails.ParentMessageGuid;

                        var draft = new SecureMessageDraftInfo(parentMessageGuid);
                        draft.Extract(vm);
                        if (session != null)
                        {
                            session.Store(key, draft);
                            using var container = new CComContainer();
                            // If inline response has already closed, don't store the message data.
                            // In particular insert general signature will not work if we try to add the signature
                            // to a mail item that is now deallocated.
                            var mailItem = vm.GetMailItem(container);
                            // When ToMailItem returns false the key could not be written, so body,
                            // recipients and the server save are all skipped. The session store
                            // above has already happened by then.
                            if (!key.ToMailItem(mailItem))
                            {
                                logger.Info("DraftKey can't be saved to this mail item. It is probably closing and is already deleted.");
                            }
                            else
                            {
                                // while we need to save body and recipients, we only want to do so if we are saving
                                // DraftKey. We first need to prevent the save operation from overwriting the current
                                // Body text with what its cached from settings. This might happen if user did an insert
                                // signature operation and we have not yet got the callback back.
                                bool dirty = false; // don't care.
                                MessageExtractor.ExtractBodyInto(mailItem, vm.NewMessageDetails, out dirty);
                                MessageExtractor.ExtractRecipientsInto(mailItem, vm.NewMessageDetails);
                                Task.Run(async () =>
                                {
                                    var client = await session.GetClient();
                                    var result = await client.SaveMessage(vm);
                                    return result;
                                });
                            }
                        }
                        else
                        {
                            logger.Warn("Cannot find session so not saving draft.");
                        }

                        // Find any pop-out inline responses or pop-out previews that have closed and whose
                        // presenter is still displaying...
                        foreach (var mailItemEvents in CMailItemEventHandlerCollection.Instance)
                        {
                            // Same pop-out transfer as in the draft branch.
                            if (mailItemEvents.CurrentViewModel != null && mailItemEvents.CurrentViewModel.NewMessageDetails != null)
                            {
                                DraftKey ivrDraftKey = mailItemEvents.CurrentViewModel.NewMessageDetails.DraftKey as DraftKey;
                                // To be safe, don't copy from ourselves to ourselves.
                                if (key.Equals(ivrDraftKey) && mailItemEvents.CurrentViewModel != vm)
                                {
                                    logger.Info("Detected a pop-out, transfering vm to pop-out.");
                                    vm.CopyTo(mailItemEvents.CurrentViewModel);
                                }
                            }
                        }
                    }
                }
                log.WriteLog(new MethodsPerformanceLogModel()
                {
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                });
            }
            // Reading inlineResponseDraftId goes through Implementation. The implementation closes
            // its inline response only when a draft id is present.
            if (inlineResponseDraftId != null)
            {
                Implementation.DoCloseInlineResponse();
            }
            // Refresh
            using (var container = new CComContainer())
            {
                // Reads the active explorer's selected item. Both objects go into the container,
                // and nothing is kept from the result.
                var explorer = container.Add(AddinModule.CurrentInstance.outlookApp.ActiveExplorer());
                container.Add(COlUIHandler.GetExplorerSelectedItem(explorer));
            }
        }

        /// <summary>
        /// Forgets the last handled selection in the three places checked for repeats:
        /// previousHash, previousId for ExplorerSelectionChange, and COlState.explorerSelectedItem
        /// for the EntryID check in DoSelectionChange.
        /// </summary>
        private void ResetPreviousItem()
        {
            previousHash = null;
            previousId = string.Empty;
            COlState.explorerSelectedItem = null;
        }

        /// <summary>
        /// Creates the pane control if needed before returning its view model.
        /// </summary>
        public SecureMessageViewModel Message => Implementation.Message;

        #region olfrmExplorerDS_ResizeEnd
        private void olfrmExplorerDS_ResizeEnd(object sender, System.EventArgs e)
        {
        }
        #endregion olfrmExplorerDS_ResizeEnd

        #region olfrmExplorerDS_ClientSizeChanged
        private void olfrmExplorerDS_ClientSizeChanged(object sender, System.EventArgs e)
        {
            PerformanceLogging log = new PerformanceLogging();
            // A resize before the pane exists is ignored, so size changes never create the control
            // through the getter.
            if (!IsImplementationAvailable)
                return;
            (Implementation)?.OnSizeChanged();
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }
        #endregion olfrmExplorerDS_ClientSizeChanged

        /// <summary>
        /// When eAction is None, the action is derived from the mail item through GetAction before
        /// everything is forwarded. preCreateMsgId defaults to -1 when the caller gives none.
        /// </summary>
        public void ConfigureDS(_MailItem mailItem, SecureMessageViewModel message, Action<_MailItem> retryAction, CE2mItem e2mItem, EInspectorAction eAction, CancellationToken token, int preCreateMsgId = -1)
        {
            PerformanceLogging log = new PerformanceLogging();
            if (eAction == EInspectorAction.None)
                eAction = mailItem.GetAction();
            Implementation.ConfigureDS(mailItem, message, retryAction, e2mItem, eAction, token, preCreateMsgId);
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Decides visibility from whether the item is being composed and from the message state; a
        /// null mail item counts as not composing. While composing, a Basic message is hidden when
        /// HidePelleMexWhenCreatingBasicMessages is set, and otherwise the form is shown. While
        /// viewing, a visible Basic message is hidden when HidePelleMexWhenViewingBasicMessages is
        /// set, and a non-Basic message shows a hidden form. Other cases, such as a Basic message
        /// with the viewing preference off, leave visibility unchanged.
        /// </summary>
        private void UpdatePaneVisibility()
        {
            PerformanceLogging log = new PerformanceLogging();
            var message = Implementation.Message;

            bool isComposing;
            using (var container = new CComContainer())
                isComposing = message.GetMailItem(container)?.IsComposing() == true;

            if (isComposing)
            {
                if (message.State == PelleMexState.Basic 
                    && AddinModule.Preferences.HidePelleMexWhenCreatingBasicMessages)
                {
                    if (Visible)
                        Hide();
                }
                else
                {
                    Show();
                }
            }
            else if (message.State == PelleMexState.Basic && Visible && AddinModule.Preferences.HidePelleMexWhenViewingBasicMessages)
            {
                Hide();
            }
            else if (message.State != PelleMexState.Basic
                     && !Visible)
            {
                Show();
            }
            log.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                MethodClass = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }
        // ReSharper disable once InconsistentNaming
        private void olfrmExplorerDS_ADXBeforeInspectorSubpaneClose()
        {
           
        }
    }
}
