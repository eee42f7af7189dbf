/*
 * Models a GET of the showcase route and its reply, a results list of books. Each book has a
 * title, authors, a publisher name, several image and content strings, and a nomenklatura code.
 * That code has the same name as the {nomenklatura} placeholder in ShowcaseAddBookRequest's route.
 */
#region

using System.Collections.Generic;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

#endregion

namespace Mivovan.Core.Network.Models
{
    /// <summary>
    /// The page, title and authors placeholders sit back to back with no separators, so whatever
    /// fills them has to supply its own slashes or query delimiters.
    /// </summary>
    [RequestAttribute(HttpMethodEnum.Get, "{baseurl}/api/v1/mobile/showcase/{page}{title}{authors}")]
    public class ShowcaseRequest : INetworkRequest
    {
    }

    public class ShowcaseResponse : INetworkResponse
    {
        [JsonProperty("results")] public ShowcaseCollectionResponse Showcase { get; set; }
    }

    public class ShowcaseCollectionResponse : List<ShowcaseItemResponse>
    {
        public ShowcaseCollectionResponse(IEnumerable<ShowcaseItemResponse> result)
        {
            if (result == null) return;
            foreach (var element in result)
                Add(element);
        }
    }

    public class ShowcaseItemResponse
    {
        [JsonProperty("exists")] public string Exists { get; set; }

        [JsonProperty("preview")] public string Preview { get; set; }

        [JsonProperty("full")] public string Full { get; set; }

        [JsonProperty("authors")] public string Authors { get; set; }

        [JsonProperty("title")] public string Title { get; set; }

        [JsonProperty("publisher_name")] public string PublisherName { get; set; }

        [JsonProperty("nomenklatura")] public string Nomenklatura { get; set; }

        [JsonProperty("head_image")] public string HeadImage { get; set; }
    }
}
