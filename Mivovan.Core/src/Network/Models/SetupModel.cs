/*
 * Models a parameterless GET of the setup route and its reply, a bare JSON list of id, key and
 * value strings. The list is held in a list type that also counts as a network response.
 */
#region

using System.Collections.Generic;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

#endregion

namespace Mivovan.Core.Network.Models
{
    [RequestAttribute(HttpMethodEnum.Get, "{baseurl}/api/v1/mobile/setup/")]
    public class SetupRequest : INetworkRequest
    {
    }

    public class SetupCollectionResponse : List<SetupResponse>, INetworkResponse
    {
        /// <summary>
        /// Copies each entry in order; a null sequence leaves the list empty.
        /// </summary>
        public SetupCollectionResponse(IEnumerable<SetupResponse> result)
        {
            if (result == null) return;
            foreach (var element in result)
                Add(element);
        }
    }

    public class SetupResponse
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("key")] public string Key { get; set; }

        [JsonProperty("value")] public string Value { get; set; }
    }
}
