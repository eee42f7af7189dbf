/*
 * Platform-supplied client id and secret, each with a separate test pair.
 */
namespace Mivovan.Core.Models.Interfaces
{
    public interface IPlatformAppConst
    {
        string ClientId { get; }
        string ClientSecret { get; }
        string ClientIdTest { get; }
        string ClientSecretTest { get; }
    }
}
