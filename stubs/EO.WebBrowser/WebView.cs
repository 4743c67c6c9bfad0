// Stand-in for EO.WebBrowser.WebView (the EO browser's view of one page), which no registry here
// serves. Only the members the add-in and the UI library call. A browser is not rebuilt here: the
// view keeps its URL but loads nothing, so it raises none of its events, runs no script
// (EvalScript returns null, a registered function is never called) and has no page text or DOM
// elements.
using System;
using EO.WebBrowser.DOM;
using EO.WebEngine;

namespace EO.WebBrowser
{
    public delegate void LoadCompletedEventHandler(object sender, LoadCompletedEventArgs e);

    public delegate void LoadFailedEventHandler(object sender, LoadFailedEventArgs e);

    public delegate void ConsoleMessageEventHandler(object sender, ConsoleMessageEventArgs e);

    public delegate void CertificateErrorEventHandler(object sender, CertificateErrorEventArgs e);

    public delegate void NewWindowEventHandler(object sender, NewWindowEventArgs e);

    public delegate void WebViewClosedEventHandler(object sender, WebViewClosedEventArgs e);

    public delegate void RequestPermissionEventHandler(object sender, RequestPermissionEventArgs e);

    public delegate void ResponseEventHandler(object sender, ResponseEventArgs e);

    public delegate void JSExtInvokeHandler(object sender, JSExtInvokeArgs e);

    public class WebView
    {
        private Engine engine;

        public event LoadCompletedEventHandler LoadCompleted;

        public event LoadFailedEventHandler LoadFailed;

        public event ConsoleMessageEventHandler ConsoleMessage;

        public event CertificateErrorEventHandler CertificateError;

        public event NewWindowEventHandler NewWindow;

        public event WebViewClosedEventHandler Closed;

        public event RequestPermissionEventHandler RequestPermissions;

        public event ResponseEventHandler AfterReceiveHeaders;

        /// <summary>
        /// The default engine until one is set.
        /// </summary>
        public Engine Engine
        {
            get { return engine ?? Engine.Default; }
            set { engine = value; }
        }

        /// <summary>
        /// Kept as set; nothing is loaded from it.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Keeps the URL; the returned navigation has already ended, as nothing is loaded.
        /// </summary>
        public NavigationTask LoadUrl(string url)
        {
            Url = url;
            return new NavigationTask(url);
        }

        public object EvalScript(string script)
        {
            return null;
        }

        /// <summary>
        /// Runs the call at once, on the caller's thread.
        /// </summary>
        public void QueueScriptCall(Action action)
        {
            action();
        }

        public void RegisterJSExtensionFunction(string name, JSExtInvokeHandler handler)
        {
        }

        public string GetText()
        {
            return string.Empty;
        }

        public DOMWindow GetDOMWindow()
        {
            return new DOMWindow();
        }

        public void Destroy()
        {
        }
    }

    /// <summary>
    /// A navigation started by LoadUrl.
    /// </summary>
    public class NavigationTask
    {
        public NavigationTask(string url)
        {
            Url = url;
        }

        public string Url { get; }

        /// <summary>
        /// Returns at once: the stand-in loads nothing, so the navigation has already ended.
        /// </summary>
        public bool WaitOne()
        {
            return true;
        }
    }
}
