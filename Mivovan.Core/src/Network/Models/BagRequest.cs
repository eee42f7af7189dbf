/*
 * GET request for the books endpoint with no body; the class declares no members.
 */
using Mivovan.Core.Network.Common;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Get, "{baseurl}/api/v1/mobile/books/")]
    public class BagRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
    }
}
