/*
 * Models a POST that uses a certificate on one item, with the item code passed in the query string
 * through the {nomenklatura} placeholder. Its reply has a top-level success flag, a result with a
 * status, a success flag and a certificates count, and an error holding a message.
 */
#region

using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

#endregion

namespace Mivovan.Core.Network.Models
{
    [RequestAttribute(HttpMethodEnum.Post, "{baseurl}/api/v1/mobile/certificates/use/?item_code={nomenklatura}")]
    public class ShowcaseAddBookRequest : INetworkRequest
    {
    }

    public class ShowcaseAddBookResponse : INetworkResponse
    {
        [JsonProperty("success")] public bool Success { get; set; }

        [JsonProperty("result")] public ShowcaseAddBookResult Result { get; set; }

        [JsonProperty("error")] public ShowcaseAddBookError Error { get; set; }
    }

    public class ShowcaseAddBookResult
    {
        [JsonProperty("status")] public string Status { get; set; }

        [JsonProperty("success")] public bool Success { get; set; }

        [JsonProperty("data")] public CertData Data;
    }

    public class ShowcaseAddBookError
    {
        [JsonProperty("message")] public string Message { get; set; }
    }
}
