/*
 * GET request for the author list on the api. host, with no body and no members.
 */
using Mivovan.Core.Network.Common;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Get, "api.{baseurl}/api/authors")]
    public class ShopAuthorsRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
    }
}
