/*
 * Models a GET of the v2 accounts route on the api host. The reply is a bare JSON list, and each
 * item gives an account id, its user id and whether it is a company.
 */
#region

using System.Collections.Generic;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

#endregion

namespace Mivovan.Core.Network.Models
{
    [RequestAttribute(HttpMethodEnum.Get, "api.{baseurl}/api/v2/accounts")]
    public class UsersMeAccountsRequest : INetworkRequest
    {
    }

    public class UsersMeAccountsResponse : List<UsersMeAccountsItem>, INetworkResponse
    {
    }

    public class UsersMeAccountsItem
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("is_company")] public bool IsCompany { get; set; }

        [JsonProperty("user_id")] public string UserId { get; set; }
    }
}
