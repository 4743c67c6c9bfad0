/*
 * Hosts an EO Chromium WebView in a modal WPF window to preview a document served by a web app and
 * optionally sign it. ShowModal prepares the browser engine, builds the window title, wires the
 * WebView and shows the dialog. Its using block then destroys the view through Dispose. After each
 * page load, C# callbacks are registered as JavaScript extension functions and subscribed to the
 * page's App.vent events. A refresh event triggers a one-time read of the app's capabilities,
 * close events close the window, and a signed event calls the caller's callback. The Info field,
 * filled once per form, is the state shared between these callbacks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using torvelia.Client.ToolbarUi.Utilities;
using EO.WebEngine;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Newtonsoft.Json;
using torvelia.Client.ToolbarUi.Resources;

namespace torvelia.Client.ToolbarUi.Dialogs.WPF
{
    /// <summary>
    /// Interaction logic for ReviewAndSignForm.xaml
    /// </summary>
    public partial class ReviewAndSignForm : Window, IDisposable
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Caller's callback for a completed e-signature. ShowModal clears it after the dialog
        /// returns, so any later esigSigned event no longer reaches the caller.
        /// </summary>
        private System.Action NotifyEsigSigned;

        /// <summary>
        /// Stays null until the first refresh event has read the web app's capabilities. The null
        /// check on it makes that read and the close-event setup run once per form.
        /// </summary>
        private Capabilities Info = null;

        public ReviewAndSignForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows advanced browser form to previow the document.
        /// </summary>
        public static void ShowModal(string url, string sessionID, string docName, bool? isSigned, Action onEsigSigned = null)
        {
            BrowserUtil.AddLicenseAndInitialize();

            // Looks up the engine named by the session ID. ConfigureBrowser falls back to
            // Engine.Default if this yields null.
            var chromeEngine = EO.WebEngine.Engine.FromName(sessionID, true);
            logger.Info($"Chromium.Engine - name: '{chromeEngine.Name}' - id: {chromeEngine.ID} - cachePath: '{chromeEngine.CachePath}'");

            // The using block calls Dispose, which destroys the WebView after the dialog closes or
            // on the early return below.
            using (ReviewAndSignForm form = new ReviewAndSignForm())
            {
                form.NotifyEsigSigned = onEsigSigned;
                
                // When isSigned is false, the AndSign text is inserted between Preview and the
                // document name. When isSigned is true or null, only Preview and the name are
                // shown.
                form.Title = SecMsgResources.Instance[SecMsgAddinResourceKey.ESignature.PreviewForm.Preview] + " " +
                    (isSigned == false ? SecMsgResources.Instance[SecMsgAddinResourceKey.ESignature.PreviewForm.AndSign] + " " : "" ) +docName;
                // This loading text stays until LoadCompleted replaces it with the plain URL.
                form.Url.Text = SecMsgResources.Instance[SecMsgAddinResourceKey.Dialogs.Loading] + " " + url;

                logger.Info($"Chromium.ConfigureBrowser - sessionID: '{sessionID}' - document: '{docName}' -  url: '{url}'");

                if (!form.ConfigureBrowser(url, chromeEngine))
                {
                    return;
                }

                form.chromium.CertificateError += (object s, EO.WebBrowser.CertificateErrorEventArgs e) =>
                {
                    logger.Error($"Certificate error {e.ErrorCode}, {e.Url}");
                    // Only a certificate error with code -214 is allowed to continue loading;
                    // every other certificate error is only logged.
                    if ((int)e.ErrorCode == -214)
                    {
                        e.Continue();
                    }
                };

                form.SetOwnerToActiveWindow();
                form.ShowDialog();

                // Cleared here so that page events raised after the dialog returns find no
                // callback.
                form.NotifyEsigSigned = null;
            }
        }

        /// <summary>
        /// Created by ConfigureBrowser, then destroyed and set to null by Dispose.
        /// </summary>
        private EO.WebBrowser.WebView chromium;

        /// <summary>
        /// Run after the error message dialog in ErrorMessageHandler closes, and only if it has
        /// been set.
        /// </summary>
        private Action RestartAction { get; set; }

        // This method configures WebView.
        private bool ConfigureBrowser(string url, EO.WebEngine.Engine engine)
        {
            if (engine == null)
            {
                engine = EO.WebEngine.Engine.Default;
                logger.Info($"Chromium.Engine.Default - name: '{engine.Name}' - id: {engine.ID} - cachePath: '{engine.CachePath}'");
            }

            chromium = new EO.WebBrowser.WebView();
            chromium.Engine = engine;
            // Attaches the new view to the XAML host control so it is drawn inside this window.
            this.ChromiumControl.WebView = chromium;

            // Register event handler for the Closed event of the instance
            chromium.Closed += (object sender, EO.WebBrowser.WebViewClosedEventArgs args) =>
            {
                // Close the form when Chromium.WebView is closed:
                try
                {
                    // Setting DialogResult throws if the window was not shown modally or is
                    // already closing. The catch keeps a WebView close during teardown from
                    // raising an exception.
                    DialogResult = false;
                    this.Close();
                }
                catch (Exception) { }
            };
            // Runs on every completed load. It turns the URL bar green, then registers and
            // subscribes the extension functions that the page events call.
            chromium.LoadCompleted += (object sender, EO.WebBrowser.LoadCompletedEventArgs args) =>
            {
                this.Url.Text = url;
                this.Url.Background = Brushes.Green;
                this.Url.Foreground = Brushes.White;
                // Register C# method in the JavaScript context after page loaded:
                chromium.RegisterJSExtensionFunction("esigLoaded", (object o, EO.WebBrowser.JSExtInvokeArgs e) =>
                {
                    // Later refresh events skip all of this once Info has been filled.
                    if (Info == null)
                    {
                        var wv = (EO.WebBrowser.WebView)sender;
                        // The script calls run through the WebView's queue rather than directly
                        // inside the extension-function callback.
                        wv.QueueScriptCall(() =>
                        {
                            // This expects the page to define a global Version object and
                            // App.singleMode. For example, it could return
                            // {"Version":{"VERSION":"2.1",...},"SingleMode":null}.
                            var infoStr = (string)wv.EvalScript("JSON.stringify({'Version' : Version, 'SingleMode' : App.singleMode});");
                            var template = new { Version = new { VERSION = "", DATE = "", time = "" }, SingleMode = new Capabilities.SingleModeInfo() };
                            var tmpDeserialized = JsonConvert.DeserializeAnonymousType(infoStr, template);
                            // Version.VERSION becomes Info.Version and Version.time becomes
                            // Deployed; DATE is read but not kept.
                            Info = new Capabilities() { Version = tmpDeserialized.Version.VERSION, Deployed = tmpDeserialized.Version.time, SingleMode = tmpDeserialized.SingleMode };
                            logger.Info("Webapp Info: " + JsonConvert.SerializeObject(Info));

                            this.Url.Background = Brushes.DarkGray;
                            this.Url.Foreground = Brushes.WhiteSmoke;
                            // A 100-character URL is cut to its first 80 characters. Every URL
                            // then gets "... [" plus the version and "]", and "[sm]" is added when
                            // single mode info exists.
                            this.Url.Text = (url.Length > 80 ? url.Substring(0, 80) : url) + "... [" + Info.Version + "]" + (Info.SingleMode != null ? "[sm]" : "");

                            // need setup events for preview bar
                            wv.RegisterJSExtensionFunction("esigClosed", this.Chrome_CloseBrowserEvent);
                            // All three page close events are routed to the same handler, so any
                            // one of them closes the window.
                            wv.EvalScript("App.vent.on('pdfviewer:close:button:clicked', esigClosed);");

                            wv.RegisterJSExtensionFunction("esigClosed2", this.Chrome_CloseBrowserEvent);
                            wv.EvalScript("App.vent.on('pdfviewer:close', esigClosed2);");

                            wv.RegisterJSExtensionFunction("esigClosed3", this.Chrome_CloseBrowserEvent);
                            wv.EvalScript("App.vent.on('pdfviewer:completed:esign:closed', esigClosed3);");

                            // Clicks the page's full-preview button unless Info reports
                            // IsSingleModeHideDS.
                            if (!Info.IsSingleModeHideDS)
                                wv.EvalScript("document.getElementById('full-preview-button').click()");
                        });
                    }
                });
                // The capability read does not run right away; it waits until the page raises
                // pdfviewer:refresh.
                chromium.EvalScript("App.vent.on('pdfviewer:refresh', esigLoaded);");

                chromium.RegisterJSExtensionFunction("esigSigned", (object o, EO.WebBrowser.JSExtInvokeArgs e) =>
                {
                    // The null-conditional makes a signed event harmless when the caller passed no
                    // callback.
                    NotifyEsigSigned?.Invoke();
                });
                chromium.EvalScript("App.vent.on('esignature:signed', esigSigned);");
            };
            chromium.LoadFailed += (object sender, EO.WebBrowser.LoadFailedEventArgs args) =>
            {
                logger.Error($"Cannot load Webapp from URL '{url}'. Error Code '{args.ErrorCode}'; Message '{args.ErrorMessage}'");
                // A failed load is logged and closes the window with result false.
                ResetAndClose();
            };
            // Setting Url starts navigation. It comes after every handler is attached, so
            // LoadCompleted and LoadFailed cannot be missed.
            chromium.Url = url;
            return true;

        }

        private void ErrorMessageHandler(object sender1, EO.WebBrowser.JSExtInvokeArgs e)
        {
            logger.Info($"Chromium browser Error Message event called from Webapp. Method: {e.FunctionName}; Arguments count: {((object[])e.Arguments).Length}; Value: {e.ReturnValue}");

            // Only the first JavaScript argument is read, and only when it is a real JS object.
            EO.WebBrowser.JSRealObject customObject = ((object[])e.Arguments).FirstOrDefault() as EO.WebBrowser.JSRealObject;
            if (customObject != null)
            {
                string[] properties = customObject.GetPropertyNames();
                // A message form is shown only when the object has both a title and a message
                // property.
                if (properties.Contains("title") && properties.Contains("message"))
                {
                    var window = new MessageForm();
                    var vm = new Message()
                    {
                        Body = customObject["message"] as string,
                        Title = customObject["title"] as string,
                        IsCancelVisible = false,
                        ConfirmButtonText = SecMsgResources.Instance[SecMsgResourceKey.View.OK]
                    };
                    window.DataContext = vm;

                    // This form closes before the message dialog is shown modally, and
                    // RestartAction runs only after the user dismisses that dialog.
                    ResetAndClose();
                    window.ShowDialog();
                    if (RestartAction != null)
                    {
                        RestartAction();
                    }
                }

                foreach (var key in properties)
                {
                    var value = customObject[key];
                }
            }
        }

        /// <summary>
        /// Shared handler for every page close event subscribed in ConfigureBrowser.
        /// </summary>
        private void Chrome_CloseBrowserEvent(object sender, EO.WebBrowser.JSExtInvokeArgs e)
        {
            logger.Info($"Chromium browser Close event called from Webapp. Method: {e.FunctionName}; Arguments count: {((object[])e.Arguments).Length}; Value: {e.ReturnValue}");

            ResetAndClose();
        }

        private void ResetAndClose()
        {
            // Setting DialogResult on the modal window closes it with false, and ShowModal's
            // ShowDialog then returns.
            DialogResult = false;
            this.Close();
        }

        public void Dispose()
        {
            // Setting the field to null after Destroy makes a second Dispose call do nothing.
            if (chromium != null)
            {
                chromium.Destroy();
                chromium = null;
            }
        }
    }
}
