/*
 * Serves a local HTTP endpoint for tests: the constructor picks a free loopback port, starts an
 * HttpListener on it and runs Serve on a background task. Serve takes one request at a time,
 * records it in Calls, asks the handler for an Answer and writes that body back as JSON. Dispose
 * stops the listener, which ends the Serve loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Security.Tests
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 that answers each request with what the test's handler
    /// returns, and keeps the requests it got.
    /// </summary>
    public sealed class LoopbackService : IDisposable
    {
        public class Call
        {
            public string Method;
            public string PathAndQuery;
            public string SessionToken;
            public string Body;
        }

        public class Answer
        {
            public string Body = "{}";
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Func<Call, Answer> handler;

        /// <summary>
        /// Written from the Serve task under a lock on this list, so test code reading it while
        /// requests arrive can lock the same list.
        /// </summary>
        public List<Call> Calls { get; } = new List<Call>();
        public string Url { get; }

        public LoopbackService(Func<Call, Answer> handler)
        {
            this.handler = handler;
            // Port 0 lets the OS choose a free port, which is read back and released so the
            // HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose stops the listener, the pending wait throws and the catch ends the
                // Serve task instead of looping.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var call = new Call
                {
                    Method = context.Request.HttpMethod,
                    PathAndQuery = context.Request.Url.PathAndQuery,
                    SessionToken = context.Request.Headers["X-sm-session-token"],
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                };
                // The call is recorded before the handler runs, so a handler that inspects Calls
                // already sees the current request.
                lock (Calls) Calls.Add(call);
                var answer = handler(call);
                var bytes = Encoding.UTF8.GetBytes(answer.Body);
                context.Response.ContentType = "application/json";
                // The length is set from the UTF-8 byte count, not the string length, so non-ASCII
                // bodies are sized correctly.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public static Answer Json(string body) => new Answer { Body = body };

        /// <summary>
        /// Builds a ResponseStatus error body with the given code, a fixed message and an empty
        /// Errors list.
        /// </summary>
        public static Answer Error(string code) => Json("{\"ResponseStatus\":{\"ErrorCode\":\"" + code + "\",\"Message\":\"m\",\"Errors\":[]}}");

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
