/*
 * Reports connectivity: whether a network is up, whether it is Wi-Fi, and HasModule.
 */
namespace Mivovan.Core.Network.Interfaces
{
    public interface INetworkConnection
    {
        bool CheckNetworkConnection();
        bool IsWiFiConnection();
        bool HasModule();
    }
}
