/*
 * Carries a typed API response, a flag saying whether it came from a cache, and the raw response
 * headers.
 */
using RestSharp;
using System.Collections.Generic;
using System.Linq;

namespace SecMsg.ClientLib
{
    public class SecureMessagingClientResult<T>
    {
        private IList<Parameter> headers;
        public T Response { get; private set; }
        public bool FromCache { get; private set; }

        public string GetHeader(string name)
        {
            if (headers == null) return null;

            // Matches the name exactly and case-sensitively and takes the first match. Returns
            // null when there are no headers, no matching header, or no value.
            var header = headers.Where(h => h.Name == name).FirstOrDefault();
            if (header == null) return null;

            var value = header.Value;
            if (value == null) return null;

            return value.ToString();
        }

        public SecureMessagingClientResult(T response, bool fromCache = false, IList<Parameter> headers = null)
        {
            Response = response;
            FromCache = fromCache;
            this.headers = headers;
        }
    }
}
