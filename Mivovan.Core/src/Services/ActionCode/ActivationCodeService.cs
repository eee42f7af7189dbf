/*
 * Passes an activation code straight to the network service and returns that call's task, so
 * awaiting ActivateCode awaits the network request itself.
 */
using Mivovan.Core.Network;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.ActionCode
{
    public class ActivationCodeService : IActivationCodeService
    {
        private readonly INetworkService _networkService;
        public ActivationCodeService(INetworkService networkService)
        {
            _networkService = networkService;
        }
        public Task ActivateCode(string code)
        {
            return _networkService.ActivateCode(code);
        }
    }
}
