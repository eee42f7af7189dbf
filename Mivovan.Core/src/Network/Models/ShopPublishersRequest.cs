/*
 * GET request for the publisher list on the api. host, with no body and no members.
 */
using Mivovan.Core.Network.Common;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Get, "api.{baseurl}/api/publishers")]
    public class ShopPublishersRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
    }
}
