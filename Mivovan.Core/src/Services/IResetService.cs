/*
 * Clears book covers, the web cache or offline Efu data, and builds a log package.
 */
namespace Mivovan.Core.Services
{
    public interface IResetService
    {
        void ResetBookCovers();
        void ResetWebCache();
        void ResetOfflineEfu();
        void MakeLogPackage();
    }
}
