/*
 * Request and response models for the catalog endpoints. RequestManager serializes each request
 * class to JSON and routes it by its Request attribute. CatalogsRequest has no properties, so it
 * sends no body and gets its query string only from template values. GetCatalogsRequest posts a
 * license object. Replies deserialize into CatalogsCollection, whose catalogs array becomes a
 * CatalogsCollectionResponse list of CatalogsResponse items.
 */
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Mivovan.Core.Network.Models
{
    #region Request

    /// <summary>
    /// RequestManager replaces template values as literal text, so keys must include their braces,
    /// e.g. "{page}" with "2". Any placeholder without a value stays in the URI as written. Text
    /// given for {holder} and {additional} is appended directly after the per_page value.
    /// </summary>
    [Request(HttpMethodEnum.Get, "api.{baseurl}/api/catalogs?source_motion_id={motionId}&query[page]={page}&query[per_page]={perpage}{holder}{additional}")]
    public class CatalogsRequest : INetworkRequest
    {
    }

    /// <summary>
    /// The POST body has a license object holding source_motion_id and catalog_id; RequestManager's
    /// serializer settings drop null fields.
    /// </summary>
    [Request(HttpMethodEnum.Post, "api.{baseurl}/api/licenses.json")]
    public class GetCatalogsRequest : INetworkRequest
    {
        [JsonProperty("license")]
        public License License { get; set; }
    }

    public class License
    {
        [JsonProperty("source_motion_id")]
        public string SourceMotionId { get; set; }

        [JsonProperty("catalog_id")]
        public string CatalogId { get; set; }
    }

    #endregion

    #region response

    public class CatalogsCollection : INetworkResponse
    {
        [JsonProperty("catalogs")]
        public CatalogsCollectionResponse Catalogs { get; set; }
    }

    public class CatalogsCollectionResponse : List<CatalogsResponse>
    {
        /// <summary>
        /// Copies each item of result into the list; a null result leaves the list empty instead of
        /// throwing.
        /// </summary>
        public CatalogsCollectionResponse(IEnumerable<CatalogsResponse> result)
        {
            if (result == null)
            {
                return;
            }

            foreach (var item in result)
            {
                base.Add(item);
            }
        }
    }

    public class CatalogsResponse : INetworkResponse
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// A catalog_id missing from the JSON leaves this non-nullable int at 0; the same holds for
        /// publisher_year, version and size.
        /// </summary>
        [JsonProperty("catalog_id")]
        public int CatalogId { get; set; }

        [JsonProperty("cover_url")]
        public string CoverUrl { get; set; }

        [JsonProperty("category")]
        public Category Category { get; set; }

        [JsonProperty("publisher")]
        public BookPublisher Publisher { get; set; }

        [JsonProperty("subject")]
        public BookSubject Subject { get; set; }

        [JsonProperty("authors")]
        public List<BookAuthor> Authors { get; set; }

        [JsonProperty("units")]
        public List<BookUnit> Units { get; set; }

        [JsonProperty("publisher_year")]
        public int PublisherYear { get; set; }

        [JsonProperty("publisher_link")]
        public string PublisherLink { get; set; }

        [JsonProperty("federal_list_number")]
        public string FederalListNumber { get; set; }

        [JsonProperty("federal_list_link")]
        public string FederalListLink { get; set; }

        [JsonProperty("version")]
        public double Version { get; set; }

        [JsonProperty("toolbar_disabled")]
        public bool ToolbarDisabled { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        /// <summary>
        /// Nullable, so a missing or null external_id stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("external_id")]
        public int? ExternalId { get; set; }
    }

    #endregion response
}
