/*
 * Starts and stops a local server, reporting each as a bool, and resets its requests.
 */
namespace Mivovan.Core.Services
{
    public interface ILocalServerManager
    {
        bool TryToStart();
        bool TryToStop();
        void ResetRequests();
    }
}
