/*
 * Holds product types as a bare list of id and name pairs; the list type has no members of its own
 * and also counts as a network response.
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
    public class ShopTypesResponse : List<ProductType>, INetworkResponse
    {
    }

    public class ProductType : BaseModel
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("name")] public string Name { get; set; }
    }
}
