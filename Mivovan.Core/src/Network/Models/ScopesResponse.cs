/*
 * Reply holding one "scopes" value as a single string in a public field.
 */
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    public class ScopesResponse : INetworkResponse
    {
        [JsonProperty("scopes")]
        public string Scopes;
    }
}
