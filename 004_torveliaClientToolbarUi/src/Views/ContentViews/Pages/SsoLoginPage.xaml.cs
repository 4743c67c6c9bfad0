/*
 * Runs sign-on in an embedded EO.WebBrowser view and raises LogInComplete once a session token is
 * found. Setting IdProxyUrl on the view model navigates the view. Credentials are taken from two
 * places: response cookies as headers arrive, and the page text after loading, read as JSON. Each
 * success raises the event with the same view model, so the event can fire more than once.
 */
using System;
using System.Windows.Controls;
using Newtonsoft.Json;
using NLog;
using EO.WebBrowser;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Utilities;
using torvelia.Client.ToolbarUi.ViewModels;
using Newtonsoft.Json.Linq;
using EO.WebEngine;
using System.Text.RegularExpressions;

namespace torvelia.Client.ToolbarUi.Views.ContentViews.Pages {
    /// <summary>
    /// Interaction logic for SsoLoginPage.xaml
    /// </summary>
    public partial class SsoLoginPage : UserControl {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public SsoLoginViewModel ViewModel { get; private set; }

        public event EventHandler<SsoLogInCompleteEventArgs> LogInComplete;

        public SsoLoginPage() {
            BrowserUtil.AddLicenseAndInitialize();
            ViewModel = new SsoLoginViewModel();
            // React is wired after InitializeComponent because its callback writes to webView,
            // which InitializeComponent creates.
            InitializeComponent();

            ViewModel.React(() => ViewModel.IdProxyUrl, () => {
                // An empty or null URL is ignored, and the current page stays.
                if (string.IsNullOrEmpty(ViewModel.IdProxyUrl)) return;
                webView.Url = ViewModel.IdProxyUrl;
            });
        }

        private void WebView_OnLoadCompleted(object sender, LoadCompletedEventArgs e) {
            var source = webView.GetText();
            // A non-200 status is only logged; the body is still checked below.
            if (e.HttpStatusCode != 200) {
                logger.Error("Auth-UI page failed to load or has an error. Displaying error page.");
            }

            if (source.Contains("\"data\"")) {
                try {
                    // The body must be JSON whose data field is a string of further JSON, e.g.
                    // {"data":"{\"SessionToken\":\"t\",\"AuthKey\":\"k\"}"}. Any parse or cast
                    // failure is logged, and no event is raised.
                    var inter = JObject.Parse(source);
                    var dataString = (string)inter["data"];
                    var realData = JObject.Parse(dataString);
                    ViewModel.SessionToken = (string)realData["SessionToken"];
                    ViewModel.AuthKey = (string)realData["AuthKey"];
                    LogInComplete.RaiseEvent(this, new SsoLogInCompleteEventArgs(ViewModel));
                }
                catch (Exception ex) {
                    logger.Error(ex, "Not able to parse response.");
                }
            }
        }

        private void WebView_OnAfterReceiveHeaders(object sender, ResponseEventArgs e) {
            logger.Info($"Auth-UI navigated to {e.Request.Url}");
            // The view is hidden each time headers arrive, whether or not a token is found.
            ViewModel.IsVisible = false;

            for (var i = 0; i < e.Response.Cookies.Count; i++) {
                var cookie = e.Response.Cookies[i];
                logger.Info($"cookie {i}");
                var value = cookie.Value;
                // Each cookie is read in turn.

                var match = Regex.Match(value, @"""SessionToken"":""([^""]+)""", RegexOptions.IgnoreCase);
                // Matching is case-insensitive, so a cookie value containing "sessiontoken":"abc"
                // yields abc.
                if (match.Success) {
                    ViewModel.SessionToken = match.Groups[1].Value;
                }
                else {
                    // A cookie lacking a SessionToken is skipped, and the scan moves on to later
                    // cookies.
                    continue;
                }

                // AuthKey and Username are optional; when either is absent, the earlier value on
                // the view model stays.
                match = Regex.Match(value, @"""AuthKey"":""([^""]+)""", RegexOptions.IgnoreCase);
                if (match.Success) {
                    ViewModel.AuthKey = match.Groups[1].Value;
                }

                match = Regex.Match(value, @"""Username"":""([^""]+)""", RegexOptions.IgnoreCase);
                if (match.Success) {
                    ViewModel.EmailAddress = match.Groups[1].Value;
                }
                // The event is raised once per cookie that carries a SessionToken, so several such
                // cookies raise several events.
                LogInComplete.RaiseEvent(this, new SsoLogInCompleteEventArgs(ViewModel));
            }
        }
    }
} 
