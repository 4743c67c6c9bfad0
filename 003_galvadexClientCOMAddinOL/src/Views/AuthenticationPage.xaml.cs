/*
 * Hosts an embedded EO web browser that runs a sign-in page and can cover it with a dialog panel
 * for blocked, error and retry states. The constructor wires the browser events. Start, UnBlock or
 * Navigate set the URL. Each completed load switches back to the browser panel, raises PageLoaded
 * after a short delay, and then inspects the page. An error on the page or a non-200 status opens
 * a dialog whose accept button reloads IdProxyUrl, while a JSON body with a "data" string is
 * parsed into the view model's credentials and announced through LogInComplete. A static count
 * shared by all pages lets the last page disposed stop the engine and delete its cookie file.
 */
using System;
using System.Diagnostics;

using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.Client.COMAddin.OL.Implementation.Utilities;
using galvadex.Client.COMAddin.OL.Implementation.Utilities.FeaturesPerformanceDataObjects;
using galvadex.Client.COMAddin.OL.ViewModels;
using galvadex.client.OL.OutlookToolbar.Wpf;
using EO.WebBrowser;
using EO.WebEngine;
using Newtonsoft.Json.Linq;
using NLog;
using SecMsg.ClientLib.Utilities;
using IO = System.IO;
using resources = torvelia.Client.ToolbarUi.Resources.SecMsgResources;
using resourceKey = torvelia.Client.ToolbarUi.Resources.SecMsgResourceKey;
using resourceKeyAddin = torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey;

namespace galvadex.Client.COMAddin.OL.Views
{
    /// <summary>
    /// Interaction logic for AuthenticationPage.xaml
    /// </summary>
    public partial class AuthenticationPage : UserControl, IDisposable
    {
        #region Fields and Properties

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private static long nextEngineId = 1;
        /// <summary>
        /// Shared by every instance: each constructor adds one and Dispose removes one, both
        /// through Interlocked.
        /// </summary>
        private static int InstanceCount = 0;
        /// <summary>
        /// Bit tested in the requested permission mask: a request of 17 gives 17 &amp; 16 = 16, so
        /// it is allowed, while requests without the bit are left unanswered.
        /// </summary>
        private const int FullscreenPermission = 16;
        /// <summary>
        /// The certificate error code for which loading continues; any other certificate error is
        /// only logged.
        /// </summary>
        private const int CertificateTransparencyRequiredErrorCode = -214;
        /// <summary>
        /// Stays CancellationToken.None when the parameterless constructor is used, so the dialogs
        /// and UnBlock then never cancel.
        /// </summary>
        private readonly CancellationToken token;
        private EO.WebBrowser.WebView webView;
        private EO.WebEngine.Engine webEngine;

        public AuthUiViewModel ViewModel
        {
            get => this.GetVm<AuthUiViewModel>();
            // The setter stores the model as DataContext; it is private, so only the constructor
            // assigns it.
            private set => DataContext = value;
        }
        /// <summary>
        /// Named logger that receives the page's console output and load failures, apart from the
        /// class logger.
        /// </summary>
        private readonly Logger consoleLogger;

        #endregion

        #region Methods.Public

        /// <summary>
        /// A plain delegate field rather than an event, so holders of a reference can also assign
        /// or invoke it; raised through ContinueInUI about 250 ms after each completed load.
        /// </summary>
        public EventHandler<EventArgs> PageLoaded;

        /// <summary>
        /// Raised once a credential response has been parsed into ViewModel; a handler can set
        /// IsCancelled to make the page clear those credentials again.
        /// </summary>
        public event EventHandler<LogInCompleteEventArgs> LogInComplete;


        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationPage"/> class.
        /// </summary>
        public AuthenticationPage()
        {
            Interlocked.Increment(ref InstanceCount);
            consoleLogger = LogManager.GetLogger("EoConsoleLogger");
            this.ViewModel = new AuthUiViewModel();
            // Runs before InitializeComponent builds webControl, whose WebView the following lines
            // subscribe to.
            BrowserUtil.AddLicenseAndInitialize();
            this.InitializeComponent();

            webView = webControl.WebView;
            webView.LoadFailed += WebView_LoadFailed;
            webView.ConsoleMessage += WebView_ConsoleMessage;
            webView.RequestPermissions += (sender, args) =>
            {
                if (((int)args.Permissions & FullscreenPermission) != 0)
                {
                    args.Allow();
                }
            };
            // Every certificate error is logged; only CertificateTransparencyRequiredErrorCode is
            // told to continue, and any other error is left unanswered.
            webView.CertificateError += (s, e) =>
            {
                logger.Error(string.Format("Certificate error {0}, {1}", e.ErrorCode, e.Url));

                if ((int)e.ErrorCode == CertificateTransparencyRequiredErrorCode)
                {
                    e.Continue();
                }
            };

            // New windows are always refused here and their target handed to COlUtils.OpenBrowser;
            // a failure there is logged and not rethrown.
            webView.NewWindow += (sender, args) =>
            {
                // Open the URL outside in user's default browser.
                try
                {
                    args.Accepted = false;
                    COlUtils.OpenBrowser(args.TargetUrl, null);
                }
                catch(Exception e)
                {
                    logger.Error(e, $"User clicked on linke that opens in new window but it failed. Url: {args?.TargetUrl}.");
                }
            };

            webView.Closed += (s, e) =>
            {
                logger.Info($"WebView closing, reason: {e.Reason}.");
            };

            // Order per load: queue the switch to the browser panel, schedule PageLoaded, then
            // inspect the page, which may queue a dialog again.
            webView.LoadCompleted += (s, e) =>
            {
                AddinModule.CurrentInstance.Runner.Run(() => this.ShowBrowser());
                Task.Delay(TimeSpan.FromMilliseconds(250)).ContinueInUI(() =>
                {
                    this.PageLoaded?.Invoke(this, new EventArgs());
                });
                WebView_OnLoadCompleted(s, e);
            };
        }

        /// <summary>
        /// Only logs; the error dialog for a bad status comes from the load-completed path instead.
        /// </summary>
        private void WebView_LoadFailed(object sender, LoadFailedEventArgs e)
        {
            consoleLogger.Error($"Failed to load: {e.Url}.\r\n" +
            $"HTTP Status Code: {e.HttpStatusCode}\r\n" +
            $"Error Code: {e.ErrorCode}\r\n" +
            $"Error Message: {e.ErrorMessage}");
        }

        private void WebView_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            LogLevel logLevel;
            // Maps browser console severities onto NLog levels; any severity not listed is logged
            // at Trace.
            switch (e.Severity)
            {
                case ConsoleMessageSeverity.Debug:
                    logLevel = LogLevel.Debug;
                    break;
                case ConsoleMessageSeverity.Info:
                    logLevel = LogLevel.Info;
                    break;
                case ConsoleMessageSeverity.Warning:
                    logLevel = LogLevel.Warn;
                    break;
                case ConsoleMessageSeverity.Error:
                    logLevel = LogLevel.Error;
                    break;
                default:
                    logLevel = LogLevel.Trace;
                    break;
            }

            consoleLogger.Log(logLevel, $"{e.Source} - [{e.LineNumber}] / Type: {e.Type} : {e.Message}");
        }

        private void ShowBrowser()
        {
            // The two visibilities are always set opposite to each other, so exactly one of the
            // browser and the dialog shows.
            this.ViewModel.BrowserVisibility = Visibility.Visible;
            this.ViewModel.DialogVisibility = Visibility.Collapsed;
        }

        private void ShowDialog()
        {
            this.ViewModel.BrowserVisibility = Visibility.Collapsed;
            this.ViewModel.DialogVisibility = Visibility.Visible;
        }

        /// <summary>
        /// The token is used by UnBlock's task and by every dialog this page opens.
        /// </summary>
        public AuthenticationPage(CancellationToken token)
            : this()
        {
            this.token = token;
        }


        /// <summary>
        /// Show the form to enable user to let us ping the auth-server again.
        /// </summary>
        /// <param name="url">Url to navigate to after activation.</param>
        public void UnBlock(string url)
        {
            // Runs on the thread pool because ShowDialog blocks its worker until the user answers;
            // passing the token also keeps the task from starting if it is already cancelled.
            Task.Run(async () =>
                {
                    var continueToLogin = true;
                    // Accept only hides the dialog, leaving continueToLogin true; the secondary
                    // button clears the flag first and then hides, so the choice is known once the
                    // await returns.
                    await ShowDialog((dvm, action) =>
                    {
                        dvm.Title = resources.Instance[resourceKeyAddin.Message.Blocked.Title];
                        dvm.Message = resources.Instance[resourceKeyAddin.Message.Blocked.Body];
                        dvm.AcceptCaption = resources.Instance[resourceKeyAddin.PelleMex.UnblockActivation];
                        dvm.AcceptVisibility = Visibility.Visible;
                        dvm.AcceptCommand = new SimpleCommand(action);
                        dvm.SecondaryVisibility = Visibility.Visible;
                        dvm.SecondaryCommand = new SimpleCommand(() =>
                        {
                            continueToLogin = false;
                            action.Invoke();
                        });
                        dvm.SecondaryCaption = resources.Instance[resourceKey.Login.CANCEL];
                        dvm.TertiaryVisibility = Visibility.Collapsed;
                    }, this.token);

                    // Checked after the dialog closes, so a cancellation that arrives while the
                    // user is deciding ends the task before it navigates or closes.
                    this.token.ThrowIfCancellationRequested();

                    if (continueToLogin)
                    {
                        // Reopens the sign-in URL with the close button shown; Start sets control
                        // properties, so it goes through the add-in's Runner like the other UI
                        // updates here.
                        await AddinModule.CurrentInstance.Runner.Run(() => this.Start(url, true));
                    }
                    else
                    {
                        // The user declined, so the view model's close command runs if one is set.
                        AddinModule.CurrentInstance.Runner.Run(() => this.ViewModel.CloseCommand?.Execute(null));
                    }
                },
                this.token);
        }

        /// <summary>
        /// The close button is only ever switched on here, never hidden; setting Url starts a load
        /// whose completion is handled by the LoadCompleted handler.
        /// </summary>
        public void Start(string url, bool showCloseButton)
        {
            if (showCloseButton)
            {
                ViewModel.CloseVisibility = Visibility.Visible;
            }

            logger.Info("Navigating to: " + url);
            webControl.WebView.Url = url;
        }

        /// <summary>
        /// Informs enduser and handles action taken.
        /// </summary>
        /// <param name="initiator">Configurater of the <see cref="DialogViewModel"/>.</param>
        /// <param name="token">Cancellation token.</param>
        public async Task ShowDialog(Action<DialogViewModel, Action> initiator, CancellationToken token)
        {
            // The initiator gets a fresh model and a hide action that shows the browser and
            // releases the wait; the returned task completes only after hide runs.
            await Task.Run(() =>
            {
                // The initiator must attach the hide action to some command, otherwise Wait below
                // never returns.
                var evt = new ManualResetEventSlim();

                var model = new DialogViewModel();
                // Runs on the worker thread before the model is bound, so it only configures the
                // model; binding and showing happen through the Runner.
                initiator.Invoke(model, () =>
                {
                    ShowBrowser();
                    evt.Set();
                });

                AddinModule.CurrentInstance.Runner.Run(() =>
                {
                    this.dialogPage.DataContext = model;
                    ShowDialog();
                });
                evt.Wait();
            });
        }

        private void WebView_OnLoadCompleted(object sender, LoadCompletedEventArgs e)
        {
            try
            {
                // Three outcomes: a 200 page with error fields opens an error dialog, a 200 page
                // without them gets a style rule injected, and any other status opens a retry
                // dialog and returns.
                if (e.HttpStatusCode == 200)
                {
                    var document = this.webView.GetDOMWindow().document;
                    var errorElement = document.getElementById("error");
                    var errorDescriptionElement = document.getElementById("error_description");

                    // Both hidden fields must be non-empty for the error dialog: error "x" with an
                    // empty description falls through to the else branch and gets the style
                    // injection instead.
                    if (!string.IsNullOrEmpty(errorElement?["value"] as string)
                        && !string.IsNullOrEmpty(errorDescriptionElement?["value"] as string))
                    {
                        var error = errorElement["value"] as string;
                        var errorDescription = errorDescriptionElement["value"] as string;

                        if (string.IsNullOrEmpty(error) == false)
                        {
                            logger.Info($"error is {error}. Description: '{errorDescription}'.");

                            // Not awaited, so execution goes on to the response parsing below
                            // while the dialog is open.
                            this.ShowDialog((model, hide) =>
                                {
                                    model.Title = resources.Instance[resourceKeyAddin.LogIn.Error.Title];
                                    model.Message = resources.Instance["*" + resourceKeyAddin.LogIn.Error.Body];
                                    model.AcceptCaption = resources.Instance[resourceKeyAddin.LogIn.Error.AcceptCaption];
                                    model.AcceptVisibility = Visibility.Visible;
                                    model.ErrorHeaderVisibility = Visibility.Visible;
                                    // Accept hides the dialog and reloads IdProxyUrl, restarting
                                    // the sign-in flow.
                                    model.AcceptCommand = new ActionCommand(() =>
                                        {
                                            hide.Invoke();
                                            this.webView.Url = this.ViewModel.IdProxyUrl;
                                        });
                                },
                                this.token);
                        }
                    }
                    else
                    {
                        // If the load was a success, hide the detailed link button for
                        // login flow issues
                        webView.EvalScript(@"
var sheet = (function() {
	// Create the <style> tag
	var style = document.createElement(""style"");

	// Add a media (and/or media query) here if you'd like!
	// style.setAttribute(""media"", ""screen"")
	// style.setAttribute(""media"", ""only screen and (max-width : 1024px)"")

	// WebKit hack :(
	style.appendChild(document.createTextNode(""""));

	// Add the <style> element to the page
	document.head.appendChild(style);

	return style.sheet;
})();
sheet.insertRule(""#liteButton { display: none; }"", 0);

");
                    }
                }
                else if (e.HttpStatusCode != 200)
                {
                    // A non-200 status skips credential parsing entirely because of the return
                    // below; the finally block still runs.
                    logger.Error($"Auth-UI page ({webControl?.WebView?.Url}) failed to load or has an error (Status={e.HttpStatusCode}). Displaying error page.");

                    // Read on the calling thread, before ShowDialog runs its initiator on a worker
                    // thread.
                    var trans = OutlookTransaction.GetCurrentTransaction();

                    this.ShowDialog((model, hide) =>
                        {
                            var text = resources.Instance["*" + resourceKey.InternetConnectionCheck.message];

                            if (trans != null)
                            {
                                // With no transaction the {penName} placeholder stays in the text;
                                // with a null name, string.Replace removes it.
                                text = text.Replace("{penName}", trans.Data.ViewModel?.PenInfo?.Name);
                            }

                            model.Message = text;
                            model.Title = resources.Instance[resourceKey.InternetConnectionCheck.title];
                            model.AcceptVisibility = Visibility.Visible;
                            model.AcceptCaption = resources.Instance[resourceKey.View.RETRY];
                            model.ErrorHeaderVisibility = Visibility.Visible;
                            model.AcceptCommand = new ActionCommand(() =>
                            {
                                hide.Invoke();
                                this.webView.Url = this.ViewModel.IdProxyUrl;
                            });
                        },
                        this.token);
                    return;
                }

                // Only reached for a 200 status; the substring test decides whether the body is
                // treated as a credential response at all.
                var text1 = webView.GetText();
                if (text1.Contains("\"data\""))
                {
                    try
                    {
                        dynamic dom = JObject.Parse(text1);
                        // The "data" property is itself a JSON string, so it is parsed a second
                        // time, e.g. {"data":"{\"Username\":\"u\",\"SessionToken\":\"t\"}"}; the
                        // ServiceGuid value becomes PortalGuid.
                        dynamic data = JObject.Parse((string)dom.data);
                        var userName = data.Username;
                        this.ViewModel.SessionToken = data.SessionToken;
                        this.ViewModel.AuthKey = data.AuthKey;
                        this.ViewModel.PortalGuid = data.ServiceGuid;
                        this.ViewModel.UserName = userName;

                        var r = new LogInCompleteEventArgs(ViewModel);
                        this.LogInComplete.RaiseEvent(this, r);

                        // A cancelled login clears the username, session token and auth key that
                        // were just set.
                        if (r.IsCancelled)
                        {
                            this.ViewModel.AuthKey = null;
                            this.ViewModel.UserName = null;
                            this.ViewModel.SessionToken = null;
                        }
                    }
                    catch (Exception e1)
                    {
                        // Parse errors of the body are caught here; the outer catch covers DOM
                        // access and the rest of the method.
                        logger.Error(e1, "Not able to parse response.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to parse response.");
            }
            finally
            {
                // Runs after every load, including the non-200 return: the stopwatch is stopped
                // each time and is reset only when a measurement is logged.
                try
                {
                    AddinModule.CurrentInstance.AuthUiStopwatch.Stop();
                    if (PerformanceTimesLogging.IsPerformanceTimeLogValid(AddinModule.CurrentInstance.AuthUiMeasurementLogged, AddinModule.CurrentInstance.AuthUIMeasurementCurrentLoggedTime, AddinModule.CurrentInstance.AuthUiStopwatch.Elapsed.ToString()))
                    {
                        AddinModule.CurrentInstance.AuthUIMeasurementCurrentLoggedTime = AddinModule.CurrentInstance.AuthUiStopwatch.Elapsed.ToString();

                        var performance = new FeatureLoadingAuthUIPerformanceDataObject
                        {
                            TimeTakenMs = AddinModule.CurrentInstance.AuthUiStopwatch.Elapsed.TotalMilliseconds,
                            ExtensionData = new AuthUIDetailsDataObject
                            {
                                LoadedInWindow = (COlState.isInspectorActive() ? WindowType.Inspector :
                                    WindowType.Explorer).ToString()
                            }
                        };

                        PerformanceLogger.Instance.LogPerformanceEventDetails(performance);
                        AddinModule.CurrentInstance.AuthUiMeasurementLogged = true;
                        AddinModule.CurrentInstance.AuthUiStopwatch.Reset();
                    }

                    // Clears the flag set just above, so it is false again by the time the next
                    // load reaches this check.
                    if (AddinModule.CurrentInstance.AuthUiMeasurementLogged)
                    {
                        AddinModule.CurrentInstance.AuthUiMeasurementLogged = false;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Unable to complete performance logging");
                }
            }
        }

        /// <summary>
        /// Every page disposes its view model, but only the page that brings InstanceCount to zero
        /// stops the engine and removes the cookie file.
        /// </summary>
        public void Dispose()
        {
            logger.Info("Clearing cookies.");

            this.ViewModel?.Dispose();
            // The lock keeps pages that are disposed at the same time from interleaving the engine
            // teardown.
            lock (logger)
            {
                if (Interlocked.Add(ref InstanceCount, -1) == 0)
                {
                    var e = webEngine ?? webView.Engine;
                    // The cache path is read before Stop so the cookie file can still be located
                    // afterwards.
                    var path = e.CachePath;
                    e?.Stop(false);

                    try
                    {
                        // Deletes the file named Cookies in the engine's cache folder; a failure,
                        // for example while the file is still held open, is only logged at Info.
                        System.IO.File.Delete(IO.Path.Combine(path, "Cookies"));
                    }
                    catch (Exception)
                    {
                        logger.Info(
                            "Couldn't delete cookies file. Maybe it's in use in another browser instance.");
                    }
                }
            }

            webEngine = null;
        }

        #endregion

        #region Methods.Private

        /// <summary>
        /// Waits on a pool thread so the caller's thread is not blocked, then logs the finished
        /// navigation.
        /// </summary>
        private async Task WaitForIt(NavigationTask nt)
        {
            await Task.Run(() => nt.WaitOne());
            logger.Info("Navigated to " + nt.Url);
        }

        public void Navigate(string url)
        {
            logger.Info("Navigating to " + url + ".");
            var ntt = webControl.WebView.LoadUrl(url);

            // Not awaited, so Navigate returns as soon as the load starts, and the log line
            // appears later.
            this.WaitForIt(ntt);
        }

        #endregion
    }
}
