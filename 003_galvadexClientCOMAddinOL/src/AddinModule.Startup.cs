/*
 * Runs the add-in's two startup stages. AddinInitialize fills ribbon captions from the resource
 * table and binds ribbon buttons either to command objects or to helpers that run a command on the
 * active message view model. It also installs the UI-thread runner used by toolbar view models.
 * AddinStartupComplete adds an assembly-resolve hook, session settings, a subclass of the active
 * explorer window, browser runtime setup, the task runner and the caches. It then tells
 * interactive sessions from automation ones, starts the attachment queues and store keepers, and
 * makes sure a WPF Application exists. The runner lambda set in AddinInitialize reads Runner,
 * which is only assigned later in AddinStartupComplete, so that order matters.
 */
using AddinExpress.MSO;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.SyncSentItems;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using galvadex.Client.COMAddin.OL.Panes.Views.WPF;
using Microsoft.Office.Interop.Outlook;
using NLog;
using NLog.Targets;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading;
using Exception = System.Exception;

namespace galvadex.Client.COMAddin.OL
{
    public partial class AddinModule : ADXAddinModule
    {
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "sender")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e")]
        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            PerformanceLogging performanceLogging = new PerformanceLogging();
            _sADXVersion = Assembly.GetCallingAssembly().GetName().Version.ToString(4);

            // From host major version 14 on, the command bar and menu are kept off the ribbon, so
            // only the ribbon controls appear there.
            if (this.HostMajorVersion >= 14)
            {
                // Outlook 2010 and greater, use RibbonControls
                this.ecbMainBar.UseForRibbon = false;
                this.expMainMenu.UseForRibbon = false;
            }
            // When this current-user registry value is missing or empty, toolbar visibility is
            // saved as visible, so a first start shows the toolbar.
            if (string.IsNullOrEmpty(CRegistry.GetCUValue("F988ED3DC2")))
            {
                this.SaveToolbarVisibility(true);
            }
            // Records the thread that runs initialization as the UI thread, so toolbar view models
            // can compare their own thread against it.
            torvelia.Client.ToolbarUi.ViewModelBase.UiThreadId = Thread.CurrentThread.ManagedThreadId;
            // If an instance exists and the caller asks for the Outlook UI, the action is
            // marshalled through Runner and the caller blocks until it finishes. The bool result
            // only satisfies the generic call. Otherwise the action runs inline on the calling
            // thread.
            torvelia.Client.ToolbarUi.ViewModelBase.UiThreadRunner = (useOutlookUi, action) =>
            {
                if (CurrentInstance != null && useOutlookUi)
                {
                    CurrentInstance.Runner.RunAndWaitForUIThread<bool>(() =>
                    {
                        action();
                        return true;
                    });
                }
                else action();
            };
            // Both inspector share-file buttons go through the same private helper, so each one
            // logs performance the same way.
            this.adxrbShareSecureFile.OnClick += (object s, IRibbonControl control, bool pressed) =>
            {
                ShareSecureFile();
            };
            this.adxrbShareSecureFile2.OnClick += (object o, IRibbonControl control, bool pressed) =>
            {
                ShareSecureFile();
            };
            this.adxrbSendDocForApproval.OnClick += (object o, IRibbonControl control, bool pressed) =>
            {
                SendDocForApproval();
            };
            this.adxrbSendDocForApprovalInsertTab.OnClick += (object o, IRibbonControl control, bool pressed) =>
            {
                SendDocForApproval();
            };
            // Captions are read from the resource table once, here at initialization; they are not
            // refreshed later in this file.
            this.adxrbShareSecureFile.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.AttachSecureFiles];
            this.adxrbShareSecureFile2.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.AttachSecureFiles];
            this.adxrbShareFileExplorer3.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.ShareSecureFiles];
            this.adxrbSendDocForApproval.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.AttachDocumentsForApproval];
            this.adxrbSendDocForApprovalInsertTab.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.AttachDocumentsForApproval];
            this.adxrbSendDocsForApprovalExplorer3.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.SendDocumentsForApproval];
            this.adxrbShareFolderInspectorMessageTab.OnClick += (object s, IRibbonControl control, bool pressed) =>
            {
                ShareFolder();
            };
            this.adxrbShareFolderInspectorInsertTab.OnClick += (object o, IRibbonControl control, bool pressed) =>
            {
                ShareFolder();
            };
            // Explorer buttons bind to shared command objects through AsHandler instead of
            // lambdas, so both share-folder buttons run the same command instance.
            this.adxrbShareFolderExplorer.OnClick += shareFolderCommand.AsHandler();
            this.adxrbShareFolderExplorerHomeTab.OnClick += shareFolderCommand.AsHandler();
            this.adxrbShareFolderInspectorMessageTab.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.AttachFolder];
            this.adxrbShareFolderInspectorInsertTab.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.AttachFolder];
            this.adxrbShareFolderExplorer.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.ShareFolder];
            this.adxrbShareFolderExplorerHomeTab.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.ShareFolder];
            this.adxrbShareFolderExplorerMessageTab.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.ShareFolder];
            this.adxrbNewExplorerHomeTab.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.NewSecure];
            this.adxrbNewPelleMexTab.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.NewSecure];
            this.adxrbAbout.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.About];
            this.adxrbClearData.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.ClearAccountsAndCache];
            this.adxrbNewExplorerHomeTab.OnClick += newCommand.AsHandler();
            this.adxrbNewPelleMexTab.OnClick += newCommand.AsHandler();
            this.adxrbShareFileExplorer.OnClick += shareFileCommand.AsHandler(); ;
            // A fresh ClearAllDataCommand is created for this handler and kept nowhere else.
            this.adxrbClearData.OnClick += new ClearAllDataCommand().AsHandler();
            this.adxrbShareFileExplorer.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.ShareSecureFiles];
            this.adxrbSendDocsForApprovalExplorer.OnClick += this.sendDocsCommand.AsHandler();
            this.adxrbSendDocsForApprovalExplorer.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.SendDocumentsForApproval];
            this.adxrbShareFileExplorer2.OnClick += this.shareFileCommand.AsHandler(); ;
            this.adxrbShareFileExplorer2.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.ShareSecureFiles];
            this.adxrbSendDocsForApprovalExplorer2.OnClick += this.sendDocsCommand.AsHandler();
            this.adxrbSendDocsForApprovalExplorer2.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.SendDocumentsForApproval];
            this.ecbmiAbout.Caption = SecMsgResources.Instance[SecMsgAddinResourceKey.Ribbon.About];
            // These three explorer buttons resolve the view model through CurrentInstance at click
            // time. A missing view model makes the click a no-op, and any exception is logged as a
            // warning instead of leaving the ribbon event.
            this.adxrbShareFileExplorer3.OnClick += (object s, IRibbonControl control, bool pressed) =>
            {
                try
                {
                    CurrentInstance.GetActiveViewModel()?.AddSecureFileCommand.Execute(null);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Can't run share secure file command. Something went wrong. Will continue.");
                }
            };
            this.adxrbShareFolderExplorerMessageTab.OnClick += (object s, IRibbonControl control, bool pressed) =>
            {
                try
                {
                    CurrentInstance.GetActiveViewModel()?.AddFolderCommand.Execute(null);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Can't run share folder command. Something went wrong. Will continue.");
                }
            };
            this.adxrbSendDocsForApprovalExplorer3.OnClick += (object s, IRibbonControl control, bool pressed) =>
            {
                try
                {
                    CurrentInstance.GetActiveViewModel()?.AddEsigDocumentCommand.Execute(null);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Can't run share secure file command. Something went wrong. Will continue.");
                }
            };
            // The PerformanceLogging created at the top is written with this method's name and
            // declaring type once all handlers are bound.
            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Runs the e-signature document command on the active message view model; with no active
        /// view model nothing happens. Unlike the explorer lambdas, exceptions here are not caught.
        /// </summary>
        private void SendDocForApproval()
        {
            PerformanceLogging logging = new PerformanceLogging();
            SecureMessageViewModel viewModel = GetActiveViewModel();
            viewModel?.AddEsigDocumentCommand.Execute(null);
            logging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }
        /// <summary>
        /// Same pattern as SendDocForApproval, but runs the secure-file command.
        /// </summary>
        private void ShareSecureFile()
        {
            var perfLog = new PerformanceLogging();
            var viewModel = GetActiveViewModel();
            viewModel?.AddSecureFileCommand.Execute(null);
            perfLog.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Same pattern again, running the folder command; exceptions reach the ribbon click
        /// handler.
        /// </summary>
        private void ShareFolder()
        {
            PerformanceLogging logging = new PerformanceLogging();
            SecureMessageViewModel viewModel = GetActiveViewModel();
            viewModel?.AddFolderCommand.Execute(null);
            logging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Per-thread guard for the resolve handler below. Loading by name inside the handler can
        /// raise AssemblyResolve again for the same name, and this flag makes that nested call
        /// return null instead of recursing.
        /// </summary>
        [ThreadStatic]
        private static bool resolvingHtmlRenderer;

        /// <summary>
        /// Exposes the explorer window subclass created in AddinStartupComplete; it is null until
        /// that method has run.
        /// </summary>
        public SubclassHwnd ExplorerOverrides => wndProcOverride;

        [SuppressMessage("Microsoft.Concurrency", "CA8001:AvoidCodeWithInitializationRaceAndNeedsLocking")]

        public void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            PerformanceLogging performanceLogging = new PerformanceLogging();
            // Only names containing "HtmlRenderer" are handled; every other name gets null, which
            // leaves resolution to other handlers or the default failure. A failed load is logged
            // and also yields null, and the finally block clears the guard on every path.
            AppDomain.CurrentDomain.AssemblyResolve += (s, args) =>
            {
                if (args.Name.Contains("HtmlRenderer") && !resolvingHtmlRenderer)
                {
                    try
                    {
                        resolvingHtmlRenderer = true;
                        return AppDomain.CurrentDomain.Load(args.Name);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                    finally
                    {
                        resolvingHtmlRenderer = false;
                    }
                }
                return null;
            };
            // Session identity comes from the add-in name and toolbar version, and timeouts are
            // sent to the shared client timeout handler.
            Sessions.AppName = CurrentInstance.AddinName;
            Sessions.AppVersion = COlState.toolbarVersionStr;
            Sessions.Timeout += ClientTimeouts.HandleTimeout;
            wndProcOverride = new SubclassHwnd();
            // For window message 0x0010 on the explorer, every inspector form whose message view
            // model is in reading mode is closed with its changes discarded. Forms with no view
            // model are skipped. result is never set, so the handler returns false every time.
            wndProcOverride[0x0010] = m =>
            {
                var inspectorForms = GetInspectorForms();
                bool result = false;
                foreach (var form in inspectorForms)
                {
                    var vm = form.Implementation.Message;
                    if (vm != null)
                    {
                        if (vm.IsReading)
                        {
                            (form.InspectorObj as Inspector)?.Close(OlInspectorClose.olDiscard);
                        }
                    }
                }
                return result;
            };
            BrowserUtil.Init = initialized =>
            {
                try
                {
                    if (!initialized)
                    {
                        EO.Base.Runtime.InitWorkerProcessExecutable(GetPelleMexBrowserFullPath(initialized));
                        EO.Base.Runtime.EnableEOWP = true;
                        EO.Base.Runtime.ApplicationID = $"{CurrentInstance.AddinName}-{COlState.toolbarVersionStr}";
                        EO.Base.Runtime.EnableCrashReport = true;
                        EO.Base.Runtime.CrashDataAvailable += (o, args) =>
                        {
                            // The sortable "s" timestamp contains colons, which Windows file names
                            // do not allow, so they are replaced with dashes before the dump is
                            // written under the day's log folder.
                            var crashDumpfilePath = Path.Combine(LogPath, $"eo_crash_{DateTime.Now:s}.bin".Replace(':', '-'));
                            logger.Error($@"EO BROWSER CRASH: EO browser crash data is here:
                        {crashDumpfilePath}

                        Message: {args.Message}");
                            File.WriteAllBytes(crashDumpfilePath, args.Data);
                        };
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Failed to enable EOWP. Will use rundll instead.");
                }
            };
            // Runtime errors are logged together with the runtime's own collected logs, so the
            // context survives when the browser fails.
            EO.Base.Runtime.Exception += (o, args) =>
            {
                logger.Error(args.ErrorException, "EO Browser had an error.");
                logger.Error(EO.Base.Runtime.GetLogs());
            };
            // Subclasses the active explorer's window so the message override above receives its
            // messages.
            var handle = GetActiveExplorerHandle();
            wndProcOverride.AssignHandle(new IntPtr(handle));
            // Runner is created here; after this, BasicCommand.ExecuteInMainThread and the
            // UI-thread runner from AddinInitialize can marshal work through it.
            Runner = new OutlookTaskRunner(this);
            BasicCommand.ExecuteInMainThread = async action =>
            {
                await Runner.Run(action);
            };

            AnyConverterFunctions.Initialize();
            UniversalConverter.Initialize();
            // Sets defaults applied to converted HTML elements that lack their own font-family or
            // color.
            HtmlToXamlConverter.DefaultElementProperties["font-family"] = "Arial";
            HtmlToXamlConverter.DefaultElementProperties["color"] = "#444";
            // "_" is only the starting value. The real profile name comes from the session, which
            // is registered with a container disposed at the end of the block.
            var profileName = "_";
            using (var t = new CComContainer())
            {
                profileName = t.Add(outlookApp.Session, "AddinModule_AddinStartupComplete").CurrentProfileName;
            }
            // Drafts live in the local cache with a 90-day span, and auto-retrieve data lives
            // there with no span. General data goes under the roaming root, in a folder per
            // profile name, so profiles do not share it.
            DraftCache = new ApplicationPersistantCache(Path.Combine(SecureMessagingClient.LocalCacheRootPath, "drafts"), TimeSpan.FromDays(90));
            AutoRetrieveCache = new ApplicationPersistantCache(Path.Combine(SecureMessagingClient.LocalCacheRootPath, "auto"));
            GeneralCache = new ApplicationPersistantCache(Path.Combine(SecureMessagingClient.RoamingCacheRootPath, profileName, "general"));
            var log = LogManager.GetLogger("LegacyLogger");
            this.adxolEvents.ExplorerInlineResponseEx += adxolEvents_ExplorerInlineResponseEx;
            this.adxolEvents.ExplorerInlineResponseCloseEx += adxolEvents_ExplorerInlineResponseCloseEx;

            log.Info("AddinModule_AddinStartupComplete");
            this.ecbMainBar.Position = AddinExpress.MSO.ADXMsoBarPosition.msoBarTop;
            using (var t = new CComContainer())
            {
                try
                {
                    // The explorer count decides the session type: at least one explorer means
                    // interactive, none means automation. SentSync is created in both cases.
                    var explorers = t.Add(outlookApp.Explorers, "AddinModule_AddinStartupComplete");
                    SentSync = new SentItemSynchronizer(ShutdownToken);
                    if (explorers.Count > 0)
                    {
                        this._bAutomationSessionNeedsConfiguration = false;
                        // Interactive Session
                        COlState.isInteractiveSession = true;
                        log.Info("AddinModule_AddinStartupComplete :: Starting interactive session");

                        // If config initialization fails, the method returns here. That skips the
                        // queues, store keepers, WPF application setup, the dispatcher handler and
                        // the performance log.
                        if (!this.InitializeConfig())
                        {
                            return;
                        }
                    }
                    else
                    {
                        this._bAutomationSessionNeedsConfiguration = true;
                        // Non-interactive Session
                        COlState.isInteractiveSession = false;
                        log.Info("AddinModule_AddinStartupComplete :: Starting Automation session");
                    }

                    string queueDirectory;
                    string queueHandlerLauncherExe;
                    // The queue handler launcher starts only when the queues report both a
                    // directory and a launcher executable.
                    AttachmentQueues.Start(this.ShutdownToken, out queueDirectory, out queueHandlerLauncherExe);
                    if (queueHandlerLauncherExe != null && queueDirectory != null)
                    {
                        QueueHandlerLauncher.Start(queueDirectory, queueHandlerLauncherExe);
                    }
                    // Runs the action on the UI thread and waits. It returns false when the action
                    // throws, after logging the exception at Info level.
                    torvelia.Client.ToolbarUi.Dialogs.WPF.ProgressForm.HideAndRunFunc = action =>
                    {
                        return CurrentInstance.Runner.RunAndWaitForUIThread(() =>
                        {
                            try
                            {
                                action();
                                return true;
                            }
                            catch (Exception ex)
                            {
                                log.Info(ex);
                                return false;
                            }
                        });
                    };
                    StoreKeepers.Initialize();
                }
                catch (System.Exception exception2)
                {
                    log.Info(exception2);
                }
            }

            // Only one WPF Application may exist per AppDomain, so one is created only when none
            // is present; its constructor sets Application.Current.
            if (System.Windows.Application.Current == null)
            {
                //Create the WPF Application object that is used to interact with the WPF app.
                log.Info("Creating WPF Application instance.");
                var wpfApp = new System.Windows.Application();
                //need to set the shutdown mode to onexplicitshutdown because if this is not set, then it gets set when this window is closed. 
                //which means that if the main window is opened, and closed afterwards, we loose our WPF application object.
                log.Info("Setting Application ShutdownMode to OnExplicitShutdown.");
                System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            }

            // Hooked after creation so that unhandled dispatcher exceptions on the shared WPF
            // application get logged.
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            performanceLogging.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
        }

        /// <summary>
        /// Probes for the browser executable in order: Program Files, then Program Files (x86),
        /// under company and product folders. The local toolbar path is returned without checking
        /// that it exists. The performance log is written only on that fallback path.
        /// </summary>
        private string GetPelleMexBrowserFullPath(bool initialized)
        {
            PerformanceLogging perfLog = new PerformanceLogging();
            var executableName = "PelleMexBrowser.exe";
            // Both assembly attributes are dereferenced directly, so the assembly must carry
            // company and product attributes or this throws.
            var company = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCompanyAttribute>().Company;
            var productName = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product;
            var executableInLocal = Path.Combine(AppDataManager.Toolbar_Local_FolderPath, executableName);
            var executableInSysX86 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), company, productName, executableName);
            var executableInsys = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), company, productName, executableName);
            if (File.Exists(executableInsys))
            {
                return executableInsys;
            }
            if (File.Exists(executableInSysX86))
            {
                return executableInSysX86;
            }
            perfLog.WriteLog(new MethodsPerformanceLogModel()
            {
                MethodName = MethodInfo.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName
            });
            return executableInLocal;
        }

        /// <summary>
        /// Only logs the exception. Handled is left unset, so the dispatcher's default handling
        /// still follows.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Error(e.Exception, "Unhandled WPF dispatcher exception.");
        }

        /// <summary>
        /// Root of all log folders; LogPath below adds a per-day subfolder.
        /// </summary>
        public static string BaseLogPath => Path.Combine(LocalApplicationDataPath, @"PelleMex\Toolbar\logs");

        /// <summary>
        /// Memory-limited log target; only this class can set it.
        /// </summary>
        internal static LimitedMemoryTarget DetailedLog { get; private set; }

        internal static LimitedMemoryTarget BrowserConsoleLog { get; private set; }

        /// <summary>
        /// Daily folder named yyyyMMdd under BaseLogPath, evaluated on every read, so a session
        /// running past midnight starts writing to the new day's folder.
        /// </summary>
        public static string LogPath => Path.Combine(LocalApplicationDataPath, $@"PelleMex\Toolbar\logs\{DateTime.Today:yyyyMMdd}");
    }
}
