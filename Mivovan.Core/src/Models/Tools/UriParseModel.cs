/*
 * Result of URI parsing; ToString serialises all three properties to JSON with Newtonsoft.Json,
 * including OpenMode, which ParseUri never sets.
 */
using Newtonsoft.Json;

namespace Mivovan.Core.Models.Tools
{
    public struct UriParseModel
    {
        public string OpenMode { get; set; }
        public string Udid { get; set; }
        public string ContentUrl { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
