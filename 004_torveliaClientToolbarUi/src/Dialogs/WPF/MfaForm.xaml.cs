/*
 * Window that opens the web app's MFA page in an embedded EO WebView, using a browser engine named
 * by the account key. The constructor takes the title, an optional icon and the page address from
 * the model. Start then initializes the browser library, configures the view and logs certificate
 * errors. The page stays hidden behind a loader until its load completes.
 */
using torvelia.Client.ToolbarUi.Utilities;
using EO.WebBrowser;
using NLog;
using System.Windows;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Logika interakcji dla klasy MfaForm.xaml
    /// </summary>
    public partial class MfaForm : Window
    {
        private EO.Wpf.WebView _chromium;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public MfaForm(MfaManagementModel mfaManagementModel)
        {
            this.InitializeComponent();

            this.Title = mfaManagementModel.DisplayName;

            // Without an icon in the model, the window keeps its default icon.
            if (mfaManagementModel.IconImage != null)
            {
                this.Icon = mfaManagementModel.IconImage;
            }
            this.Start(mfaManagementModel.getWebAppMfaUrl(), mfaManagementModel.AccountKeyName );

        }

        public void Start(string url, string accountKeyName)
        {
            // Has to run before an engine is requested.
            BrowserUtil.AddLicenseAndInitialize();

            var engine = EO.WebEngine.Engine.FromName(accountKeyName,true);        
            bool sucess = ConfigureBrowser(url, engine);
            if (!sucess) return;

            _chromium.CertificateError +=
                (s, e) =>
                {
                    MfaForm.Logger.Error(string.Format("Certificate error with EO browser: {0}", e));
                };
        }

        private bool ConfigureBrowser(string url, EO.WebEngine.Engine engine)
        {
            if (engine == null)
            {
                engine = EO.WebEngine.Engine.Default;
                MfaForm.Logger.Info(string.Format("Chromium.Engine.Default - name: '{0}' - id: {1} - cachePath: '{2}'", engine.Name, engine.ID, engine.CachePath));
            }

            // Created here and released through Dispose, which destroys it and clears the field.
            _chromium = new EO.Wpf.WebView();
            _chromium.Engine = engine;

            ChromiumControl.WebView = _chromium;

            // Grants a permission request only when it includes clipboard read/write; this handler
            // leaves every other request unanswered.
            _chromium.RequestPermissions += (sender, args) =>
            {
                // For security reason browser permissions should be processed separately for every request  
                if ((int)(args.Permissions & EO.WebBrowser.WebPermissionFlags.ClipboardReadWrite) != 0)
                {
                    args.Allow();
                }
            };

            _chromium.LoadCompleted += (sender2, args2) =>
            {
                // Once the page has loaded, the loader is hidden and the browser view is shown in
                // its place.
                ChromiumControl.InvalidateVisual();
                var webView = (EO.Wpf.WebView)sender2;
                Loader.Visibility = System.Windows.Visibility.Hidden;
                ChromiumControl.Visibility = System.Windows.Visibility.Visible;

                _chromium.LoadFailed += (object sender, EO.WebBrowser.LoadFailedEventArgs args) =>
                {
                    MfaForm.Logger.Error(string.Format("Cannot load Webapp from URL '{0}'. Error Code '{1}'; Message '{2}'", url, args.ErrorCode, args.ErrorMessage));
                };
            };

            _chromium.Url = url;
            return true;
        }

        public void Dispose()
        {
            _chromium?.Destroy();
            _chromium = null;
        }
    }
}
