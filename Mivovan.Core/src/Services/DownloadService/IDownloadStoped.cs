/*
 * Receives the udid of a book through OnStoped.
 */
namespace Mivovan.Core.Services.DownloadService
{
    public interface IDownloadStoped
    {
        void OnStoped(string bookUdid);
    }
}
