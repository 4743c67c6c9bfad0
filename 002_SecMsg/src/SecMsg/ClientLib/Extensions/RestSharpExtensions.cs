/*
 * Provides two RestSharp helpers. One deserializes a response body with shared Json.NET settings
 * that ignore DataContract annotations and null values, logging and returning default on failure.
 * The other wraps the callback-based HEAD request in an awaitable task limited to two seconds.
 */
using NLog;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Threading;
using System.Threading.Tasks;
using SecureMessaging.Messaging.API.ServiceModel.Services;

namespace SecMsg.ClientLib.Extensions
{
    public static class RestSharpExtensions
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new IgnoreDataContractContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };


        public static T GetData<T>(this IRestResponse response)
        {
            if (response.Content != null)
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(response.Content, _jsonSettings);
                }
                catch (JsonReaderException)
                {
                    // Parse errors are logged at Info level and fall through to default(T), so a
                    // raw non-JSON body gives the caller the same result as a JSON null.
                    logger.Info($"Can't get data T={typeof(T).Name}. Expected if raw response.");
                }
                catch (Exception ex)
                {
                    logger.Info($"Can't get data T={typeof(T).Name}, Exception={ex.GetType().Name}. Expected if raw response.");
                }
            }
            return default(T);
        }


        public static async Task<IRestResponse> ExecuteHeadAsync(this RestClient c, RestRequest req)
        {
            IRestResponse responseHead = null;
            var evHead = new ManualResetEventSlim(false);

            c.HeadAsync(req, (r, h) =>
            {
                responseHead = r;
                evHead.Set();
            });

            // If no response arrives within two seconds, the task is canceled, so this await
            // throws instead of returning null.
            await evHead.WaitHandle.AsTask(TimeSpan.FromSeconds(2));
            return responseHead;
        }
    }
}
