/*
 * GET whose URL holds {catalogId} and {searchText} placeholders; the class has no properties
 * carrying values for them.
 */
using Newtonsoft.Json;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network
{
    [Request(HttpMethodEnum.Get, "api.{baseurl}/api/catalogs/{catalogId}/search?query={searchText}")]
    public class SearchRequest : INetworkRequest
    {
    }
}
