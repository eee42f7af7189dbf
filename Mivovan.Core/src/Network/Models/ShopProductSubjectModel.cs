/*
 * Models a GET of the shop subjects route on the api host and its reply: a subjects list plus a
 * total count kept as a string. Each Subject carries an id, a title, a name and flags for top and
 * public. Filter.LoadFilters puts a Subject with an empty Id and the title "Все" at the front of
 * this list before raising OnSubjectLoaded.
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
    [RequestAttribute(HttpMethodEnum.Get, "api.{baseurl}/api/subjects")]
    public class ShopSubjectsRequest : INetworkRequest
    {
    }

    public class ShopSubjectsResponse : INetworkResponse
    {
        [JsonProperty("subjects")] public SubjectCollectionResponse SubjectCollectionResponse { get; set; }

        [JsonProperty("total_count")] public string TotalCount { get; set; }
    }

    public class SubjectCollectionResponse : List<Subject>
    {
        /// <summary>
        /// Copies each subject in order; a null sequence leaves the list empty.
        /// </summary>
        public SubjectCollectionResponse(IEnumerable<Subject> result)
        {
            if (result == null) return;
            foreach (var element in result)
                Add(element);
        }
    }

    public class Subject : BaseModel
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("title")] public string Title { get; set; }

        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("is_top")] public bool IsTop { get; set; }

        [JsonProperty("is_public")] public bool IsPublic { get; set; }
    }
}
