/*
 * Extension methods on ServiceStack's ResponseStatus that turn service error details into
 * something a caller can act on: a numeric error code, or a SecureMessagingServicesException
 * thrown when the status carries an error code or field errors.
 */
using NLog;
using RestSharp;
using ServiceStack;
using System.Linq;

namespace SecMsg.ClientLib
{
    public static class SecureMessagingRestClient
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static int GetErrorCode(this ServiceStack.ResponseStatus status)
        {
            if (status == null) return -1;

            var code = 0;
            // A null status gives -1. An empty or non-numeric ErrorCode leaves code at 0.
            int.TryParse(status.ErrorCode, out code);
            return code;
        }

        public static void ThrowIfErrors(this ServiceStack.ResponseStatus status, object data = null, IRestResponse response = null)
        {
            if (status == null) return;

            if (!string.IsNullOrEmpty(status.ErrorCode) || (status.Errors != null && status.Errors.Count > 0))
            {
                // Logs the resource, the parameter names and types (not their values) and the
                // response body before throwing.
                if (response != null)
                    logger.Info($"Request that failed was for resource {response.Request.Resource}. \nRequest data: {string.Join("\n", response.Request.Parameters.Select(p => "{" + $"{p.Name},{p.Type}" + "}"))}. \nResponse {response.Content}.");
                throw new SecureMessagingServicesException(status, data);
            }
        }
    }
}
