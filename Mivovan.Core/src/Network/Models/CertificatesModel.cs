/*
 * Describes a GET of the mobile certificates route, which has no parameters of its own, and the
 * JSON it returns. The reply is a result object with status and success strings, plus a data block
 * that holds an integer certificates count.
 */
#region

using Mivovan.Core.Models;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

#endregion

namespace Mivovan.Core.Network.Models
{
    [RequestAttribute(HttpMethodEnum.Get, "{baseurl}/api/v1/mobile/certificates/")]
    public class CertificatesRequest : INetworkRequest
    {
    }

    public class CertificatesResponse : INetworkResponse
    {
        [JsonProperty("result")] public LicenseData License { get; set; }
    }

    public class LicenseData
    {
        [JsonProperty("status")] public string Status;

        [JsonProperty("success")] public string Success;

        [JsonProperty("data")] public CertData Data;
    }

    public class CertData
    {
        [JsonProperty("certificates")] public int Certificates;
    }
}
