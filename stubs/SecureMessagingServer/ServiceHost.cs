// Stand-in for the secure messaging service and its directory service: an HTTP server on
// 127.0.0.1 that answers the routes of the service's request classes (their [Route] attributes),
// reading each request as the client library writes it and answering in the same JSON.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceStack;

namespace SecureMessagingServer
{
    /// <summary>An error answer: the service's error code and message.</summary>
    public class ServiceError : Exception
    {
        public ServiceError(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }

    /// <summary>One request as a handler sees it.</summary>
    public class ServiceRequest
    {
        public object Dto;
        public HttpListenerRequest Http;
        public Session Session;
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        public string Header(string name) => Http.Headers[name];
    }

    /// <summary>
    /// Routes each request to the handler of its request class, found by verb and path among the
    /// [Route] attributes (literal segments before {placeholders}, with or without a trailing /).
    /// The request object is filled from the JSON body, then the query string, then the route.
    /// Every answer carries the API version and the settings versions of the portal and the user.
    /// </summary>
    public class ServiceHost : IDisposable
    {
        public const string MessageApiVersion = "6.5.0.0";

        class Route
        {
            public string Verb;
            public string[] Segments;
            public Type DtoType;
            public int Literals;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<Route> routes = new List<Route>();
        private readonly Dictionary<Type, Func<ServiceRequest, object>> handlers = new Dictionary<Type, Func<ServiceRequest, object>>();
        private readonly HashSet<Type> publicRequests = new HashSet<Type>();

        public ServiceHost(ServiceState state, int port)
        {
            State = state;
            Url = $"http://127.0.0.1:{port}/";
            state.BaseUrl = Url;
            state.ServiceSettings.WebAppLink = state.ServiceSettings.WebAppLink ?? Url;
            state.ServiceSettings.WebmailLink = state.ServiceSettings.WebmailLink ?? Url;
            listener.Prefixes.Add(Url);
        }

        public ServiceState State { get; private set; }
        public string Url { get; private set; }

        /// <summary>Answers requests of type T; a public one needs no session.</summary>
        public void Handle<T>(Func<ServiceRequest, object> handler, bool isPublic = false)
        {
            handlers[typeof(T)] = handler;
            if (isPublic)
                publicRequests.Add(typeof(T));
            foreach (RouteAttribute route in typeof(T).GetCustomAttributes(typeof(RouteAttribute), true))
            {
                var segments = Split(route.Path);
                // A route that names no verbs is registered here for GET, POST, PUT and DELETE
                // only, whereas ServiceStack accepts such a route for any verb.
                foreach (var verb in (route.Verbs ?? "GET,POST,PUT,DELETE").Split(','))
                    routes.Add(new Route { Verb = verb.Trim().ToUpperInvariant(), Segments = segments, DtoType = typeof(T), Literals = segments.Count(s => !s.StartsWith("{")) });
            }
            routes.Sort((a, b) => b.Literals.CompareTo(a.Literals));
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = new ServiceRequest { Http = context.Request };
            object result;
            try
            {
                result = Dispatch(request);
            }
            catch (ServiceError e)
            {
                context.Response.StatusCode = 400;
                result = new GenericError(e.Code, e.Message);
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                result = new GenericError(500, e.Message);
                Console.Error.WriteLine(e);
            }

            lock (State)
            {
                context.Response.Headers["x-sm-msgapi-version"] = MessageApiVersion;
                context.Response.Headers["x-sm-service-settings-version"] = State.ServiceSettingsVersion.ToString();
                context.Response.Headers["x-sm-user-settings-version"] = (request.Session?.User.SettingsVersion ?? 0).ToString();
            }

            byte[] body;
            if (result is byte[] raw)
            {
                body = raw;
                context.Response.ContentType = "application/octet-stream";
            }
            else
            {
                body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                context.Response.ContentType = "application/json";
            }
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {context.Response.StatusCode}");
            try
            {
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException)
            {
            }
        }

        private object Dispatch(ServiceRequest request)
        {
            var path = Split(request.Http.Url.AbsolutePath);
            var verb = request.Http.HttpMethod.ToUpperInvariant();
            Dictionary<string, string> values = null;
            var route = routes.FirstOrDefault(r => r.Verb == verb && (values = Match(r.Segments, path)) != null);
            if (route == null)
                throw new ServiceError(404, $"No route {verb} {request.Http.Url.AbsolutePath}.");

            request.Dto = Bind(route.DtoType, request, values);
            lock (State)
            {
                var token = request.Header("X-sm-session-token");
                request.Session = State.FindSession(token);
                if (!publicRequests.Contains(route.DtoType))
                    State.RequireSession(request.Session, token);
            }
            return handlers[route.DtoType](request);
        }

        private static string[] Split(string path)
        {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static Dictionary<string, string> Match(string[] route, string[] path)
        {
            if (route.Length != path.Length)
                return null;
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < route.Length; i++)
            {
                // A wildcard placeholder such as {Path*} takes only a single segment here, because
                // the segment counts must already be equal, whereas ServiceStack lets a trailing
                // wildcard take the rest of the path, slashes included.
                if (route[i].StartsWith("{"))
                    values[route[i].Trim('{', '}', '*')] = Uri.UnescapeDataString(path[i]);
                else if (!string.Equals(route[i], path[i], StringComparison.OrdinalIgnoreCase))
                    return null;
            }
            return values;
        }

        private static object Bind(Type type, ServiceRequest request, Dictionary<string, string> routeValues)
        {
            var http = request.Http;
            var content = http.HasEntityBody ? ReadAll(http.InputStream) : new byte[0];
            var dto = Activator.CreateInstance(type);
            var contentType = http.ContentType ?? "";
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var part in Multipart.Parse(content, contentType))
                {
                    if (part.FileName != null)
                        request.Files[part.Name] = part.Data;
                    else if (part.Name != null)
                        SetValue(dto, part.Name, Encoding.UTF8.GetString(part.Data));
                }
            }
            else if (content.Length > 0)
            {
                var text = Encoding.UTF8.GetString(content);
                if (text.TrimStart().StartsWith("{"))
                    JsonConvert.PopulateObject(text, dto);
            }

            NameValueCollection query = http.QueryString;
            foreach (string key in query.AllKeys.Where(k => k != null))
                SetValue(dto, key, query[key]);
            foreach (var value in routeValues)
                SetValue(dto, value.Key, value.Value);
            return dto;
        }

        /// <summary>Sets a property from text: simple values as they are written, others as JSON.</summary>
        internal static void SetValue(object target, string name, string text)
        {
            var property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null || !property.CanWrite)
                return;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object value;
            if (type == typeof(string))
                value = text;
            else if (type == typeof(Guid))
                value = Guid.Parse(text);
            else if (type.IsEnum)
                value = Enum.Parse(type, text, true);
            else if (type.IsPrimitive || type == typeof(decimal) || type == typeof(DateTime))
                value = JToken.Parse(JsonConvert.SerializeObject(text)).ToObject(type);
            else
                value = JsonConvert.DeserializeObject(text, property.PropertyType);
            property.SetValue(target, value, null);
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }

        class GenericError
        {
            public GenericError(int code, string message)
            {
                ResponseStatus = new ResponseStatus(code.ToString(), message) { Errors = new List<ResponseError>() };
            }

            public ResponseStatus ResponseStatus { get; set; }
        }
    }
}
