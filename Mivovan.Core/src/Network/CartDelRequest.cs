/*
 * Uses PATCH, not PUT like the add and quick requests, for the cart delete path; Cart is written
 * under "cart".
 */
using Newtonsoft.Json;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network
{
    [Request(HttpMethodEnum.Patch, "api.{baseurl}/api/shop/orders/cart/del")]
    public class CartDelRequest : INetworkRequest
    {        

        [JsonProperty("cart")]        
        public Cart Cart { get; set; }
    }
}
