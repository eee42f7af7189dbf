/*
 * Selects which HttpClientHandler IHttpClientHandlerProvider.GetHandler returns: web container,
 * download service, request worker or global.
 */
namespace Mivovan.Core.Network
{
    public enum HttpClientHandlerType
    {
        WebContainer,
        DownloadService,
        RequestWorker,
        Global
    }
}
