namespace Mivovan.Core.Network.Models.interfaces
{
    /// <summary>
    /// Marks a response DTO that RequestManager deserialises; no members are needed.
    /// </summary>
    public interface INetworkResponse
    {
    }
}
