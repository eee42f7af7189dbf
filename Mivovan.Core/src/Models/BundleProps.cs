/*
 * JSON description of a bundle's files. Each of the four entries is a type and value pair mapped
 * from snake_case keys by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Mivovan.Core.Models
{
    public class BundleProps
    {
        [JsonProperty("main_file")]
        public TypeFile MainFile;

        [JsonProperty("spine_index")]
        public TypeFile SpineIndex;

        [JsonProperty("search_index")]
        public TypeFile SearchIndex;

        [JsonProperty("mime_type")]
        public TypeFile MimeType;
    }

    public class TypeFile
    {
        [JsonProperty("type")]
        public string type;

        [JsonProperty("value")]
        public string value;
    }
}
