/*
 * Registration reply: the created record under "data" and a list of errors.
 */
using System.Collections.Generic;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Mivovan.Core.Network.Models
{
    public class RegistrationResponse : INetworkResponse
    {
        [JsonProperty("data")]
        public RegistrationData Data { get; set; }

        /// <summary>
        /// There is no JsonProperty here, so Newtonsoft.Json matches the "error" key by the
        /// property name itself.
        /// </summary>
        public List<Error> error { get; set; }
    }
}
