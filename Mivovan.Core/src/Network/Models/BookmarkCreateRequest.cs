/*
 * Internal POST request that wraps one BookmarkServer object under the JSON key "bookmark" for the
 * bookmarks endpoint.
 */
using Mivovan.Core.Network.Common;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Post, "{baseurl}/api/v1/mobile/notepad/bookmarks/")]
    internal class BookmarkCreateRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
        [JsonProperty("bookmark")]
        public BookmarkServer Bookmark;
    }
}
