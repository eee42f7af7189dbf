/*
 * Models a parameterless GET of the demo books route and its reply, whose results list holds
 * BagResponse items alongside a count and a detail string.
 */
using System.Collections.Generic;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{

    [RequestAttribute(HttpMethodEnum.Get, "{baseurl}/api/v1/mobile/books/demo/")]
    public class DemoRequest : INetworkRequest
    {
    }

    public class DemoCollection : INetworkResponse
    {
        [JsonProperty("results")]
        public DemoCollectionResponse DemoCollectionResponse { get; set; }

        /// <summary>
        /// The count is kept as a string, so any arithmetic on it needs a parse first.
        /// </summary>
        [JsonProperty("count")]
        public string TotalCount { get; set; }

        [JsonProperty("detail")] 
        public string Detail { get; set; }

    }

    public class DemoCollectionResponse : List<BagResponse>
    {
        /// <summary>
        /// Copies each element of the sequence in order; a null sequence leaves the list empty.
        /// </summary>
        public DemoCollectionResponse(IEnumerable<BagResponse> result)
        {
            if (result == null) return;
            foreach (var element in result)
                Add(element);
        }
    }
}
