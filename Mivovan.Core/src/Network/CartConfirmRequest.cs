/*
 * PUT to the cart confirm path with no properties, so only the Request attribute's method and URL
 * matter.
 */
using Newtonsoft.Json;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network
{
    [Request(HttpMethodEnum.Put, "api.{baseurl}/api/shop/orders/cart/confirm")]
    public class CartConfirmRequest : INetworkRequest
    {    
    }
}
