/*
 * The shape of an error response read with Json.NET: each key in "errors" maps to a list of code
 * and message pairs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mivovan.Core.Services.Network.Models.Error{
    public class CustomErrorResponse
    {
        [JsonProperty("errors")]
        public Dictionary<string, List<ErrorCode>> Errors { get; set; }

    }

    public class ErrorCode
    {
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
