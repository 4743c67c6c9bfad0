/*
 * Constructs and configures the Outlook add-in module: a static constructor loads user
 * preferences, and the instance constructor wires static hooks on the secure messaging client, its
 * caches, the commands and the mail item events before calling InitializeComponent. Shared state
 * lives in static members (Preferences, IsUiReady, the client's static delegates), so the last
 * constructed instance's session GUID and paths are the ones those hooks see. Transport errors
 * with code 50 trigger a synchronous portal binding refresh and either an immediate retry or
 * blocking of the account. InitializeSessionIfNotReady finishes a deferred configuration once,
 * with the Outlook security warning suppressed around it. Library error events are logged and
 * marked handled.
 */
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using AddinExpress.MSO;
using AddinExpress.OL;
using torvelia.Client.ToolbarUi;
using galvadex.client.OL.OutlookToolbar.Wpf;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using galvadex.Client.COMAddin.OL.Implementation.ESignature;
using galvadex.Client.COMAddin.OL.Implementation.Messages;
using galvadex.Client.COMAddin.OL.Implementation.New;
using galvadex.Client.COMAddin.OL.Implementation.OutlookUtilities;
using galvadex.Client.COMAddin.OL.Implementation.Storage;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Implementation.Workflow;
using galvadex.Client.COMAddin.OL.Legacy.Security;
using Microsoft.Office.Interop.Outlook;
using NLog;
using SecMsg.ClientLib;
using SecMsg.ClientLib.Attachments.Queue;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using Exception = System.Exception;
using EventArgs = System.EventArgs;
using DevComponents.DotNetBar;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.ViewModels;
using Fasterflect;
using SecureMessagingClient = SecMsg.ClientLib.SecureMessagingClient;
using Cursor = System.Windows.Forms.Cursor;
using Application = System.Windows.Forms.Application;
using CheckBox = System.Windows.Forms.CheckBox;
using ContextMenu = System.Windows.Forms.ContextMenu;
using Image = System.Drawing.Image;
using ImageList = System.Windows.Forms.ImageList;
using MenuItem = System.Windows.Forms.MenuItem;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using RadioButton = System.Windows.Forms.RadioButton;
using Size = System.Drawing.Size;
using Timer = System.Windows.Forms.Timer;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

#pragma warning disable 4014
namespace galvadex.Client.COMAddin.OL
{
    /// <summary>
    /// Add-in Express Outlook Add-in Module
    /// </summary>
    public partial class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        /// <summary>
        /// Replaced as a whole, never mutated in place, by ReloadPreferences; it can be null if
        /// constructing the preferences object threw.
        /// </summary>
        public static ViewModels.Preferences Preferences { get; private set; }

        /// <summary>
        /// No null checks along the chain, so callers must only use this while an item is active.
        /// </summary>
        public SecureMessageViewModel GetActiveViewModel()
        {
            return CMailItemEventHandlerCollection.Instance.ActiveItem.CurrentViewModel;
        }

        /// <summary>
        /// Gets the add-in module's service container that provides the designer  
        /// with the description information required to display the add-in module's components
        /// </summary>
        /// <returns>The Container that implements the IContainer interface</returns>
        public override System.ComponentModel.IContainer GetContainer()
        {
            // Creates the designer container on first request and returns the same instance
            // afterwards.
            if (components == null)
                components = new System.ComponentModel.Container();
            return components;
        }

        /// <summary>
        /// The COM registration method.
        /// </summary>
        [ComRegisterFunction()]
        public static void AddinRegister(System.Type t)
        {
            // Registration is delegated to Add-in Express; this method runs when the assembly is
            // registered for COM.
            ADXAddinModule.ADXRegister(t);
        }

        /// <summary>
        /// The COM unregistration method.
        /// </summary>
        [ComUnregisterFunction()]
        public static void AddinUnregister(System.Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        /// <summary>
        /// Cast with "as", so this is null when the host application is not an Outlook application
        /// object.
        /// </summary>
        [ComVisible(false)]
        public Microsoft.Office.Interop.Outlook._Application outlookApp
        {
            get { return HostApplication as Microsoft.Office.Interop.Outlook._Application; }
        }

        /// <summary>
        /// Hides the base property and yields null when no module exists yet or the current one is
        /// not this type.
        /// </summary>
        public new static AddinModule CurrentInstance => ADXAddinModule.CurrentInstance as AddinModule;

        public AttachmentQueues AttachmentQueues { get; set; }

        public IAppDataManager AppDataManager => appDataManager;

        public IFolderUtils FolderUtils => folderUtils;

        public string AdxVersion
        {
            get { return _sADXVersion; }
        }

        /// <summary>
        /// Set elsewhere to defer configuration; InitializeSessionIfNotReady reads and clears it.
        /// </summary>
        [ComVisible(false)]
        public bool automationSessionNeedsConfiguration
        {
            get { return _bAutomationSessionNeedsConfiguration; }
            set { _bAutomationSessionNeedsConfiguration = value; }
        }

        public Implementation.Messages.RetrievedMessageCollection RetrievedMessages
        {
            get { return retrievedMessages; }
        }

        /// <summary>
        /// Restarted in the constructor just before InitializeComponent, so it measures load time
        /// from that point.
        /// </summary>
        public readonly Stopwatch LoadStopwatch = new Stopwatch();

        public int CounterLoadMeasurement = 1;

        public readonly Stopwatch AuthUiStopwatch = new Stopwatch();

        public readonly Stopwatch FolderSwitchingStopwatch = new Stopwatch();

        private readonly WelcomeWagon welcome = new WelcomeWagon();

        /// <summary>
        /// Runs once per AppDomain before the first use of the type, so preferences are available
        /// before any instance exists.
        /// </summary>
        static AddinModule()
        {
            ReloadPreferences();
        }

        /// <summary>
        /// Errors are logged and swallowed: if Load throws, Preferences keeps the new but unloaded
        /// object; if the constructor throws, the previous value stays.
        /// </summary>
        public static void ReloadPreferences()
        {
            var perfLog = new PerformanceLogging();
            try
            {
                Preferences = new ViewModels.Preferences();

                Preferences.Load();
            }
            catch (Exception exception)
            {
                logger.Error(exception);

            }
            // The timing entry is written whether or not loading failed, because the catch does
            // not rethrow.
            perfLog.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Gets the path with respect to what the best place for non-instance-specific data should be.
        /// </summary>
        public static string ApplicationDataPath => _appDataPath.Value;

        /// <summary>
        /// Gets the path with respect to what the best place for machine-specific, non-instance-specific data should be.
        /// </summary>
        public static string LocalApplicationDataPath => _localAppDataPath.Value;

        /// <summary>
        /// Gets the default path to PelleMex user data.
        /// </summary>
        public static string PelleMexApplicationDataPath => Path.Combine(ApplicationDataPath, "PelleMex");

        /// <summary>
        /// Gets the default path to PelleMex machine-specific user data.
        /// </summary>
        public static string LocalPelleMexApplicationDataPath => Path.Combine(LocalApplicationDataPath, "PelleMex");

        /// <summary>
        /// Initializes a new instance of the AddinModule class.
        /// </summary>
        public AddinModule()
        {
            
            // Created first so its checkedToday can be reset and its RunAsync scheduled at the end
            // of the constructor.
            DailyCheck dailyCheck = new DailyCheck();

            PerformanceLogging andrewsLog1 = new PerformanceLogging();

            // The lambda captures this instance, so every client request reports this add-in's
            // single lazily created session GUID in hyphenated "D" format.
            SecureMessagingClient.GetOutlookSessionFunc = () => $"{OutlookAddinSessionGuid:D}";

            SslHandler.Configure();

            // The upload queue lives under local, machine-specific application data, not the
            // roaming profile.
            AttachmentQueues = new SecMsg.ClientLib.Attachments.Queue.AttachmentQueues(Path.Combine(LocalApplicationDataPath, "PelleMex", "Toolbar", "data", "upload-queue"));

            fileProvider = new FileProvider();
            folderProvider = new FolderProvider();

            // Both helpers share one file provider and one folder provider; the data manager
            // receives the local root first and the roaming root second.
            folderUtils = new FolderUtils(fileProvider, folderProvider);
            appDataManager = new AppDataManager(folderUtils, LocalPelleMexApplicationDataPath, PelleMexApplicationDataPath);


            // Static hook, so every view model's make-secure action uses the default for its
            // message.
            SecureMessageViewModel.MakeSecureAction = (m) => m.MakeSecureUsingDefault();

            // Both caches get the same decrypt and encrypt delegates, set before the cache roots
            // and sessions below so later cache reads and writes go through them.
            ClientCache.DecryptionMethod = CCryptoEngine.DecryptBase;
            ClientCache.EncryptionMethod = CCryptoEngine.Encrypt;

            ApplicationPersistantCache.DecryptionMethod = CCryptoEngine.DecryptBase;
            ApplicationPersistantCache.EncryptionMethod = CCryptoEngine.Encrypt;

            // The local cache and the roaming cache use the same relative layout under different
            // base folders.
            SecureMessagingClient.LocalCacheRootPath = Path.Combine(LocalApplicationDataPath, "PelleMex", "Toolbar", "cache");
            SecureMessagingClient.RoamingCacheRootPath = Path.Combine(ApplicationDataPath, "PelleMex", "Toolbar", "cache");

            BasicCommand.Error += (s, e) => { };

            // The first command execution marks the UI as ready; nothing here ever sets it back to
            // false.
            BasicCommand.BeforeCommandExecute += (s, e) =>
            {
                if (!IsUiReady) IsUiReady = true;
            };

            Sessions = new SessionManager();

            // Static handler, so it applies to every SecureMessagingClient instance, not just
            // those created by this module.
            SecureMessagingClient.ExecuteErrorStatic += (client, args) =>
            {
                if (args.ErrorCode == 50)
                {
                    logger.Info($"Received Error code: 50, status code: {args.StatusCode}. Requesting new portal URLs.");

                    var secureMessagingClient = (SecureMessagingClient)client;

                    // Blocks this handler until the directory answers, because RetryImmediately
                    // and BaseUrl must be set before the handler returns for the retry to use
                    // them.
                    var updated = DirectoryClient.Instance.UpdateBinding(secureMessagingClient.Account).GetAwaiter().GetResult();
                    // On success the client is re-pointed at the account's refreshed BaseUrl and
                    // the failed call is retried; otherwise the account is flagged blocked and the
                    // binding save is queued on the instance's Runner.
                    if (updated)
                    {
                        args.RetryImmediately = true;
                        secureMessagingClient.BaseUrl = new Uri(secureMessagingClient.Account.BaseUrl);
                    }
                    else
                    {
                        logger.Error($"Portal is suspended/blocked/expired. {secureMessagingClient.Account.PortalGuid}.");
                        secureMessagingClient.Account.IsBlocked = true;
                        CurrentInstance.Runner.Run(SecureAccountBinding.Save);
                    }
                }
            };

            // Registers the "doNotReplyEmail" key so its value is copied into the settings
            // object's DoNotReplyEmail property.
            TempVps6SettingsHack.AddMapping("doNotReplyEmail", (o, s) => o.DoNotReplyEmail = s.Value);
            
            // Only service settings responses are post-processed; other requests pass through
            // untouched, and a null args skips the check.
            SecureMessagingClient.AfterExecuteStatic = async (client, args) =>
            {

                if (args?.Request is SecureMessaging.Messaging.API.ServiceModel.Services.GetServiceSettings)
                {
                    await TempVps6SettingsHack.AddAdditionalSettingsIfOlderVps(client, args);
                }
            };

            // Null-conditional so sessions created before the current instance or its SentSync
            // exists are simply not forwarded.
            Sessions.SessionCreated += (s, e) => CurrentInstance?.SentSync?.AddSession(e.Session);

            // Logging is configured here, so the log calls above this line depend on whatever
            // configuration was in effect before.
            SetLogConfiguration(NLog.LogLevel.Info);

            logger.Info("CLog works!");



            // Runs before InitializeComponent so the components created there are built after the
            // language is set.
            var cultureSetter = new PreStartupLanguageSetter();

            cultureSetter.SetLanguage();

            LoadStopwatch.Restart();

            PerformanceLogging andrewsLog = new PerformanceLogging();

            // Timed separately so designer initialization shows up as its own performance entry.
            InitializeComponent();

            andrewsLog.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = nameof(InitializeComponent),
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });

            // Reset after InitializeComponent, so the version starts empty and automation
            // configuration is not pending.
            _sADXVersion = string.Empty;
            _bAutomationSessionNeedsConfiguration = false;

            CMailItemEvents.BeforeMailItemDetach += (s, e) =>
                                                    {
                                                        var mailEvents = s as CMailItemEvents;

                                                        // Items without a message GUID are ignored; a
                                                        // non-empty value must parse as a GUID or Guid.Parse
                                                        // throws inside the event.
                                                        if (string.IsNullOrEmpty(mailEvents.MessageGuid))
                                                        {
                                                            return;
                                                        }

                                                        var guid = Guid.Parse(mailEvents.MessageGuid);

                                                        string searchKey = null;

                                                        var model = SecureMessageViewModel.All.FirstOrDefault(m => m.OutlookId == searchKey);

                                                        var inpectorMail = mailEvents is CInspectorMailItemEventHandler;
                                                        var debug = inpectorMail && COlState.majorOlVersion == 14;

                                                    };
            // Cleared before scheduling so the first periodic run does not treat the check as
            // already done today.
            dailyCheck.checkedToday = default;
            int nbMinsFirstInterval = 1;
            int nbMinsSecondInterval = 120;

            // The check is scheduled with a 1-minute first interval and a 120-minute second
            // interval.
            PeriodicAsync(dailyCheck.RunAsync, TimeSpan.FromMinutes(nbMinsFirstInterval), TimeSpan.FromMinutes(nbMinsSecondInterval));

            // This entry covers the whole constructor, timed from the log object created at its
            // start.
            andrewsLog1.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        /// <summary>
        /// Completes pending automation configuration at most once: the flag is cleared before the
        /// attempt, so a failure or exception is not retried on later calls.
        /// </summary>
        public void InitializeSessionIfNotReady()
        {
            var andrewsLog = new PerformanceLogging();
            try
            {
                COlState.DisableSecWarning();
                // Only this branch calls InitializeConfig; when the flag is false the method just
                // toggles the security warning off and on.
                if (automationSessionNeedsConfiguration)
                {
                    automationSessionNeedsConfiguration = false;

                    logger.Info("olfrmInspectorDS_ADXBeforeFormShow :: Need to complete automation session configuration");

                    try
                    {
                        var success = InitializeConfig();
                        // A false result returns early; the finally block still re-enables the
                        // warning, but no performance entry is written.
                        if (!success) return;
                    }
                    catch (Exception ex)
                    {
                        // Configuration exceptions are logged at Info and swallowed, so the caller
                        // proceeds.
                        logger.Info(ex, "olfrmInspectorDS_ADXBeforeFormShow");
                    }
                }
            }
            finally
            {
                // In finally so the warning is restored on every path: early return, exception or
                // normal completion.
                COlState.EnableSecWarning();
            }
            // Reached only on normal completion or after a caught exception, not after the early
            // return above.
            andrewsLog.WriteLog(new MethodsPerformanceLogModel
            {
                MethodName = MethodBase.GetCurrentMethod().Name,
                MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName,
            });
        }

        internal void DisableSecWarning()
        {
        }

        internal void EnableSecWarning()
        {
        }

        /// <summary>
        /// Static, so it is shared by all module instances and the BeforeCommandExecute hook in the
        /// constructor.
        /// </summary>
        public static bool IsUiReady { get; set; }

        private readonly PenIconCollection _penIcons = new PenIconCollection();

        /// <summary>
        /// Get the Outlook guid
        /// </summary>
        public Guid OutlookAddinSessionGuid => _outlookSessionGuid.Value;
        private readonly Implementation.Messages.RetrievedMessageCollection retrievedMessages = new Implementation.Messages.RetrievedMessageCollection();

        /// <summary>
        /// Lazy, so the GUID is generated on first access and then fixed for this instance's
        /// lifetime.
        /// </summary>
        private Lazy<Guid> _outlookSessionGuid = new Lazy<Guid>(() => Guid.NewGuid());

        private bool canConnect = true;

        private CancellationTokenSource shutdownTokenSource = new CancellationTokenSource();
        internal CSentItemsEventCache sentItemsEvents = new CSentItemsEventCache();
        private Queue<InvokedMethodInformation> invokeQueue = new Queue<InvokedMethodInformation>();
        /// <summary>
        /// Each colour array is a fixed table of Color.FromArgb entries used as a palette.
        /// </summary>
        private Color[] BlueColors = new[] { Color.FromArgb(220, 235, 254), Color.FromArgb(218, 234, 253), Color.FromArgb(216, 233, 253), Color.FromArgb(215, 232, 253), Color.FromArgb(213, 231, 253), Color.FromArgb(211, 230, 253), Color.FromArgb(211, 230, 253), Color.FromArgb(209, 229, 252), Color.FromArgb(208, 228, 252), Color.FromArgb(206, 227, 252), Color.FromArgb(204, 226, 252), Color.FromArgb(203, 225, 252), Color.FromArgb(202, 225, 252), Color.FromArgb(196, 219, 249), Color.FromArgb(189, 214, 247), Color.FromArgb(182, 209, 245), Color.FromArgb(176, 204, 242), Color.FromArgb(169, 199, 240), Color.FromArgb(162, 194, 238), Color.FromArgb(156, 189, 235), Color.FromArgb(149, 184, 233), Color.FromArgb(142, 179, 231), Color.FromArgb(136, 174, 228), Color.FromArgb(129, 169, 226), Color.FromArgb(123, 164, 224) };
        private Color[] GreenColors = new[] { Color.FromArgb(241, 245, 217), Color.FromArgb(237, 242, 212), Color.FromArgb(234, 240, 207), Color.FromArgb(230, 237, 202), Color.FromArgb(227, 235, 197), Color.FromArgb(223, 232, 192), Color.FromArgb(220, 230, 187), Color.FromArgb(216, 227, 182), Color.FromArgb(213, 225, 177), Color.FromArgb(209, 222, 172), Color.FromArgb(206, 220, 167), Color.FromArgb(206, 220, 167), Color.FromArgb(203, 218, 165), Color.FromArgb(201, 216, 163), Color.FromArgb(199, 214, 161), Color.FromArgb(197, 212, 159), Color.FromArgb(195, 210, 157), Color.FromArgb(193, 208, 155), Color.FromArgb(191, 206, 153), Color.FromArgb(189, 204, 151), Color.FromArgb(187, 202, 149), Color.FromArgb(185, 200, 147), Color.FromArgb(183, 198, 145), Color.FromArgb(181, 196, 143), Color.FromArgb(181, 196, 143) };
        private Color[] SilverColors = new[] { Color.FromArgb(242, 242, 249), Color.FromArgb(240, 240, 248), Color.FromArgb(238, 239, 246), Color.FromArgb(237, 237, 245), Color.FromArgb(235, 235, 244), Color.FromArgb(233, 234, 242), Color.FromArgb(231, 232, 241), Color.FromArgb(230, 230, 240), Color.FromArgb(228, 229, 238), Color.FromArgb(226, 227, 237), Color.FromArgb(225, 226, 236), Color.FromArgb(225, 226, 236), Color.FromArgb(218, 219, 231), Color.FromArgb(212, 212, 226), Color.FromArgb(205, 205, 221), Color.FromArgb(199, 199, 216), Color.FromArgb(192, 192, 211), Color.FromArgb(186, 185, 206), Color.FromArgb(179, 178, 201), Color.FromArgb(173, 172, 196), Color.FromArgb(166, 165, 191), Color.FromArgb(160, 158, 186), Color.FromArgb(153, 151, 181), Color.FromArgb(147, 145, 176), Color.FromArgb(147, 145, 176) };
        private ImageList NewButtonIcons = new ImageList();
        private ImageList MfaIconList = new ImageList();
        private ImageList FolderIconList = new ImageList();
        private ShareSecureFileCommand shareFileCommand = new ShareSecureFileCommand(null);
        private ShareFolderCommand shareFolderCommand = new ShareFolderCommand(null);
        private SendDocumentForApprovalCommand sendDocsCommand = new SendDocumentForApprovalCommand(null);
        private NewCommand newCommand = new NewCommand();
        public SessionManager Sessions { get; private set; }

        public event EventHandler<EventArgs> UserInteraction;

        /// <summary>
        /// Logs the pane exception together with the Add-in Express log; a failure while reading
        /// that log is reported on its own line so the original error still gets logged.
        /// </summary>
        private void adxolfrmPanes_OnError(object sender, AddinExpress.OL.ErrorEventArgs args)
        {
            logger.Error(args.Exception, "Uncaught exception.");

            try
            {
                logger.Info("AddinExpress.OL.Log.GetMessages():\r\n\r\n" + AddinExpress.OL.Log.GetMessages());
            }
            catch (Exception)
            {
                logger.Info("AddinExpress.OL.Log.GetMessages() failed.");
            }

            // Marks the error handled after logging, whether or not the library log could be read.
            args.Handled = true;
        }

        /// <summary>
        /// Prefers the inner exception when present, since it carries the underlying error;
        /// otherwise logs the outer one, which may be null.
        /// </summary>
        private void AddinModule_OnError(ADXErrorEventArgs e)
        {
            if (e.ADXError != null && e.ADXError.InnerException != null)
            {
                logger.Error(e.ADXError.InnerException, "AddinModule_OnError::Global Unhandled Error");
            }
            else
            {
                logger.Error(e.ADXError, "AddinModule_OnError::Global Unhandled Error");
            }
            // Every module error is marked handled after logging, regardless of which branch
            // logged it.
            e.Handled = true;
        }

        private void adxolfrmPanes_ADXBeforeFormInstanceCreate(object sender, AddinExpress.OL.BeforeFormInstanceCreateEventArgs args)
        {
            logger.Info("adxolfrmPanes_ADXBeforeFormInstanceCreate :: Called");
        }
    }
}
