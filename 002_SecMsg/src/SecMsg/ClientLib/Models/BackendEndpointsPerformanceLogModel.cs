/*
 * Formats one timed backend call for the performance log. The message always carries the URL,
 * duration and status. When the response is missing or not successful, it also lists the request
 * parameters and the response body. ResponseTime is filled in by PerformanceLogging.WriteLog
 * before BuildLogMessage runs.
 */
using RestSharp;
using System;
using System.Net;

namespace SecMsg.ClientLib.Models
{
    internal class BackendEndpointsPerformanceLogModel : IPerformanceLogModel
    {
        public Uri BaseUrl { get; set; }

        public HttpStatusCode HttpStatusCodeReturned { get; set; }

        public NetworkDataModel NetworkData { get; set; }

        public string ResourceName { get; set; }

        public long ResponseTime { get; set; }

        public string BuildLogMessage()
        {
            string errors = string.Empty;
            string requestData = string.Empty;

            // A null anywhere along this chain counts as a failure. A missing NetworkData still
            // adds an Errors part, with empty request data and an empty response.
            if (!(NetworkData?.ResponseData?.IsSuccessful == true))
            {
                if (NetworkData?.RequestData != null)
                {
                    NetworkData.RequestData.Parameters.ForEach((RestSharp.Parameter parameter) =>
                    {
                        // Header and cookie values are masked as "***". Other parameters are
                        // logged as they are, so a parameter id with value 7 gives " { id,7 } ".
                        var isSensitive = parameter != null && (parameter.Type == ParameterType.HttpHeader || parameter.Type == ParameterType.Cookie);
                        requestData += String.Format(" {{ {0},{1} }} ", parameter?.Name, isSensitive ? "***" : parameter?.Value);
                    });
                }

                errors = " Request data: " + requestData + ".  Response " + NetworkData?.ResponseData?.Content + ".";
            }
            
            // BaseUrl and ResourceName are joined with no separator. The status prints both as a
            // number and as a name, for example "404 NotFound".
            string message = String.Format("Calling {0}{1}. Time of execution: {2} ms. Status Code: {3} {4}", this.BaseUrl, this.ResourceName, this.ResponseTime, (int)this.HttpStatusCodeReturned, this.HttpStatusCodeReturned);

            if (errors != string.Empty)
            {
                message += ", Errors: " + errors;
            }

            return message;
        }
    }
}
