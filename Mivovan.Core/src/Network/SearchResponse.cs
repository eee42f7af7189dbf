/*
 * Deserializes search results into public fields: meta gives a total count and suggestion strings,
 * and excerpts gives for each hit its excerpt text, word list and paper page.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Mivovan.Core.Network.Models.interfaces;
using Mivovan.Core.Network;

namespace Mivovan.Core.Network
{
    public class SearchResponse : INetworkResponse
    {
     [JsonProperty("meta")]
     public SearchMeta SearchMeta;
     [JsonProperty("excerpts")]
     public List<SearchExcerpts> SearchExcerpts;
    }
        
    public class SearchMeta
    {
        [JsonProperty("total_count")]
        public int total_count;
        [JsonProperty("suggest")]
        public List<string> suggest;
    }

    public class SearchExcerpts
    {
        [JsonProperty("excerpt")]
        public string except;
        [JsonProperty("word")]
        public List<string> word;
        /// <summary>
        /// Must be a JSON integer; a missing value leaves 0.
        /// </summary>
        [JsonProperty("paper_page")]
        public int paper_page;

    }
}
