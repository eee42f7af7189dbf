/*
 * Author record from the shop that also builds a one-line display name from its name parts.
 */
using Mivovan.Core.Models;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{

    public class Author : BaseModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }

        /// <summary>
        /// Description and photo are typed as object, so any JSON value, including null or a nested
        /// object, is taken without conversion.
        /// </summary>
        [JsonProperty("description")]
        public object Description { get; set; }

        [JsonProperty("photo")]
        public object Photo { get; set; }

        [JsonProperty("is_public")]
        public bool IsPublic { get; set; }

        public string FullName
        {
            get
            {
                if (string.IsNullOrEmpty(LastName))
                    return "";

                // Builds last name, then each given name followed by a dot. LastName "Lee",
                // FirstName "A", MiddleName "B" gives "Lee A. B.". An empty FirstName also drops
                // MiddleName, giving "Lee". An empty LastName returns "" whatever else is set.
                return $"{LastName}{(string.IsNullOrEmpty(FirstName) ? "" : $" {FirstName}.{(string.IsNullOrEmpty(MiddleName) ? "" : $" {MiddleName}.")}")}";
            }

        }
    }
}
