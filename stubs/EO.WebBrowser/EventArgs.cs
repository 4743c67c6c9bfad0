// Stand-in for the EO browser's event arguments and script values (EO.WebBrowser), which no
// registry here serves. Only the members the add-in and the UI library read. The stand-in view
// raises none of these events; the constructors take what a raiser would know.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace EO.WebBrowser
{
    public class LoadCompletedEventArgs : EventArgs
    {
        public LoadCompletedEventArgs(int httpStatusCode)
        {
            HttpStatusCode = httpStatusCode;
        }

        public int HttpStatusCode { get; }
    }

    public class LoadFailedEventArgs : EventArgs
    {
        public LoadFailedEventArgs(string url, int errorCode, string errorMessage, int httpStatusCode)
        {
            Url = url;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            HttpStatusCode = httpStatusCode;
        }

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
        public ConsoleMessageEventArgs(string source, int lineNumber, string type, ConsoleMessageSeverity severity, string message)
        {
            Source = source;
            LineNumber = lineNumber;
            Type = type;
            Severity = severity;
            Message = message;
        }

        public string Source { get; }

        public int LineNumber { get; }

        public string Type { get; }

        public ConsoleMessageSeverity Severity { get; }

        public string Message { get; }
    }

    public class CertificateErrorEventArgs : EventArgs
    {
        public CertificateErrorEventArgs(string url, int errorCode)
        {
            Url = url;
            ErrorCode = errorCode;
        }

        public string Url { get; }

        public int ErrorCode { get; }

        /// <summary>
        /// Set by Continue: the raiser goes on loading despite the error.
        /// </summary>
        internal bool Continued { get; private set; }

        public void Continue()
        {
            Continued = true;
        }
    }

    public class NewWindowEventArgs : EventArgs
    {
        public NewWindowEventArgs(string targetUrl)
        {
            TargetUrl = targetUrl;
        }

        public string TargetUrl { get; }

        public bool Accepted { get; set; }
    }

    public class WebViewClosedEventArgs : EventArgs
    {
        public WebViewClosedEventArgs(string reason)
        {
            Reason = reason;
        }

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
        public RequestPermissionEventArgs(WebPermissionFlags permissions)
        {
            Permissions = permissions;
        }

        public WebPermissionFlags Permissions { get; }

        /// <summary>
        /// Set by Allow: the raiser grants the permissions.
        /// </summary>
        internal bool Allowed { get; private set; }

        public void Allow()
        {
            Allowed = true;
        }
    }

    public class Request
    {
        public Request(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public class Response
    {
        public Response(CookieCollection cookies)
        {
            Cookies = cookies;
        }

        public CookieCollection Cookies { get; }
    }

    public class ResponseEventArgs : EventArgs
    {
        public ResponseEventArgs(Request request, Response response)
        {
            Request = request;
            Response = response;
        }

        public Request Request { get; }

        public Response Response { get; }
    }

    /// <summary>
    /// A call from the page's script to a function registered with RegisterJSExtensionFunction.
    /// </summary>
    public class JSExtInvokeArgs : EventArgs
    {
        public JSExtInvokeArgs(string functionName, object[] arguments)
        {
            FunctionName = functionName;
            Arguments = arguments;
        }

        public string FunctionName { get; }

        public object[] Arguments { get; }

        public object ReturnValue { get; set; }
    }

    /// <summary>
    /// A script object passed to C#, read by property name; a missing property reads as null.
    /// </summary>
    public class JSRealObject
    {
        private readonly Dictionary<string, object> properties;

        public JSRealObject(IDictionary<string, object> properties)
        {
            this.properties = new Dictionary<string, object>(properties);
        }

        public object this[string name]
        {
            get { return properties.TryGetValue(name, out var value) ? value : null; }
        }

        public string[] GetPropertyNames()
        {
            return properties.Keys.ToArray();
        }
    }
}
