/*
 * Downloads a url to a local file path, with a forceLoad flag, an IsWorking flag and Stop.
 */
using System.Threading.Tasks;

namespace Mivovan.Core.Services.DownloadService
{
    public interface IFileDownloader
    {
        bool IsWorking { get; }

        Task Start(string url, string localfilepath, bool forceLoad);
        void Stop();
    }
}
