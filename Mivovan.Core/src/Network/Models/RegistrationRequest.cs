/*
 * Registration request and the nested types used around it. RegistrationRequest posts one User
 * under the "user" key to the users endpoint. RegistrationData, with its Attributes and Info, is
 * the shape RegistrationResponse reads back under "data".
 */
using Mivovan.Core.Network.Common;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
	public class RegistrationData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("attributes")]
        public Attributes Attributes { get; set; }

    }

    [Request(HttpMethodEnum.Post, "api.{baseurl}/api/users")]
    public class RegistrationRequest : Mivovan.Core.Network.Models.interfaces.INetworkRequest
    {
        [JsonProperty("user")]
        public User User { get; set; }

    }

	public class User
	{
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// The role id is kept as a string under registration_role_id, while Attributes uses the
        /// shorter key role_id.
        /// </summary>
        [JsonProperty("registration_role_id")]
        public string RegistrationRoleId { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }
	}

    public class Attributes
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("role_id")]
        public string RoleId { get; set; }

        [JsonProperty("info")]
        public Info Info { get; set; }

    }

    /// <summary>
    /// Info uses keys without underscores (firstname, secondname, lastname), unlike User's
    /// first_name and last_name, so the two types do not read each other's JSON.
    /// </summary>
    public class Info
    {
        [JsonProperty("firstname")]
        public string FirstName { get; set; }

        [JsonProperty("secondname")]
        public string SecondName { get; set; }

        [JsonProperty("lastname")]

        public string LastName { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

    }
}
