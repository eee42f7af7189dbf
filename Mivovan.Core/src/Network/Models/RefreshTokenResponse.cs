/*
 * Token reply for a refresh, with the same keys as AuthorizationResponse but all as properties.
 * The file also holds the attributes type that RefreshTokenRequest sends.
 */
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    public class RefreshTokenResponse : INetworkResponse
    {
        [JsonProperty("access_token")]
        public string Token { get; set; }

        [JsonProperty("token_type")]
		public string TokenType { get; set; }

        [JsonProperty("expires_in")]
		public string ExpiresIn { get; set; }

        [JsonProperty("refresh_token")]
		public string RefreshToken { get; set; }

        [JsonProperty("user_id")]
		public string UserId { get; set; }
	}

	/// <summary>
	/// Refresh credentials: the refresh token, client id and secret, and grant_type. Unlike
	/// LoginRequest, grant_type has no default here, so it stays null unless the caller sets it.
	/// </summary>
	public class RefreshTokenAuthorization 
	{
        [JsonProperty("refresh_token")]
		public string RefreshToken { get; set; }

        [JsonProperty("client_id")]
		public string ClientId { get; set; }

        [JsonProperty("client_secret")]
		public string ClientSecret { get; set; }

        [JsonProperty("grant_type")]
		public string GrantType { get; set; }
    }
}
