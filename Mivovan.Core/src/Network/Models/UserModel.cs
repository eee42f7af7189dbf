/*
 * Defines a GET of one user's profile by {userId} and its snake_case JSON reply, along with a
 * plain UserInfo holder and an error shape. UserInfoResponse and UserInfo share most field names.
 * The holder also has SecondName and IsUserActive, which the reply does not carry.
 */
#region

using Mivovan.Core.Models;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

#endregion

namespace Mivovan.Core.Network.Models
{
    public class UserInfo
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Phone { get; set; }
        public string Country { get; set; }
        public string CityName { get; set; }
        public string BirthDay { get; set; }
        public string Role { get; set; }
        public string AvatarUrl { get; set; }

        public string SecondName { get; set; }
        public string Gender { get; set; }

        /// <summary>
        /// Defaults to false; no field of UserInfoResponse corresponds to it.
        /// </summary>
        public bool IsUserActive { get; set; }
    }

    [RequestAttribute(HttpMethodEnum.Get, "{baseurl}/api/v1/mobile/user/{userId}/")]
    public class UserInfoRequest : INetworkRequest
    {
    }

    public class UserInfoResponse : INetworkResponse
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("email")] public string Email { get; set; }

        [JsonProperty("last_name")] public string LastName { get; set; }

        [JsonProperty("first_name")] public string FirstName { get; set; }

        [JsonProperty("middle_name")] public string MiddleName { get; set; }

        [JsonProperty("phone")] public string Phone { get; set; }

        [JsonProperty("country")] public string Country { get; set; }

        [JsonProperty("city_name")] public string CityName { get; set; }

        /// <summary>
        /// The birthday stays a raw string; no date parsing happens here.
        /// </summary>
        [JsonProperty("birthday")] public string BirthDay { get; set; }

        [JsonProperty("gender")] public string Gender { get; set; }

        [JsonProperty("role")] public string Role { get; set; }

        [JsonProperty("avatar_url")] public string AvatarUrl { get; set; }
    }

    public class Error
    {
        /// <summary>
        /// The key "pointer" is read as an object that itself holds a "pointer" string, so the
        /// expected JSON nests the same key twice.
        /// </summary>
        [JsonProperty("pointer")] public ErrorProperty ErrorProperty { get; set; }

        [JsonProperty("detail")] public string Detail { get; set; }
    }

    public class ErrorProperty
    {
        [JsonProperty("pointer")] public string Pointer { get; set; }
    }
}
