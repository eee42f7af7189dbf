/*
 * GET to the cart path with no properties; its method and URL come only from the Request
 * attribute.
 */
using Newtonsoft.Json;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Common;
using Mivovan.Forms.Core.Services;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network
{
    [Request(HttpMethodEnum.Get, "api.{baseurl}/api/shop/orders/cart")]
    public class CartRequest : INetworkRequest
    {    
    }
}
