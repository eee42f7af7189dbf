/*
 * Carries note lists in two shapes: NotesResponse reads them from a JSON "results" array, and
 * NotesCollectionResponse copies any NoteServer sequence into itself as a plain list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json.Serialization;
using Mivovan.Core.Network;

namespace Mivovan.Core.Network
{
    public class NotesResponse : INetworkResponse
    {
        [JsonProperty("results")]
        public List<NoteServer> Results { get; set; }
    }

    /// <summary>
    /// A null source yields an empty list instead of throwing.
    /// </summary>
    public class NotesCollectionResponse : List<NoteServer>, INetworkResponse
    {
        public NotesCollectionResponse(IEnumerable<NoteServer> result)
        {
            if (result == null)
            {
                return;
            }

            // Copies entries in source order, keeping duplicates and null items as they are.
            foreach (var book in result)
            {
                this.Add(book);
            }
        }
    }
}
