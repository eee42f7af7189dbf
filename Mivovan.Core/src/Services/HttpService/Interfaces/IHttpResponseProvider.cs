using System.Threading;

namespace Mivovan.Core.Services.HttpService.Interfaces
{
    /// <summary>
    /// Works on IRequest and IResponse instead of HttpClient types, and returns synchronously.
    /// </summary>
    public interface IHttpResponseProvider
    {
        /// <summary>
        /// Return response from HttpClient
        /// </summary>
        /// <param name="request">Request for http</param>
        /// <param name="tokenSource">Token for cancel. If CancelToken not set.</param>
        /// <returns>Response from request.</returns>
        IResponse GetResponse(IRequest request,
            CancellationTokenSource tokenSource = null);
    }
}
