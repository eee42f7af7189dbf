/*
 * Exposes MoveNext, a parameterless call that returns nothing.
 */
namespace Mivovan.Core.Services.DownloadService
{
    public interface IDownloadGetNext
    {
        void MoveNext();
    }
}
