/*
 * Paged list reply: the "results" array becomes a BagCollectionResponse, "count" stays a string,
 * and "detail" carries an optional message.
 */
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
	public class BagCollection :INetworkResponse
	{
		[JsonProperty("results")]
		public BagCollectionResponse BagCollectionResponse
        {
			get;
			set;
		}
		[JsonProperty("count")]
		public string TotalCount
		{
			get;
			set;
		}

		[JsonProperty("detail")]
		public string Detail
		{
			get;
			set;
		}

	}
}
