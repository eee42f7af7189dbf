/*
 * Token refresh request posted to the sessions endpoint; its body is nested as "data", holding a
 * "type" and an "attributes" object.
 */
using Mivovan.Core.Network.Common;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Post, "api.{baseurl}/api/users/sessions")]
    public class RefreshTokenRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
        [JsonProperty("data")]
        public RefreshTokenData Data { get; set; }
    }

    /// <summary>
    /// LoginData uses the same type-and-attributes envelope but carries Authorization credentials
    /// instead of a refresh token.
    /// </summary>
    public class LoginData
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("attributes")]
        public Authorization Attributes { get; set; }
    }

    /// <summary>
    /// The attributes here come from RefreshTokenAuthorization, declared in
    /// RefreshTokenResponse.cs.
    /// </summary>
    public class RefreshTokenData
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("attributes")]
        public RefreshTokenAuthorization Attributes { get; set; }
    }

}
