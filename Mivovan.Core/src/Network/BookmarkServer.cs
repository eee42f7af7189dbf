/*
 * Maps a bookmark's JSON keys one-to-one onto snake_case properties for Json.NET;
 * BookmarkCreateResponse inherits the whole shape.
 */
using System;
using Newtonsoft.Json;

namespace Mivovan.Core.Network
{
    public class BookmarkServer
    {
        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("action")]
        public string action { get; set; }

        [JsonProperty("title")]
        public string title { get; set; }

        [JsonProperty("fragment_cfi")]
        public string fragment_cfi { get; set; }

        [JsonProperty("paper_page")]
        public string paper_page { get; set; }

        /// <summary>
        /// These defaults hold for a bookmark built in code or a JSON object lacking the key; a
        /// value present in the JSON, even null, overwrites them.
        /// </summary>
        [JsonProperty("package_href")]
        public string package_href { get; set; } = "data/reader.opf";

        [JsonProperty("chapter_href")]
        public string chapter_href { get; set; } = "chapter01.xhtml";

        [JsonProperty("reader_url")]
        public string reader_url { get; set; }

        [JsonProperty("book_id")]
        public string book_id { get; set; }

        [JsonProperty("package_uuid")]
        public string package_uuid { get; set; }

        /// <summary>
        /// Non-nullable, so a JSON null here fails deserialization and a missing key leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime created_at { get; set; }

        [JsonProperty("updated_at")]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Unlike created_at, a JSON null is ignored; a live bookmark with no deletion date reads as
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("deleted_at", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime deleted_at { get; set; }
    }
}
