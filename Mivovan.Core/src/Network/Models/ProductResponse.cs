/*
 * Shop product reply holding id, cover link, title, description, an original id and the list of
 * Contentable items in the product.
 */
using System.Collections.Generic;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    public class ProductResponse : INetworkResponse
    {
        [JsonProperty("id")]
        public string Id {
			get;
			set;
		}

		[JsonProperty("cover_url")]
        public string CoverUrl
        {
			get;
			set;
		}
		[JsonProperty("title")]
        public string Title
        {
			get;
			set;
		}

		[JsonProperty("description")]
        public string Description
        {
            get;
            set;
        }

		/// <summary>
		/// The JSON "contentables" array lands in the property spelled Contantables; each item is a
		/// Contentable from ShopResponse.cs.
		/// </summary>
		[JsonProperty("contentables")]
		public IList<Contentable> Contantables
		{
			get;
			set;
		}

		[JsonProperty("original_id")]
        public string OriginalId {
			get;
			set;
		}

	}
}
