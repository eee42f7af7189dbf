/*
 * Author list reply: the "authors" array becomes an AuthorCollectionResponse, and total_count
 * stays a string.
 */
using System.Collections.Generic;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    public class ShopAuthorsResponse : INetworkResponse
    {

        [JsonProperty("authors")]
        public AuthorCollectionResponse AuthorCollectionResponse { get; set; }

        [JsonProperty("total_count")]
        public string TotalCount { get; set; }
    }

    public class AuthorCollectionResponse : List<Author>
    {
        public AuthorCollectionResponse(IEnumerable<Author> result)
        {
            // As in BagCollectionResponse, the only constructor copies the input in order and
            // treats null as an empty list.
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
}
