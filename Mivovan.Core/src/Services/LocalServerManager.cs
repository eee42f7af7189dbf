/*
 * A manager that does nothing: ResetRequests is empty, and TryToStart and TryToStop always return
 * true.
 */
namespace Mivovan.Core.Services
{
    public class LocalServerManager : ILocalServerManager
    {
        public void ResetRequests()
        {
        }

        public bool TryToStart()
        {
            return true;
        }

        public bool TryToStop()
        {
            return true;
        }
    }
}
