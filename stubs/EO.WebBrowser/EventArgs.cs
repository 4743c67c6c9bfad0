// Stand-in for the EO browser's event arguments and script values (EO.WebBrowser), which no
// registry here serves. Only the members the add-in and the UI library read. The stand-in view
// raises none of these events and runs no script, so none of these is made: they declare no
// constructors, and what they hold keeps its default.
using System;
using System.Net;

namespace EO.WebBrowser
{
    public class LoadCompletedEventArgs : EventArgs
    {
        public int HttpStatusCode { get; }
    }

    public class LoadFailedEventArgs : EventArgs
    {
        public string Url { get; }

        public int ErrorCode { get; }

        public string ErrorMessage { get; }

        public int HttpStatusCode { get; }
    }

    public enum ConsoleMessageSeverity
    {
        Debug,
        Info,
        Warning,
        Error,
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public string Source { get; }

        public int LineNumber { get; }

        public string Type { get; }

        public ConsoleMessageSeverity Severity { get; }

        public string Message { get; }
    }

    public class CertificateErrorEventArgs : EventArgs
    {
        public string Url { get; }

        public int ErrorCode { get; }

        public void Continue()
        {
        }
    }

    public class NewWindowEventArgs : EventArgs
    {
        public string TargetUrl { get; }

        public bool Accepted { get; set; }
    }

    public class WebViewClosedEventArgs : EventArgs
    {
        public string Reason { get; }
    }

    /// <summary>
    /// The values are this stand-in's own; 16 is left free for the full-screen bit that the
    /// add-in tests by number.
    /// </summary>
    [Flags]
    public enum WebPermissionFlags
    {
        None = 0,
        ClipboardReadWrite = 1,
    }

    public class RequestPermissionEventArgs : EventArgs
    {
        public WebPermissionFlags Permissions { get; }

        public void Allow()
        {
        }
    }

    public class Request
    {
        public string Url { get; }
    }

    public class Response
    {
        public CookieCollection Cookies { get; }
    }

    public class ResponseEventArgs : EventArgs
    {
        public Request Request { get; }

        public Response Response { get; }
    }

    /// <summary>
    /// A call from the page's script to a function registered with RegisterJSExtensionFunction.
    /// </summary>
    public class JSExtInvokeArgs : EventArgs
    {
        public string FunctionName { get; }

        public object[] Arguments { get; }

        public object ReturnValue { get; }
    }

    /// <summary>
    /// A script object passed to C#, read by property name; as no script runs, it has none.
    /// </summary>
    public class JSRealObject
    {
        public object this[string name]
        {
            get { return null; }
        }

        public string[] GetPropertyNames()
        {
            return new string[0];
        }
    }
}
