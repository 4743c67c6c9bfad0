/*
 * Pairs a RestSharp request with its response, so failed calls can be logged in detail.
 */
using RestSharp;

namespace SecMsg.ClientLib.Models
{
    public class NetworkDataModel
    {
        public IRestRequest RequestData { get; set; }

        public IRestResponse ResponseData { get; set; }
    }
}
