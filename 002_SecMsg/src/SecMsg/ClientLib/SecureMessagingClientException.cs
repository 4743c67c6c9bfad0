/*
 * Turns a failed API call into an exception. The message combines the RestSharp response status,
 * the HTTP status code, and the calling client's portal user, portal GUID and base URL. The
 * status, code and client are kept as properties. The message is built by a static helper before
 * the base constructor runs, and falls back to the status and code alone if formatting throws.
 */
using System;
using System.Net;
using RestSharp;

namespace SecMsg.ClientLib
{
    public class SecureMessagingClientException : Exception
    {
        public ResponseStatus Status { get; private set; }
        public HttpStatusCode Code { get; private set; }
        public SecureMessagingClient Client { get; private set; }

        public SecureMessagingClientException(ResponseStatus status, HttpStatusCode code, SecureMessagingClient client, string message) :
            base(GetMessage(status, code, client, message))
        {
            Status = status;
            Code = code;
            Client = client;
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private static string GetMessage(ResponseStatus status, HttpStatusCode code, SecureMessagingClient client, string message)
        {
            try
            {
                // Null-conditional access leaves a field blank when the client or its Account is
                // null, rather than throwing.
                return string.Format(
                "Call to API FAILED. \r\nRESPONSE STATUS: {0}.\r\nHTTP STATUS CODE: {1}\r\nPORTAL USER: {2}\r\nPORTAL GUID: {3}\r\nPORTAL URI: {4}\r\nADDITIONAL MESSAGE (IF ANY):\r\n{5}",
                    status,
                    code,
                    client?.Account?.PortalUser,
                    client?.Account?.PortalGuid,
                    client?.Account?.BaseUrl,
                    message);
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Error displaying message for client exception");
                return $"Call to API FAILED. \r\nRESPONSE STATUS: {status}.\r\nHTTP STATUS CODE: {code}";
            }
        }
    }
}
