/*
 * Request body that posts one activation code, under the JSON key "code", to the activate
 * endpoint.
 */
using Mivovan.Core.Network.Common;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Post, "{baseurl}/api/v1/mobile/activate/")]
    public class ActivateCodeRequest : interfaces.INetworkRequest
    {
        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }
    }
}
