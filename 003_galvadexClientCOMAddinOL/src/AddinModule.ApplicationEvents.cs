/*
 * Sets up the add-in module's application-level behaviour: it builds and installs the NLog
 * configuration, handles Outlook explorer, inspector and inline-response events, and runs the
 * session teardown. Teardown starts from AddinBeginShutdown, or from Quit when fast shutdown
 * behaviour is set; both run HandleAddinBeginShutdown, which saves state, releases COM references
 * and event connections, cancels ShutdownToken and finally flushes and shuts down NLog. Work that
 * must run on Outlook's main thread goes through the lock-protected invokeQueue: callers enqueue
 * an item and send WM_INVOKEINMAINTHREAD, and AddinModule_OnSendMessage dequeues one item per
 * message. Two timers debounce requests, one for writing hidden info onto a message item and one
 * for starting an admin message.
 */
using Microsoft.CSharp.RuntimeBinder;
using NLog;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Reflection;
using AddinExpress.MSO;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy.Utils;

namespace galvadex.Client.COMAddin.OL
{
    public partial class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        #region Properties

        [ComVisible(false)]
        public bool ReplyMode {get; set;}
    
        /// <summary>
        /// The setter is private, so only AddinModule assigns the cache instances; other code only
        /// reads them.
        /// </summary>
        public ApplicationPersistantCache DraftCache { get; private set; }

        public ApplicationPersistantCache AutoRetrieveCache { get; private set; }

        public ApplicationPersistantCache GeneralCache { get; private set; }

        /// <summary>
        /// Internal read-only view of _itemEvents; HandleAddinBeginShutdown uses it to disconnect
        /// and dispose the item event sink.
        /// </summary>
        internal adxOlItemEvents itemEvents => _itemEvents;

        #endregion
        #region Logging Configuration

        /// <summary>
        /// Builds a new NLog configuration and installs it globally, replacing any earlier one.
        /// logLevel is the minimum for the file rules, while the two in-memory targets always take
        /// Trace and up, so DetailedLog and BrowserConsoleLog keep full detail whatever level is
        /// chosen.
        /// </summary>
        public void SetLogConfiguration(NLog.LogLevel logLevel)
        {
            // Created first and written last, so the performance record covers the whole method;
            // the other handlers repeat this pattern.
            var pl = new PerformanceLogging();

            var localAppData = LocalApplicationDataPath;

            // The date placeholders are NLog layout renderers, so they are resolved per event.
            // This gives one folder and file per day, for example
            // ...\logs\20240105\galvadex-outlook-2024.01.05.log.
            var logFileName = Path.Combine(localAppData, @"PelleMex\Toolbar\logs\${date:format=yyyyMMdd}\" + @"galvadex-outlook-${date:format=yyyy.MM.dd}.log");
            var traceFileName = Path.Combine(localAppData, @"PelleMex\Toolbar\logs\${date:format=yyyyMMdd}\" + @"galvadex-outlook-trace-${date:format=yyyy.MM.dd}.log");
            var perfFileName = Path.Combine(localAppData, @"PelleMex\Toolbar\logs\${date:format=yyyyMMdd}\" + @"galvadex-outlook-performance-${date:format=yyyy.MM.dd}.log");
            
            var nlogCfg = new NLog.Config.LoggingConfiguration();
            
            // Registered before the layouts are built and the configuration is applied, so layout
            // text using ${toolbar-transaction} resolves to TransactionLayoutRenderer.
            NLog.Config.ConfigurationItemFactory.Default.LayoutRenderers
                .RegisterDefinition("toolbar-transaction", typeof(Implementation.Utilities.TransactionLayoutRenderer));

            var genLayout = NLogConfiguration.GetGeneralLogFileLayout();
            var browserConsoleLayout = NLogConfiguration.GetTraceLogFileLayout();
            var perfLayout = NLogConfiguration.GetPerfLogFileLayout();

            // The in-memory buffers are capped at MemTargetMaxLength (2 MiB) each and limited by
            // MemTargetMaxAge, so a long session cannot grow them without bound.
            var bct = BrowserConsoleLog = new LimitedMemoryTarget()
            {
                Layout = browserConsoleLayout,
                Name = "bct",
                MaxAge = NLogConfiguration.MemTargetMaxAge,
                MaxLength = NLogConfiguration.MemTargetMaxLength
            };
            // The async wrapper moves writes off the logging thread, while the memory target
            // itself stays reachable through BrowserConsoleLog for reading back.
            var browserConsoleAsync = new AsyncTargetWrapper { Name = "bct", WrappedTarget = bct };
            
            var memt = DetailedLog = new LimitedMemoryTarget()
            {
                Layout = genLayout,
                Name = "mt",
                MaxAge = NLogConfiguration.MemTargetMaxAge,
                MaxLength = NLogConfiguration.MemTargetMaxLength
            };

            var memoryAsync = new AsyncTargetWrapper { Name = "cam", WrappedTarget = memt };

            // legacyFileTarget and generalFileTarget write the same daily file with the same
            // layout; they differ only in which rule feeds them.
            var legacyFileTarget = new NLog.Targets.Wrappers.AsyncTargetWrapper
            {
                Name = "caf",
                BatchSize = NLogConfiguration.BatchSize,
                WrappedTarget = new FileTarget { Name = "f", AutoFlush = true, FileName = logFileName, Layout = genLayout },
            };
            var generalFileTarget = new NLog.Targets.Wrappers.AsyncTargetWrapper
            {
                Name = "af",
                BatchSize = NLogConfiguration.BatchSize,
                WrappedTarget = new FileTarget { Name = "f", AutoFlush = true, FileName = logFileName, Layout = genLayout },
            };

            // The trace file uses the browser console layout, not the general one.
            var tracet =
                new NLog.Targets.Wrappers.AsyncTargetWrapper
                {
                    Name = "atft",
                    BatchSize = NLogConfiguration.BatchSize,
                    WrappedTarget = new FileTarget
                    {
                        Name = "tft",
                        AutoFlush = true,
                        FileName = traceFileName,
                        Layout = browserConsoleLayout
                    },
                };

            var perft = new AsyncTargetWrapper
            {
                Name = "apft",
                BatchSize = NLogConfiguration.BatchSize,
                WrappedTarget = new FileTarget
                {
                    Name = "pft",
                    AutoFlush = true,
                    FileName = perfFileName,
                    Layout = perfLayout
                }
            };
            
            nlogCfg.AddTarget(browserConsoleAsync);
            nlogCfg.AddTarget(memoryAsync);
            nlogCfg.AddTarget(legacyFileTarget);
            nlogCfg.AddTarget(generalFileTarget);
            nlogCfg.AddTarget(tracet);
            nlogCfg.AddTarget(perft);

            // NLog checks rules in the order they are added below, and a Final rule that matches
            // an event's logger name and level stops all later rules for that event, so the order
            // of the Add calls is part of the routing.
            var debuggerRuleA = new NLog.Config.LoggingRule("*", logLevel, generalFileTarget);
            var debuggerRuleT = new NLog.Config.LoggingRule("LegacyLogger", logLevel, legacyFileTarget);

            var memoryRule = new NLog.Config.LoggingRule("*", NLog.LogLevel.Trace, memoryAsync);
            var browserConsoleRule = new NLog.Config.LoggingRule("EoConsoleLogger", NLog.LogLevel.Trace, browserConsoleAsync);

            // The range runs from logLevel up to Trace, and NLog enables no level when the minimum
            // is above the maximum. So this rule is active only when logLevel is Trace; then it
            // catches every Trace event and, being final, keeps it out of the memory and general
            // targets.
            var fileRuleA = new NLog.Config.LoggingRule("*", logLevel, NLog.LogLevel.Trace, tracet);
            // The same range rule applies: logLevel Trace covers Trace and Debug, Debug covers
            // only Debug, and Info or higher covers nothing. PerformanceLogging events above Debug
            // fall through to the later rules.
            var perfFileRule = new NLog.Config.LoggingRule("PerformanceLogging", logLevel, NLog.LogLevel.Debug, perft);

            debuggerRuleT.Final = true;
            browserConsoleRule.Final = true;
            fileRuleA.Final = true;
            perfFileRule.Final = true;

            // Example with logLevel Info: a Warn from logger X skips the performance, trace and
            // console rules, goes to memoryAsync, skips the LegacyLogger rule and reaches
            // generalFileTarget. The same Warn from LegacyLogger goes to memoryAsync and then
            // stops at the final debuggerRuleT.
            nlogCfg.LoggingRules.Add(perfFileRule);
            nlogCfg.LoggingRules.Add(fileRuleA);
            nlogCfg.LoggingRules.Add(browserConsoleRule);
            nlogCfg.LoggingRules.Add(memoryRule);
            nlogCfg.LoggingRules.Add(debuggerRuleT);
            nlogCfg.LoggingRules.Add(debuggerRuleA);

            // The assignment takes effect at once for every logger.
            NLog.LogManager.Configuration = nlogCfg;

            // logFileName is a plain string here, so the logged path shows the ${date}
            // placeholders, not the resolved folder and file.
            logger.Info($"\n" +
                        $"   **\n" +
                        $"   **\n" +
                        $"   ****  Starting new session   ****\n" +
                        $"   **\n" +
                        $"   **\n" +
                        $"[{logFileName}]\n");

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        #endregion

        private void adxolEvents_ExplorerInlineResponseCloseEx(object sender, object explorerObject)
        {
            var pl = new PerformanceLogging();

            logger.Info("Inline response closing.");
            
            if (CMailItemEventHandlerCollection.Instance.ActiveExplorer != null)
            {
                // The close is forwarded only when an active explorer handler exists; the cast
                // yields null if the object is not an _Explorer.
                CMailItemEventHandlerCollection.Instance.ActiveExplorer.ExplorerInlineResponseCloseEx(explorerObject as Microsoft.Office.Interop.Outlook._Explorer);
            }

            // Runs after the forwarding call, so references the explorer handler dropped there are
            // included in the collection.
            GarbageCollection.SuperCollect();

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        private void adxolEvents_ExplorerInlineResponseEx(object sender, object itemObject, object explorerObject)
        {
            var pl = new PerformanceLogging();

            logger.Info("Inline response opening.");
            // Both conditions must hold. For other item types, or with no active explorer handler,
            // nothing is forwarded.
            if (itemObject is Microsoft.Office.Interop.Outlook._MailItem && CMailItemEventHandlerCollection.Instance.ActiveExplorer != null)
            {
                // The item is read again from Outlook's active explorer through late binding
                // instead of using itemObject. The cast gives null if ActiveInlineResponse is not
                // a mail item.
                dynamic act = CurrentInstance.outlookApp.ActiveExplorer();
                var aie = act.ActiveInlineResponse;
                CMailItemEventHandlerCollection.Instance.ActiveExplorer.ExplorerInlineResponseOpenEx(aie as Microsoft.Office.Interop.Outlook._MailItem, explorerObject as Microsoft.Office.Interop.Outlook._Explorer);
            }

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        #region New Add-in Express Event Handlers
        
        void _syncObject_SyncStart()
        {
            // Starts the queue handler when the sync object raises SyncStart.
            QueueHandlerLauncher.Start();
        }

        void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            var pl = new PerformanceLogging();

            HandleAddinBeginShutdown();

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        private void adxolEvents_Quit(object sender, EventArgs e)
        {
            // The log text calls this a workaround for fast shutdown behaviour. Under that setting
            // the full teardown runs here from Quit.
            if (OutlookShutdownBehavior == AddinExpress.MSO.OutlookShutdownBehavior.Fast)
            {
                logger.Info($"Workaround for ADX.{nameof(OutlookShutdownBehavior)}.{nameof(OutlookShutdownBehavior.Fast)}");

                HandleAddinBeginShutdown();
            }
        }

        /// <summary>
        /// Cancelled near the end of HandleAddinBeginShutdown, after the RCW holders and COM
        /// containers are disposed and before StoreKeepers are disposed.
        /// </summary>
        [ComVisible(false)]
        public CancellationToken ShutdownToken => shutdownTokenSource.Token;

        /// <summary>
        /// Runs the session teardown in a fixed order inside one try. An exception skips the
        /// remaining steps and is logged, and the finally block still flushes performance events
        /// and flushes and shuts down NLog.
        /// </summary>
        private void HandleAddinBeginShutdown()
        {
            var pl = new PerformanceLogging();

            // Objects passed to container.Add below are tied to this container, whose lifetime
            // ends with this using declaration when the method exits.
            using var container = new CComContainer();

            try
            {
                logger.Info("AddinModule_AddinBeginShutdown :: Closing session started...");

                //
                // Save aliases chache and OL profiles list
                //
                CConfig.SaveAliasesCache();
                CConfig.SaveCachedOlAccounts();

                #region Waiting for attach upload if any
                // Polls every 2 seconds with no upper bound until the flag clears. For example,
                // attempt 3 is logged about 4 seconds in; one more 2-second sleep follows once
                // uploads finish.
                if (COlState.uploadAttachsInProgress)
                {
                    int i = 0;
                    while (COlState.uploadAttachsInProgress)
                    {
                        i++;
                        logger.Info("AddinModule_AddinBeginShutdown :: Waiting for attach to upload. Attempt " + i.ToString());
                        Thread.Sleep(2000);
                    }

                    //
                    // OL install one more event handler which overlaps with current one
                    // This is wrokaround to find out when OL is really prepared to release locks on its storage.
                    // Updating hidden info at this moment causes COM exception from inside OL on not released lock
                    //
                    Thread.Sleep(2000);
                }
                #endregion

                // Check if a selected item is available
                var selItem = container.Add(COlState.GetSelectedItem());
                if (selItem != null)
                {
                    logger.Info("COlState.e1mSelectedItem is available");

                    try
                    {
                        // The shared reference is cleared before the hidden info is written; the
                        // local selItem is still held by the container.
                        COlState.SelectedItem = null;
                        var e2mItem = COlState.GetE2MItem(selItem, false);
                        // A null result only logs a warning, and the teardown continues.
                        if (e2mItem == null)
                        {
                            // Can happen if e2mItem is never retrieved.
                            logger.Info($"System warning.  Removing local store content failed for message id '{selItem.EntryID}'.  e2m instance cannot be found");
                        }
                        else
                        {
                            // The status appears twice: once in this prefix, built before
                            // UpdateHiddenMsgInfo, and once appended after it. The log line
                            // therefore shows the retrieval status before and after the update.
                            string sLogMsg = " <<<<<<<<<< Hiding e2mItem content.\n" +
                                              $" - Msg EntryID: {selItem.EntryID}\n" +
                                              $" - Msg ID: {e2mItem.e2K.mailGUID}\n" +
                                              $" - xml Ref: {e2mItem.e2K.msgRefId}\n" +
                                              $" - Status: {e2mItem.retrievalStatus} / ";

                            COlUIHandler.UpdateHiddenMsgInfo(selItem, e2mItem);

                            logger.Info($"{sLogMsg}{e2mItem.retrievalStatus}");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Caught locally, so a failure with the selected item does not skip the
                        // rest of the teardown.
                        logger.Info(ex, nameof(AddinModule_AddinBeginShutdown), "System error. Unexpected error removing the local store content for selected msg ID");
                    }
                }

                // selected e1m for Right-Click Reply/Forware which is on read pane ATM
                if (COlState.rightClickSelectedItem != null)
                {
                    logger.Info("AddinModule_AddinBeginShutdown :: Detected cached e1m instance for rightClick");
                    // Handed to the container and cleared in COlState, so the reference ends with
                    // the container instead of staying in shared state.
                    container.Add(COlState.rightClickSelectedItem);
                    COlState.rightClickSelectedItem = null;
                }

                // selected e1m used for selectively uploading of the attachs
                if (COlState.uploadAttachSelectedItem != null)
                {
                    logger.Info("AddinModule_AddinBeginShutdown :: Detected cached e1m instance for uploadAttach");
                    container.Add(COlState.uploadAttachSelectedItem);
                    COlState.uploadAttachSelectedItem = null;
                }

                // Read here, before ADX references are reset and the event handler collection is
                // disposed below.
                SaveToolbarVisibility(ecbMainBar.Visible);

                COlState.ResetADXReferences();

                CMailItemEventHandlerCollection.Instance.Dispose();

                #region ADX Events cleanup
                if (itemEvents != null)
                {
                    // RemoveConnection is called only while connected; the sink is disposed either
                    // way.
                    if (itemEvents.IsConnected)
                    {
                        itemEvents.RemoveConnection();
                    }

                    itemEvents.Dispose();
                }
                #endregion

                // Handle special events.
                sentItemsEvents.ReleaseConnection();

                #region SyncObject cleanup

                if (_syncObject != null)
                {
                    // Releases this module's runtime wrapper for the sync object.
                    Marshal.ReleaseComObject(_syncObject);
                }

                #endregion

                RcwHolderFactory.DisposeAll();
                CComContainer.DisposeAll();
                
                shutdownTokenSource.Cancel();
                
                StoreKeepers.DisposeAll();

                logger.Info("AddinModule_AddinBeginShutdown :: Session closed.");
            }
            catch (Exception ex1)
            {
                logger.Info(ex1);
            }
            finally
            {
                // Performance events are flushed first so they still reach NLog before NLog is
                // flushed and shut down.
                PerformanceLogger.Instance.FlushEvents();
                NLog.LogManager.Flush();
                NLog.LogManager.Shutdown();
            }

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Stores toolbar visibility in a current-user registry value. When hidden, the value is
        /// the fixed prefix; when visible, TOOLBAR_VISIBLE is inserted at index 7 of that prefix,
        /// so the two states differ only by that inserted text.
        /// </summary>
        private void SaveToolbarVisibility(bool bVisible)
        {
            var pl = new PerformanceLogging();

            const string OBFUSCATED_PREFIX = "zxj871llhdf/asjfkls_ss2jlksd#hs1oad";
            // Save toolbar visibility status
            string sToolbarVisible = OBFUSCATED_PREFIX;
            if (bVisible)
            {
                sToolbarVisible = sToolbarVisible.Insert(7, TOOLBAR_VISIBLE);
            }
            CRegistry.SetCUValue("F988ED3DC2", sToolbarVisible);
            
            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        public void adxolEvents_ExplorerActivate(object sender, object explorer)
        {
            var pl = new PerformanceLogging();

            try
            {
                var ex = explorer as Microsoft.Office.Interop.Outlook._Explorer;

                // Returning here skips the performance record at the end of the method.
                if (ex == null)
                {
                    logger.Info("adxolEvents_ExplorerActivate :: System Error. Explorer instance is empty!");
                    return;
                }

                // Only a window in the normal state, not minimised or maximised, is changed. If
                // either dimension is zero, it is set to 480 by 600 at top and left 10.
                if (ex.WindowState == Microsoft.Office.Interop.Outlook.OlWindowState.olNormalWindow)
                {
                    if (ex.Height == 0 || ex.Width == 0)
                    {
                        logger.Info($"Explorer size [{ex.Width}, {ex.Height}], position [{ex.Top}, {ex.Left}], and {nameof(ex.WindowState)}: {ex.WindowState}");
                        
                        ex.Width = 480;
                        ex.Height = 600;
                        ex.Top = 10;
                        ex.Left = 10;
                    }
                }
            }
            catch (Exception ex)
            {
                // COM property reads and writes can throw; the error is logged and the method
                // falls through to the performance record.
                logger.Info(ex, nameof(adxolEvents_ExplorerActivate));
            }

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }
        #endregion
        #region OL Item Events


        private void adxolEvents_InspectorClose(object sender, object inspector, string folderName)
        {
            var pl = new PerformanceLogging();

            logger.Info($"{nameof(adxolEvents_InspectorClose)} :: Closing instance. Folder '{folderName}'");
            // A null inspector returns early, skipping both the forced collection and the
            // performance record.
            if (inspector == null)
            {
                logger.Info(
                    $"{nameof(adxolEvents_InspectorClose)} ::  Warning. The 'inspector' instance passed as a parameter to InspectorClose event handler is a null reference (folderName = '{folderName}')");
                return;
            }

            GarbageCollection.SuperCollect();

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }
        
        private void adxolfrmPanes_ADXNewInspector(object inspectorObj)
        {
            logger.Info("New Inspector event.");
        }

        private void adxolEvents_ExplorerFolderSwitch(object sender, object explorer)
        {
            // Restarts the shared stopwatch so elapsed time is measured from the latest folder
            // switch.
            FolderSwitchingStopwatch.Restart();

            // For major version 12 and above, the cached right-click item is cleared on every
            // folder switch; below 12 it is kept.
            if (COlState.majorOlVersion >= 12)
            {
                COlState.rightClickSelectedItem = null;
            }
        }

        #endregion
        #region Work in Main Thread

        /// <summary>
        /// Execute action in outlook main thread
        /// It is taken that the action returns true if it succeeds and false otherwise
        /// </summary>
        [ComVisible(false)]
        public void InvokeInMainThreadIfFailure(Func<bool> action, TimeSpan delay, int retries = 1, bool delayFirstCall = false)
        {
            var pl = new PerformanceLogging();

            // Example: with retries 2 and delay 500 ms, the action runs now, then after about 500
            // ms if it failed, then once more 500 ms later, so at most three attempts. With
            // delayFirstCall set, the first attempt also waits one delay.
            InvokeWithRetry(action, delay, retries, delayFirstCall);

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        private bool InvokeWithRetry(Func<bool> action, TimeSpan delay, int retries, bool delayFirstCall = false)
        {
            var pl = new PerformanceLogging();

            var success = false;
            if (delayFirstCall)
            {
                // Queues itself on the main thread with delayFirstCall false, so the delay applies
                // once. It returns without running action.
                InvokeFuncInMainThread(() => InvokeWithRetry(action, delay, retries, false), Convert.ToInt32(delay.TotalMilliseconds));
                return true;
            }

            try
            {
                // An exception counts as a failure, the same as returning false.
                success = action();
            }
            catch (Exception ex)
            {
                logger.Debug(ex);
                success = false;
            }
            
            if (!success && retries > 0)
            {
                // Each retry is a separate queued call with one fewer retry, so the stack does not
                // grow. Once retries reaches 0, a failure ends the sequence.
                InvokeFuncInMainThread(() => InvokeWithRetry(action, delay, retries - 1), Convert.ToInt32(delay.TotalMilliseconds));
            }
            
            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });

            // For queued retries, this value is what AddinModule_OnSendMessage sees; false means
            // the queue item is not enqueued again.
            return false;
        }

        /// <summary>
        /// Invokes a function in the thread, where OL main window lives
        /// </summary>
        [ComVisible(false)]
        public void InvokeFuncInMainThread(System.Func<bool> action, int delay = 0)
        {
            var pl = new PerformanceLogging();

            // The caller's transaction is captured on the calling thread and continued inside the
            // queued action. The action then runs under the same OutlookTransaction on the main
            // thread.
            var transaction = OutlookTransaction.GetCurrentTransaction();

            InvokeInMainThread(
                new InvokedMethodInformation
                {
                    InvokeAction = () =>
                    {
                        OutlookTransaction.Continue(transaction);
                        // A true result makes AddinModule_OnSendMessage enqueue the same item
                        // again after 25 ms.
                        return action();
                    }
                },
                delay);

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Invokes a method in the thread, where OL main window lives
        /// </summary>
        [ComVisible(false)]
        public void InvokeInMainThread(int delay, object obj, System.Reflection.MethodInfo mi, params object[] arguments)
        {
            var pl = new PerformanceLogging();

            // Reflection path: the item carries Method, Obj and Arguments and no InvokeAction, so
            // it runs once and is never enqueued again.
            InvokeInMainThread(new InvokedMethodInformation { Method = mi, Obj = obj, Arguments = arguments }, delay);

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        private void InvokeInMainThread(InvokedMethodInformation invokeInfo, int delay = 0)
        {
            var pl = new PerformanceLogging();

            // Callers on any thread fill the queue and AddinModule_OnSendMessage empties it, so
            // both sides lock it.
            lock (invokeQueue)
            {
                invokeQueue.Enqueue(invokeInfo);
            }

            // One message is sent per enqueued item, and each message dequeues one item, so the
            // counts stay paired. With a delay, only the message waits; the item is already
            // queued, and first-in first-out order means the next such message takes whichever
            // item is at the head.
            if (delay == 0)
            {
                SendMessage(WM_INVOKEINMAINTHREAD);
            }
            else
            {
                // A new thread is started for each delayed call and ends after sending its
                // message.
                var th = new Thread(() =>
                {
                    Thread.Sleep(delay);
                    SendMessage(WM_INVOKEINMAINTHREAD);
                });
                th.Start();
            }

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            var pl = new PerformanceLogging();

            if (e.Message == WM_CREATENEWE1MESSAGETOADMIN)
            {
                // WParam holds unmanaged memory from the sender. It is freed here, and a zero
                // pointer skips the whole action.
                if (e.WParam != IntPtr.Zero)
                {
                    //
                    // Clear user data
                    //
                    Marshal.PtrToStringAnsi(e.WParam);
                    Marshal.FreeHGlobal(e.WParam);

                    // The registry returns a command object, which Composing.DoAction runs with no
                    // further arguments.
                    var command = ComposeActionRegistry.Push(1757, string.Empty);
                    Composing.DoAction(command, null, null, null);
                }
            }
            else if (e.Message == WM_INVOKEINMAINTHREAD)
            {
                InvokedMethodInformation invokeInfo = null;
                lock (invokeQueue)
                {
                    // Dequeued under the same lock used for enqueueing.
                    invokeInfo = invokeQueue.Dequeue();
                }

                if (invokeInfo != null)
                {
                    try
                    {

                        // Items from InvokeFuncInMainThread carry InvokeAction and can ask for
                        // another run by returning true. Items from the reflection overload are
                        // invoked through MethodInfo.
                        if (invokeInfo.InvokeAction != null)
                        {
                            if (invokeInfo.InvokeAction())
                            {
                                // Enqueued again with a 25 ms delay, so an action that keeps
                                // returning true runs about every 25 ms until it returns false or
                                // throws.
                                InvokeInMainThread(invokeInfo, 25);
                            }
                        }
                        else
                        {
                            invokeInfo.Method.Invoke(invokeInfo.Obj, invokeInfo.Arguments);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from both paths, including the TargetInvocationException that
                        // reflection wraps around errors, are logged and not rethrown.
                        logger.Info(ex);
                    }
                }
            }

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        #endregion
        #region Locking E1mItem into E2mItem

        private void adxolEvents_NewMailEx(object sender, string entryIDCollection)
        {
        }

        /// <summary>
        /// The pending entry ID and CE2mItem are held here between RegisterE1mForLocking and the
        /// timer tick.
        /// </summary>
        [ComVisible(false)]
        public string lockingE1mItemEntryID { get; set; }

        [ComVisible(false)]
        public CE2mItem lockingE2mItem { get; set; }

        [ComVisible(false)]
        public void RegisterE1mForLocking(String e1mItemEntryID, CE2mItem e2mItem)
        {
            // Stopping and restarting with a 1000 ms interval makes this a debounce. Calls within
            // one second replace the pending pair, and the tick runs once, for the last call.
            tmrLockE1mActions.Stop();
            lockingE1mItemEntryID = e1mItemEntryID;
            lockingE2mItem = e2mItem;
            tmrLockE1mActions.Interval = 1000;
            tmrLockE1mActions.Start();
        }

        private void tmrLockE1mActions_Tick(object sender, EventArgs e)
        {
            var pl = new PerformanceLogging();

            // Stopped first so each registration produces a single tick.
            tmrLockE1mActions.Stop();
            logger.Info($"{nameof(tmrLockE1mActions_Tick)} :: Locking e1mItem");
            // The pending pair is copied into locals and cleared, so a call to
            // RegisterE1mForLocking during this work starts a new cycle.
            string sItemEntryID = lockingE1mItemEntryID;
            CE2mItem e2mItem = lockingE2mItem;
            lockingE1mItemEntryID = null;
            lockingE2mItem = null;

            using var container = new CComContainer();
            
            try
            {
                // The item is looked up again by entry ID. A null result logs a warning and
                // returns, skipping the performance record.
                var e1mItem = container.Add(COlUtils.GetItemFromEntryID(sItemEntryID));
                if (e1mItem == null)
                {
                    logger.Info($"{nameof(tmrLockE1mActions_Tick)} :: Warning: e1mItem is null");
                    return;
                }

                COlUIHandler.UpdateHiddenMsgInfo(e1mItem, e2mItem);
            }
            catch (Exception ex)
            {
                logger.Info(ex);
            }

            pl.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodInfo.GetCurrentMethod().DeclaringType.FullName
            });
        }

        #endregion
        #region Admin Communications

        [ComVisible(false)]
        public void CreateNewE1mToPenAdminAsync(String sTo)
        {
            // The same debounce with a 100 ms wait: repeated calls overwrite adminToRcpt, and only
            // the last recipient is left when the timer ticks.
            tmrNewAdminMsg.Stop();
            adminToRcpt = sTo;
            tmrNewAdminMsg.Interval = 100;
            tmrNewAdminMsg.Start();
        }

        #endregion
    }
}
