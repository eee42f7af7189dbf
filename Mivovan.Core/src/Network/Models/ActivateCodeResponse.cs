/*
 * Reply to the activation request; only the "status" string is read from the JSON.
 */
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    public class ActivateCodeResponse : INetworkResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
