/*
 * Carries bookmark lists in two shapes: BookmarksResponse reads them from a JSON "results" array,
 * and BookmarkCollectionsResponse copies any BookmarkServer sequence into itself as a plain list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json.Serialization;
using Mivovan.Core.Network;

namespace Mivovan.Core.Network
{
    public class BookmarksResponse : INetworkResponse
    {
        [JsonProperty("results")]
        public List<BookmarkServer> Results { get; set; }
    }

    /// <summary>
    /// A null source yields an empty list instead of throwing.
    /// </summary>
    public class BookmarkCollectionsResponse : List<BookmarkServer>, INetworkResponse
    {
        public BookmarkCollectionsResponse(IEnumerable <BookmarkServer> result)
        {
            if (result == null)
            {
                return;
            }

            // Copies entries in source order, keeping duplicates and null items as they are.
            foreach (var book in result)
            {
                this.Add(book);
            }
        }
    }
}
