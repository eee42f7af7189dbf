/*
 * A GET request for one shop product that carries no body fields. Only its Request attribute
 * supplies the method and a URI with a {productId} placeholder.
 */
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models;


namespace Mivovan.Core.Services.Network.Models
{
    [Request(HttpMethodEnum.Get, uri: "api.{baseurl}/api/shop/products/{productId}")]
    public class ProductRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
        public ProductRequest()
        {
        }
    }
}
