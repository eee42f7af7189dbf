/*
 * Internal POST request that wraps one NoteServer object under the JSON key "note" for the notes
 * endpoint.
 */
using Mivovan.Core.Network.Common;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Post, "{baseurl}/api/v1/mobile/notepad/notes/")]
    internal class NoteCreateRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
        [JsonProperty("note")]
        public NoteServer Note;
    }
}
