using System.Net;

namespace Mivovan.Core.Network.Proxy
{
    /// <summary>
    /// Interface for WebProxy, WebProxy is necessary for network through the proxy server.
    /// </summary>
    public interface IProxyService
    {
        /// <summary>
        /// Create WebProxy object.
        /// </summary>
        /// <param name="proxyUrl">URL of proxy server</param>
        /// <param name="port">Port of proxy server</param>
        /// <param name="login">Login for auth.</param>
        /// <param name="password">Password for auth.</param>
        /// <returns>WebProxy</returns>
        IWebProxy GetWebProxyForUri(string proxyUrl, string port, string login, string password);
    }
}
