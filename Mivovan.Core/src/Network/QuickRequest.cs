/*
 * PUT to the cart quick path, shaped like CartAddRequest: Cart is written under the "cart" JSON
 * key.
 */
using Newtonsoft.Json;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network
{
    [Request(HttpMethodEnum.Put, "api.{baseurl}/api/shop/orders/cart/quick")]
    public class QuickRequest : INetworkRequest
    {        

        [JsonProperty("cart")]        
        public Cart Cart { get; set; }
    }
}
