/*
 * Internal DELETE request whose URL template has an {id} segment; the class declares no members.
 */
using Mivovan.Core.Network.Common;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Delete,"{baseurl}/api/v1/mobile/notepad/bookmarks/{id}/")]
    internal class BookmarkDeleteRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
    }
}
