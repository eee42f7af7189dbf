/*
 * Lists the HTTP verbs the network layer can name, from Get to Patch.
 */
namespace Mivovan.Core.Network.Common
{
    public enum HttpMethodEnum
    {
        Get,
        Post,
        Put,
        Delete,
        Patch
    }
}
