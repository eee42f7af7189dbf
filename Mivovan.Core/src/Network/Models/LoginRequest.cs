/*
 * Password login request posted to the sessions endpoint, using the same four credential keys as
 * Authorization plus grant_type.
 */
using Mivovan.Core.Network.Common;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Post, "api.{baseurl}/api/users/sessions?api-version=3")]
    public class LoginRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }

        /// <summary>
        /// GrantType starts as "password", so callers need not set it, though they can still
        /// overwrite it.
        /// </summary>
        [JsonProperty("grant_type")]
		public string GrantType { get; set; } = "password";
	}
}
