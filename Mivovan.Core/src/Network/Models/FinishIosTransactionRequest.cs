/*
 * POST request that sends a purchase receipt string under "receipt" to the payments notify
 * endpoint on the api. host.
 */
using Mivovan.Core.Network.Common;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Post, "api.{baseurl}/api/shop/payments/apple/notify")]
    public class FinishIosTransactionRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
        [JsonProperty("receipt")]
        public string Receipt { get; set; }
    }
}
