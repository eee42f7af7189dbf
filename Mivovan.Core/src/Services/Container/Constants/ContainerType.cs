/*
 * Classifies a book container by storage kind and includes an Unsupported member.
 */
namespace Mivovan.Core.Services.Container.Constants
{
    public enum ContainerType
    {
        Azbuka,
        Zip,
        Folder,
        Web,
        Unsupported
    }
}
