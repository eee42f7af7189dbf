/*
 * Internal DELETE request for a note; the URL template has an {id} segment and the class declares
 * no members.
 */
using Mivovan.Core.Network.Common;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Delete, "{baseurl}/api/v1/mobile/notepad/notes/{id}/")]
    internal class NoteDeleteRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
    }
}
