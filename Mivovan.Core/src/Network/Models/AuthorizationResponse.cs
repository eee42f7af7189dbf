/*
 * Token reply mapping access_token, token_type, expires_in, refresh_token and user_id, all as
 * strings.
 */
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
	public class AuthorizationResponse : INetworkResponse 
	{
		/// <summary>
		/// Token, TokenType and ExpiresIn are public fields rather than properties; Newtonsoft.Json
		/// fills public fields as well, so both kinds are read from JSON.
		/// </summary>
		[JsonProperty("access_token")]
		public string Token;

		[JsonProperty("token_type")]
		public string TokenType;

		[JsonProperty("expires_in")]
		public string ExpiresIn;

		[JsonProperty("refresh_token")]
		public string RefreshToken {
			get;
			set;
		}

		[JsonProperty("user_id")]
        public string UserId {
			get;
			set;
		}


	}
}
