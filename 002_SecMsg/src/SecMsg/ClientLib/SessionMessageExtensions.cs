using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using MessageAction = SecureMessaging.Messaging.API.ServiceModel.Requests.Messages.Action;

namespace SecMsg.ClientLib
{
    public static class SessionMessageExtensions
    {
        /// <summary>
        /// Reads a message of the session's account. A password (of a message for your eyes only)
        /// goes in the header x-sm-password as Base64 of its UTF-8 bytes; such an answer is not
        /// taken from the cache. Service errors throw SecureMessagingServicesException with the
        /// GetMessageResponse as its Data.
        /// </summary>
        public static async Task<SecureMessagingClientResult<GetMessageResponse>> GetMessagePassword(this Session session, Guid messageGuid,
            MessageAction action, string password, CancellationToken token = default, bool bypassCache = false)
        {
            var client = await session.GetClient(true, false);
            var request = new GetMessage { MessageGuid = messageGuid, RetrieveBody = action == MessageAction.Open };

            IEnumerable<Tuple<string, string>> headers = null;
            if (password != null)
            {
                headers = new[] { Tuple.Create("x-sm-password", Convert.ToBase64String(Encoding.UTF8.GetBytes(password))) };
                bypassCache = true;
            }

            return await client.ExecuteTaskAsync(request, Method.GET, token, bypassCache, headers);
        }
    }
}
