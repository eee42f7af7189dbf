/*
 * GET request with no body; its Request attribute alone supplies the book-search URI template.
 */
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Get, "{baseurl}/api/v1/mobile/books/?code={nomenklatura}")]
    class BookSearchRequest : INetworkRequest
    {
    }
}
