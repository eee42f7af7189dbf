/*
 * GET with no properties to the notepad notes path; the Request attribute alone supplies it.
 */
using Newtonsoft.Json;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network
{
    [Request(HttpMethodEnum.Get , "{baseurl}/api/v1/mobile/notepad/notes/")]
    public class NoteRequest : INetworkRequest
    {
    }
}
