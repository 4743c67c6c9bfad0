/*
 * Exception for errors that the service reports in a ServiceStack ResponseStatus. It keeps that
 * status and optional caller data. The message lists each field error's code, field and message,
 * joined by spaces. When there are no field errors, it uses the top-level error code and message
 * instead.
 */
using ServiceStack;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SecMsg.ClientLib
{
    [ComVisible(false)]
    public class SecureMessagingServicesException : Exception
    {
        public ResponseStatus Response { get; private set; }
        public object Data { get; private set; }

        public SecureMessagingServicesException(ResponseStatus status, object data = null) : base(BuildMsg(status))
        {
            Response = status;
            Data = data;
        }

        /// <summary>
        /// The status must not be null, because it is dereferenced while the base constructor is
        /// being called.
        /// </summary>
        private static string BuildMsg(ResponseStatus status)
        {
            string errorString = "";
            if (status.Errors != null && status.Errors.Count > 0)
            {
                foreach (var err in status.Errors)
                {
                    errorString = $"{errorString}{(errorString.Length > 0 ? " " : "")}Error code {err.ErrorCode}. Field: {err.FieldName}, message: {err.Message}.";
                }
            }
            else
            {
                errorString = $"Error code {status.ErrorCode} returned from service. {status.Message}.";
            }

            return errorString;
        }
    }
}
