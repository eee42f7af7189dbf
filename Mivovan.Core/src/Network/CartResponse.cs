/*
 * Deserializes a cart: id, state, two timestamps, sum, discount and its Product list, with
 * property names matching the JSON keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Mivovan.Core.Network.Models.interfaces;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Common;
using Mivovan.Forms.Core.Services;

namespace Mivovan.Core.Network
{
    public class CartResponse: INetworkResponse
    {
        [JsonProperty("id")] 
        public string id { get; set; }

        [JsonProperty("state")]
        public string state { get; set; }

        /// <summary>
        /// Nullable, so a null or missing timestamp reads as null instead of failing or becoming
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime? created_at { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? updated_at { get; set; }

        /// <summary>
        /// A missing sum or discount stays 0, so zero cannot be told apart from absent.
        /// </summary>
        [JsonProperty("sum")]
        public float sum { get; set; }

        [JsonProperty("discount")]
        public int discount { get; set; }

        [JsonProperty("products")]
        public IList<Product> products { get; set; }
    }
}
