/*
 * Notified through OnLowSpace, a parameterless call.
 */
namespace Mivovan.Core.Services.DownloadService
{
    public interface ILowSpaceCallback
    {
        void OnLowSpace();
    }
}
