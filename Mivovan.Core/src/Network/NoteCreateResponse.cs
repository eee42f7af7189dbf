/*
 * Reuses every NoteServer field as a response type by also implementing INetworkResponse.
 */
using Newtonsoft.Json;
using Mivovan.Core.Network.Models.interfaces;


namespace Mivovan.Core.Network
{
    public class NoteCreateResponse : NoteServer, INetworkResponse
    {
        
    }
}
