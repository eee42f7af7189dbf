/*
 * The request body for creating a user session, posted to the sessions endpoint whose host is
 * built from a {baseurl} placeholder. Json.NET writes the fields in snake case, and the redirect
 * URI and grant type default to the authorization-code values.
 */
using Mivovan.Core.Network;
using System.Net.Http;
using Newtonsoft.Json;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;


namespace Mivovan.Core.Services.Network.Models
{
    [Request(HttpMethodEnum.Post, uri: "api.{baseurl}/api/users/sessions?api-version=3")]
    public class LoginRequestRu : INetworkRequest
    {
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("redirect_uri")]
        public string RedirectUri { get; set; } = "mivovan://oauth/";

        [JsonProperty("grant_type")]
        public string GrantType { get; set; } = "authorization_code";
    }
}
