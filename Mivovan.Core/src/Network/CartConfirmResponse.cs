/*
 * Holds the id and state strings of a cart confirmation; Json.NET skips any other JSON keys by
 * default.
 */
using Newtonsoft.Json;
using Mivovan.Core.Network.Models.interfaces;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Common;
using Mivovan.Forms.Core.Services;

namespace Mivovan.Core.Network
{
    public class CartConfirmResponse: INetworkResponse
    {        
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }
    }
}
