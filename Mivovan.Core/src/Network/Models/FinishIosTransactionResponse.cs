/*
 * Reply to the receipt notification; only the "result" string is read.
 */
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    public class FinishIosTransactionResponse : INetworkResponse
    {
        [JsonProperty("result")]
        public string Result { get; set; }
    }
}
