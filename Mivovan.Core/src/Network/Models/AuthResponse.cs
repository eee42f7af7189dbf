/*
 * Authentication reply read from JSON: a token, its expiry and the user id, all kept as strings,
 * so expires_in is not parsed into a number.
 */
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
	public class AuthResponse : INetworkResponse
	{
        [JsonProperty("token")]
        public string Token 
			{
				get;
				set;
			}
		
	    [JsonProperty("expires_in")]
		    public string ExpiresIn
		    {
			    get;
			    set;
		    }

        [JsonProperty("user_id")]
		public string UserId
		{
			get;
			set;
		}
    }
}
