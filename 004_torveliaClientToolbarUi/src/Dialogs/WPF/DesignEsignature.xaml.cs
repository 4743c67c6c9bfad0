/*
 * Opens a modal window that hosts an EO WebView loading the web app's signature-design page.
 * ShowModal initializes the browser library, takes an engine named by the account ID, builds the
 * window and calls ConfigureBrowser. ConfigureBrowser wires the load, failure and close handlers
 * before it starts navigation. When a load completes, a script reads the app's version and
 * single-mode data into Info, and the address bar shows them. A failed load or the browser closing
 * ends the dialog with a false result, and leaving the using block destroys the WebView through
 * Dispose.
 */
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.Utilities;
using EO.WebEngine;
using Newtonsoft.Json;
using NLog;
using System;
using System.Windows;
using System.Windows.Media;


namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    public partial class DesignEsignature : Window, IDisposable
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created in ConfigureBrowser and destroyed in Dispose, so it is null before configuration
        /// and after disposal.
        /// </summary>
        private EO.WebBrowser.WebView chromium;
        /// <summary>
        /// Refilled on each completed load from the page's Version and App.singleMode script
        /// values.
        /// </summary>
        private Capabilities Info;

        /// <summary>
        /// Constructor
        /// </summary>
        public DesignEsignature()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Shows the web app page for designing signatures in a modal window
        /// </summary>
        /// <param name="url">Web app URL</param>
        /// <param name="accountID">Account ID naming the browser engine</param>
        /// <param name="docName">Document Name</param>
        /// <param name="windowState">Initial window state</param>
        public static void ShowModal(string url, string accountID, string docName, WindowState windowState = WindowState.Normal)
        {
            // Has to run before the engine is requested on the next line.
            BrowserUtil.AddLicenseAndInitialize();
            var engine = EO.WebEngine.Engine.FromName(accountID, true);
            logger.Info(String.Format("Chromium.Engine [DesignEsig] - name: '{0}' - id: {1} - cachePath: '{2}'", engine.Name, engine.ID, engine.CachePath));

            // The using block calls Dispose once ShowDialog returns, so the WebView is destroyed
            // however the dialog ends.
            using (DesignEsignature mf = new DesignEsignature())
            {
                mf.Title = $"{SecMsgResources.Instance[SecMsgAddinResourceKey.ESignature.DesignSignatures]} - {docName}";
                // The address bar shows this loading text until LoadCompleted replaces it.
                mf.Url.Text = $"{SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.Loading]} {url}";
                logger.Info("Chromium.ConfigureBrowser - sessionID: '" + accountID + "' - document: '" + docName + "' -  url: '" + url + "'");
                bool sucess = mf.ConfigureBrowser(url, engine);
                if (!sucess) return;

                mf.chromium.CertificateError +=
                    (s, e) =>
                    {
                        logger.Error(String.Format("Certificate error {0}, {1}", e.ErrorCode, e.Url));
                    };
                mf.WindowState = windowState;
                // Blocks until the dialog is closed by one of the handlers or by the user.
                mf.ShowDialog();
            }
        }

        private bool ConfigureBrowser(string url, EO.WebEngine.Engine engine)
        {
            if (engine == null)
            {
                engine = EO.WebEngine.Engine.Default;
                logger.Info(String.Format("Chromium.Engine.Default - name: '{0}' - id: {1} - cachePath: '{2}'", engine.Name, engine.ID, engine.CachePath));
            }

            chromium = new EO.WebBrowser.WebView();
            chromium.Engine = engine;

            ChromiumControl.WebView = chromium;

            // When the browser itself closes, the dialog ends with a false result; any exception
            // from setting the result or closing is logged, not thrown.
            chromium.Closed += (sender, args) =>
            {
                try
                {
                    this.DialogResult = false;
                    this.Close();

                }
                catch (Exception ex)
                {
                    logger.Error("Chromium closed unexpectedly", ex);
                }
            };

            chromium.LoadCompleted += (sender, args) =>
            {
                Url.Text = url;
                Url.Background = Brushes.Green;
                Url.Foreground = Brushes.White;

                // The script runs in the page and returns one JSON string; the anonymous shape
                // below must use the page's own key names, VERSION, time and commit, for the
                // values to map.
                string res = (string)chromium.EvalScript("JSON.stringify({'Version' : Version, 'SingleMode' : App.singleMode});");
                var resultType = new { Version = new { VERSION = "", time = "", commit = "" }, SingleMode = new Capabilities.SingleModeInfo() };
                var versionInfo = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(res, resultType);

                Info = new Capabilities()
                {
                    Version = versionInfo.Version.VERSION,
                    Deployed = versionInfo.Version.time,
                    SingleMode = versionInfo.SingleMode
                };

                logger.Info("Webapp Info: " + Newtonsoft.Json.JsonConvert.SerializeObject(Info));

                Url.Background = Brushes.DarkGray;
                Url.Foreground = Brushes.WhiteSmoke;
                // The URL is cut to its first 80 characters and "... [version]" is always
                // appended: a 100-character URL with version 2.1 shows its first 80 characters
                // then "... [2.1]", plus "[sm]" when single-mode data came back.
                Url.Text = (url.Length > 80 ? url.Substring(0, 80) : url) + "... [" + Info.Version + "]" + (Info.SingleMode != null ? "[sm]" : "");
            };

            // A failed load is logged, and the dialog then ends with a false result.
            chromium.LoadFailed += (object sender, EO.WebBrowser.LoadFailedEventArgs args) =>
            {
                logger.Error(String.Format("Cannot load Webapp from URL '{0}'. Error Code '{1}'; Message '{2}'", url, args.ErrorCode, args.ErrorMessage));
                ResetAndClose();
            };
            // Setting Url starts navigation, so every handler above is in place before the first
            // event fires.
            chromium.Url = url;
            return true;
        }

        private void Chrome_CloseBrowserEvent(object sender, EO.WebBrowser.JSExtInvokeArgs e)
        {
            logger.Info(String.Format("Chromium browser Close event called from Webapp. Method: {0}; Arguments count: {1}; Value: {2}", e.FunctionName, e.Arguments.Length, e.ReturnValue));
            ResetAndClose();
        }


        /// <summary>
        /// Shared exit path. On a window shown with ShowDialog, setting DialogResult already closes
        /// it and makes ShowDialog return false.
        /// </summary>
        private void ResetAndClose()
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Destroys the WebView and clears the field, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            chromium?.Destroy();
            chromium = null;
        }
    }
}
