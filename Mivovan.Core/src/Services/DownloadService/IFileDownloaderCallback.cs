/*
 * Receives a downloader's status with optional error text, its progress as percent and position,
 * and its size.
 */
namespace Mivovan.Core.Services.DownloadService
{
    public interface IFileDownloaderCallback
    {
        void OnStatusChanged(DownloadStatus status, string error = null);
        void OnDownloadProgressChanged(double percent, double position);
        void OnSizeChanged(long size);
    }
}
