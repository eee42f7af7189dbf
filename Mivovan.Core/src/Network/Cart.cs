/*
 * Wraps the product id list that the cart add, delete and quick requests carry under "cart".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mivovan.Core.Network
{
    public class Cart
    {
        [JsonProperty("product_ids")]
        public List<string> Products { get; set; }
    }
}
