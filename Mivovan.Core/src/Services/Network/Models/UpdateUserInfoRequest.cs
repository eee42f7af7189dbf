/*
 * A PATCH request that sends the user's info under a "user" JSON key to the endpoint named by the
 * {userId} placeholder.
 */
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;


namespace Mivovan.Core.Services.Network.Models
{
    [Request(HttpMethodEnum.Patch, uri: "api.{baseurl}/api/users/{userId}")]
    public class UpdateUserInfoRequest : INetworkRequest
    {
        [JsonProperty("user")]
        public UserInfoResponse User { get; set; }
    }
}
