/*
 * Opens a full url as an external link and supplies an HttpClientHandler.
 */
using System.Net.Http;

namespace Mivovan.Core.Services.Interfaces
{
    public interface IExternalLinkHandler
    {
        void OpenLink(string fullUrl);
        HttpClientHandler GetHttpClientHandler();
    }
}
