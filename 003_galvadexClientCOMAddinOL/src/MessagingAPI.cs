using NLog;
using RestSharp;
using System;
using System.Text.RegularExpressions;

namespace galvadex.Client.COMAddin.OL
{
    public class MessagingAPI
    {
        /// <summary>
        /// Returns the session token, or null when the response body holds no sessionToken field.
        /// </summary>
        public static String Authenticate(String msgApiUrl, String authToken)
        {
            var client = new RestClient(msgApiUrl); // A base URL is all that is required.

            var ro = new RestRequest(Method.POST);
            ro.RequestFormat = DataFormat.Json;
            ro.Resource = "authenticate"; // Set the route. This will be added to the BaseUrl.

            ro.AddBody(new
            {
                IDProxyAccessToken = authToken
            });

            var result = client.Execute(ro).Content;

            // The token is pulled from the raw body by pattern instead of JSON parsing, so it must
            // be a plain quoted string without quote characters.
            Match m = Regex.Match(result, "\"sessionToken\":\"([^\"]+)\"", RegexOptions.IgnoreCase);

            if (!m.Success)
                return null;

            return m.Groups[1].Value;
        }
    }
}
