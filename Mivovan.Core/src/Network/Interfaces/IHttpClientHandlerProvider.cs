using System.Net.Http;

namespace Mivovan.Core.Network.Interfaces
{
    /// <summary>
    /// Interface for provide instance of the HttpClientHandler.
    /// </summary>
    public interface IHttpClientHandlerProvider
    {
        /// <summary>
        /// Provide instance of HttpClientHandler.
        /// </summary>
        /// <param name="type">Type of HttpClientHandler.</param>
        /// <returns>HttpClientHandler</returns>
        HttpClientHandler GetHandler(HttpClientHandlerType type);
    }
}
