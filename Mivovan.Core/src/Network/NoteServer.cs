/*
 * Maps a note's JSON keys onto PascalCase properties via JsonProperty names; it mirrors
 * BookmarkServer's fields but adds comment and a nested metadata object, and NoteCreateResponse
 * inherits it all.
 */
using System;
using Newtonsoft.Json;

namespace Mivovan.Core.Network
{
    public class NoteServer
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("fragment_cfi")]
        public string FragmentCfi { get; set; }

        [JsonProperty("paper_page")]
        public string PaperPage { get; set; }

        /// <summary>
        /// These defaults hold for a note built in code or JSON lacking the key; a value present in
        /// the JSON, even null, replaces them.
        /// </summary>
        [JsonProperty("package_href")]
        public string PackageHref { get; set; } = "data/reader.opf";

        [JsonProperty("chapter_href")]
        public string ChapterHref { get; set; } = "chapter01.xhtml";

        [JsonProperty("reader_url")]
        public string ReaderUrl { get; set; }

        [JsonProperty("book_id")]
        public string BookId { get; set; }

        [JsonProperty("package_uuid")]
        public string PackageUuid { get; set; }

        /// <summary>
        /// Non-nullable dates: a JSON null fails deserialization (except for deleted_at, where
        /// it is ignored) and a missing value stays DateTime.MinValue.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("deleted_at", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime DeletedAt { get; set; }

        /// <summary>
        /// Null when the JSON omits metadata or sends null, so check it before reading Text.
        /// </summary>
        [JsonProperty("metadata")]
        public MetadataNote MetadataNote { get; set; }
    }

    /// <summary>
    /// Only the text key of the metadata object is mapped; other keys inside it are skipped.
    /// </summary>
    public class MetadataNote
    {
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
