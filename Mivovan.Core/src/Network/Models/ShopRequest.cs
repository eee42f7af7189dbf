/*
 * Shop search GET request. The URL template carries placeholders for page, per_page and query,
 * plus unit, subject, publisher and author filters; the class declares no members.
 */
using Mivovan.Core.Network.Common;

namespace Mivovan.Core.Network.Models
{
    [Request(HttpMethodEnum.Get, "api.{baseurl}/api/shop/products/search.json?page={page}&per_page={per_page}&filter[query]={query}&filter[unit_ids]={unit}&filter[subject_ids]={subject}&filter[publisher_ids]={publisher}&filter[author_ids]={author}")]
    public class ShopRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
    }
}
