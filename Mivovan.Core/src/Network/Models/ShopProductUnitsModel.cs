/*
 * Models a GET of the shop units route on the api host, whose reply has a units list and a total
 * count kept as a string. Each Unit has an id, an optional number and a public flag.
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
    [RequestAttribute(HttpMethodEnum.Get, "api.{baseurl}/api/units")]
    public class ShopUnitsRequest : INetworkRequest
    {
    }

    public class ShopUnitsResponse : INetworkResponse
    {
        [JsonProperty("units")] public UnitCollectionResponse UnitCollectionResponse { get; set; }

        [JsonProperty("total_count")] public string TotalCount { get; set; }
    }

    public class UnitCollectionResponse : List<Unit>
    {
        public UnitCollectionResponse(IEnumerable<Unit> result)
        {
            if (result == null) return;
            foreach (var element in result)
                Add(element);
        }
    }

    public class Unit : BaseModel
    {
        [JsonProperty("id")] public string Id { get; set; }

        /// <summary>
        /// A negative Number gives "Класс", so Filter's placeholder with Number -1 gets that label;
        /// 5 gives "5", and a null Number gives an empty string because the lifted comparison with
        /// 0 is false.
        /// </summary>
        public string Name => Number < 0 ? "Класс" : Number.ToString();

        [JsonProperty("number")] public int? Number { get; set; }

        [JsonProperty("is_public")] public bool IsPublic { get; set; }
    }
}
