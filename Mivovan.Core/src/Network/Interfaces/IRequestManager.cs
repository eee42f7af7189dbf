using System.Collections.Generic;
using System.Threading.Tasks;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network.Interfaces
{
    /// <summary>
    /// Interface for manage requests.
    /// </summary>
    public interface IRequestManager
    {
        /// <summary>
        /// Make asynchronous request.
        /// </summary>
        /// <typeparam name="T">Type of Response that should be returned by request</typeparam>
        /// <param name="request">Network request</param>
        /// <param name="templateValues">Values for parsing the request template</param>
        /// <param name="token">Key for auth.</param>
        Task<Response<T>> Request<T>(INetworkRequest request, Token token = null, Dictionary<string, string> templateValues = null, string accountId = null) where T : INetworkResponse;
    }
}
