using System.Net.Http;
using System.Threading;

namespace Mivovan.Core.Services.Container.Interfaces
{
    /// <summary>
    /// Synchronous: it returns HttpResponseMessage rather than a Task. token is an optional
    /// CancellationTokenSource, not a CancellationToken.
    /// </summary>
    public interface IHttpMessageResponse
    {
        /// <summary>
        /// Return response from HttpClient
        /// </summary>
        /// <param name="request">Request for http</param>
        /// <param name="httpClient">Http client that will process request</param>
        /// <param name="token">Token for cancel. If CancelToken not set.</param>
        /// <returns>HttpResponseMessage from request.</returns>
        HttpResponseMessage GetResponseMessage(HttpRequestMessage request, HttpClient httpClient,
            CancellationTokenSource token = null);
    }
}
