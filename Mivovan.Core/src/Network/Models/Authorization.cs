/*
 * Login credentials with client id and secret, serialized under login, password, client_id and
 * client_secret; RefreshTokenRequest.cs uses this type as the attributes of LoginData.
 */
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
	public class Authorization
	{
	   [JsonProperty("login")]
		   public string Login 
			{
				get;
				set;
			}
		
	    [ JsonProperty("password")]
		    public string Password
		    {
			    get;
			    set;
		    }

		[JsonProperty("client_id")]
		public string ClientId
		{
			get;
			set;
		}

		[JsonProperty("client_secret")]
		public string ClientSecret
		{
			get;
			set;
		}
		
    }
}
