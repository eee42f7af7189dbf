using ICSharpCode.SharpZipLib.VirtualFileSystem;

namespace Mivovan.Droid.Services
{
    /// <summary>
    /// The device's file system for zip containers; archives are opened by path through System.IO.
    /// </summary>
    public class VirtualFileSystemDroid : IVirtualFileSystem
    {
    }
}
