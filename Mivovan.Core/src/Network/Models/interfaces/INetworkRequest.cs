namespace Mivovan.Core.Network.Models.interfaces
{
    /// <summary>
    /// Marks a request DTO. RequestManager reads its [Request] attribute and serialises it; no members are needed.
    /// </summary>
    public interface INetworkRequest
    {
    }
}
