/*
 * A search index record read by Newtonsoft.Json from snake_case keys; Word has no attribute, so it
 * binds under its own property name.
 */
using Newtonsoft.Json;

namespace Mivovan.Core.Models.Book
{
    public class SearchIndexItem
    {
        [JsonProperty("paper_page_number")]
        public int PaperPageNumber { get; set; }

        [JsonProperty("doc_ref")]
        public string DocRef { get; set; }

        [JsonProperty("full_text")]
        public string FullText { get; set; }

        public string Word { get; set; }
    }
}
