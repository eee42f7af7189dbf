/*
 * Publisher list reply, together with the publisher type itself: "publishers" becomes a
 * PublisherCollectionResponse, and total_count stays a string.
 */
using System.Collections.Generic;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{

    public class ShopPublishersResponse : INetworkResponse
    {

        [JsonProperty("publishers")]
        public PublisherCollectionResponse PublisherCollectionResponse { get; set; }

        [JsonProperty("total_count")]
        public string TotalCount { get; set; }
    }

    public class PublisherCollectionResponse : List<Publisher>
    {
        /// <summary>
        /// This is the only constructor. A null sequence gives an empty list; otherwise items are
        /// added in their original order.
        /// </summary>
        public PublisherCollectionResponse(IEnumerable<Publisher> result)
        {
            if (result == null)
            {
                return;
            }

            foreach (var b in result)
            {
                Add(b);
            }
        }

    }

    /// <summary>
    /// Publisher record. full_name, url and logo are typed as object, so any JSON value, null or
    /// nested, is taken as is, while is_public is false when absent.
    /// </summary>
    public class Publisher : BaseModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("short_name")]
        public string ShortName { get; set; }

        [JsonProperty("full_name")]
        public object FullName { get; set; }

        [JsonProperty("url")]
        public object Url { get; set; }

        [JsonProperty("logo")]
        public object Logo { get; set; }

        [JsonProperty("is_public")]
        public bool IsPublic { get; set; }
    }
}
