/*
 * Reuses every BookmarkServer field as a response type by also implementing INetworkResponse.
 */
using Newtonsoft.Json;
using Mivovan.Core.Network.Models.interfaces;
using Mivovan.Core.Network;

namespace Mivovan.Core.Network
{
    public class BookmarkCreateResponse : BookmarkServer, INetworkResponse
    {
    }
}
