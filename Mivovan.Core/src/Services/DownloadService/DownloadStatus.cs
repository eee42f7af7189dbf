/*
 * Download states: waiting, downloading, complete, error or stopped.
 */
namespace Mivovan.Core.Services.DownloadService
{
    public enum DownloadStatus
    {
        Wait,
        Downloading,
        Complete,
        Error,
        Stop
    }
}
