// Stand-in for the ServiceStack interface types (ServiceStack.Interfaces), which no registry here
// serves. Only the members the client library and the add-in call: the request markers, the Route
// attribute, the error status the service answers with, and the route builders that fill a route's
// {placeholders} from the request's properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace ServiceStack
{
    /// <summary>Marks a request DTO.</summary>
    public interface IReturn
    {
    }

    /// <summary>Marks a request DTO whose response is T.</summary>
    public interface IReturn<T> : IReturn
    {
    }

    /// <summary>A path a request DTO is served at, and the verbs (comma separated) it answers.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }

        public string Path { get; set; }
        public string Verbs { get; set; }
    }

    [DataContract]
    public class ResponseError
    {
        [DataMember]
        public string ErrorCode { get; set; }
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public string Message { get; set; }
    }

    /// <summary>The error part of a response; a success carries none.</summary>
    [DataContract]
    public class ResponseStatus
    {
        public ResponseStatus()
        {
        }

        public ResponseStatus(string errorCode) : this(errorCode, null)
        {
        }

        public ResponseStatus(string errorCode, string message)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        [DataMember]
        public string ErrorCode { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public List<ResponseError> Errors { get; set; }
    }

    public static class ResponseStatusExtensions
    {
        /// <summary>Reads the object's ResponseStatus property; null when it has none.</summary>
        public static ResponseStatus GetResponseStatus(this object response)
        {
            if (response == null)
                return null;
            var prop = response.GetType().GetProperty("ResponseStatus", typeof(ResponseStatus));
            return prop?.GetValue(response, null) as ResponseStatus;
        }
    }

    /// <summary>
    /// Builds the relative URL of a request from its [Route] attributes: the first route that
    /// answers the verb and whose placeholders can all be filled from the request's properties
    /// (names matched ignoring case). For GET the other set properties go to the query string;
    /// values that are not simple are written as JSON text.
    /// </summary>
    public static class UrlExtensions
    {
        static readonly Regex Placeholder = new Regex(@"\{([^}*]+)\*?\}");

        public static string ToGetUrl(this IReturn requestDto) => ToUrl(requestDto, "GET");
        public static string ToPostUrl(this IReturn requestDto) => ToUrl(requestDto, "POST");
        public static string ToPutUrl(this IReturn requestDto) => ToUrl(requestDto, "PUT");
        public static string ToDeleteUrl(this IReturn requestDto) => ToUrl(requestDto, "DELETE");

        public static string ToUrl(this IReturn requestDto, string httpMethod)
        {
            var type = requestDto.GetType();
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToList();
            var routes = type.GetCustomAttributes(typeof(RouteAttribute), true).Cast<RouteAttribute>();

            foreach (var route in routes)
            {
                if (!AnswersVerb(route, httpMethod))
                    continue;

                var used = new HashSet<PropertyInfo>();
                var filled = true;
                var path = Placeholder.Replace(route.Path, m =>
                {
                    var prop = props.FirstOrDefault(p => string.Equals(p.Name, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                    var value = prop?.GetValue(requestDto, null);
                    if (value == null)
                    {
                        filled = false;
                        return m.Value;
                    }
                    used.Add(prop);
                    return Uri.EscapeDataString(Format(value));
                });
                if (!filled)
                    continue;

                if (string.Equals(httpMethod, "GET", StringComparison.OrdinalIgnoreCase))
                {
                    var query = new StringBuilder();
                    foreach (var prop in props.Where(p => !used.Contains(p)))
                    {
                        var value = prop.GetValue(requestDto, null);
                        if (value == null || IsDefault(value))
                            continue;
                        query.Append(query.Length == 0 ? "?" : "&")
                             .Append(Uri.EscapeDataString(prop.Name)).Append('=')
                             .Append(Uri.EscapeDataString(Format(value)));
                    }
                    path += query.ToString();
                }
                return path;
            }

            throw new InvalidOperationException($"None of the routes of {type.Name} answers {httpMethod} with the values set.");
        }

        static bool AnswersVerb(RouteAttribute route, string httpMethod)
        {
            if (string.IsNullOrEmpty(route.Verbs))
                return true;
            return route.Verbs.Split(',').Any(v => string.Equals(v.Trim(), httpMethod, StringComparison.OrdinalIgnoreCase));
        }

        static bool IsDefault(object value)
        {
            var type = value.GetType();
            return type.IsValueType && value.Equals(Activator.CreateInstance(type));
        }

        static string Format(object value)
        {
            switch (value)
            {
                case string s:
                    return s;
                case Guid g:
                    return g.ToString("D");
                case DateTime d:
                    return d.ToString("o", CultureInfo.InvariantCulture);
                case bool b:
                    return b ? "true" : "false";
                case Enum e:
                    return e.ToString();
                case IFormattable f when value.GetType().IsPrimitive || value is decimal:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return JsonConvert.SerializeObject(value);
            }
        }
    }
}
