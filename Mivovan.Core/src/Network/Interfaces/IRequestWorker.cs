using System;
using System.Net.Http;
using System.Threading.Tasks;
using Mivovan.Core.Network.Models;

namespace Mivovan.Core.Network.Interfaces
{
    /// <summary>
    /// Interface for HTTP requests to the network through HttpClient.
    /// </summary>
    public interface IRequestWorker
    {
        /// <summary>
        /// Asynchronous request
        /// </summary>
        /// <param name="uri">URI for requests</param>
        /// <param name="method">HTTP Method</param>
        /// <param name="token">Key to auth.</param>
        /// <returns>String result</returns>
        Task<string> SendRequest(Uri uri, HttpMethod method, string json = null, Token token = null, string accountId = null);
    }
}
