/*
 * Defines the JSON shapes of a product and of paging metadata, mapped by Newtonsoft.Json through
 * the JsonProperty names. Product also has two read-only display values, Autors and Publishers,
 * that are excluded from serialization and rebuilt on each access from the first entry of
 * Contentables.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

#endregion

namespace Mivovan.Core.Network.Models

{
    public class Product
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("original_id")] public string OriginalId { get; set; }

        [JsonProperty("title")] public string Title { get; set; }

        [JsonProperty("description")] public string Description { get; set; }

        [JsonProperty("price")] public double? Price { get; set; }

        [JsonProperty("duration")] public int? Duration { get; set; }

        [JsonProperty("discount")] public double? Discount { get; set; }

        /// <summary>
        /// Newtonsoft only sets properties present in the JSON, so a product without a "sellable"
        /// field stays sellable.
        /// </summary>
        [JsonProperty("sellable")] public bool Sellable { get; set; } = true;

        [JsonProperty("rating")] public int? Rating { get; set; }

        [JsonProperty("cover_url")] public string CoverUrl { get; set; }

        /// <summary>
        /// Declared as object, so the value keeps whatever JSON shape the server sends.
        /// </summary>
        [JsonProperty("seo_title")] public object SeoTitle { get; set; }

        [JsonProperty("seo_description")] public object SeoDescription { get; set; }

        [JsonProperty("seo_keywords")] public object SeoKeywords { get; set; }

        [JsonProperty("seo_text")] public object SeoText { get; set; }

        /// <summary>
        /// Author and publisher display values are derived from this list.
        /// </summary>
        [JsonProperty("contentables")] public IList<Contentable> Contentables { get; set; }

        /// <summary>
        /// Names are joined as "Last First. Middle." with full names, not initials; two authors
        /// give "L1 F1. M1., L2 F2. M2.".
        /// </summary>
        [JsonIgnore]
        public string Autors
        {
            get
            {
                var result = "";
                // Empty when Contentables is null or empty; only the first
                // contentable's authors and publisher are used.
                var author = Contentables?.FirstOrDefault()?.Authors;
                // The ", " separator is added only once result is non-empty, so there is no
                // leading comma.
                foreach (var publisher in author ?? Enumerable.Empty<Author>())
                    result += (string.IsNullOrEmpty(result) ? "" : ", ") + publisher.LastName + " " +
                              publisher.FirstName + ". " + publisher.MiddleName + ".";
                return result;
            }
        }

        /// <summary>
        /// Null when Contentables is null or empty.
        /// </summary>
        [JsonIgnore] public string Publishers => Contentables?.FirstOrDefault()?.Publisher;
    }

    /// <summary>
    /// Paging numbers from a list response; any field missing from the JSON stays null.
    /// </summary>
    public class Meta
    {
        [JsonProperty("current_page")] public int? CurrentPage { get; set; }

        [JsonProperty("next_page")] public int? NextPage { get; set; }

        [JsonProperty("prev_page")] public object PrevPage { get; set; }

        [JsonProperty("total_pages")] public int? TotalPages { get; set; }

        [JsonProperty("total_count")] public int? TotalCount { get; set; }
    }
}
