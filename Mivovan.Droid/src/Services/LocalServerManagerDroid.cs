using Mivovan.Core.Services;

namespace Mivovan.Droid.Services
{
    /// <summary>
    /// Starts and stops the local HTTP server for the reader; each start takes a new free port.
    /// </summary>
    public class LocalServerManagerDroid : ILocalServerManager
    {
        private readonly LocalHttpServer _server;

        public LocalServerManagerDroid(LocalHttpServer server)
        {
            _server = server;
        }

        public bool TryToStart()
        {
            if (!_server.IsStarted())
                _server.Start();
            return _server.IsStarted();
        }

        public bool TryToStop()
        {
            if (_server.IsStarted())
                _server.Stop();
            return !_server.IsStarted();
        }

        public void ResetRequests()
        {
            _server.ResetRequests();
        }
    }
}
