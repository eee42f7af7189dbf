// Stand-in for the VirtualFileSystem API of the SharpZipLib.Portable fork (not served; SharpZipLib
// 1.4.2 has no such API and opens archives through System.IO itself). The app hands in a file
// system and sets it as the current one before opening a ZipFile; this keeps it as Current.
namespace ICSharpCode.SharpZipLib.VirtualFileSystem
{
    /// <summary>The platform file system the app registers; the app calls no member of it.</summary>
    public interface IVirtualFileSystem
    {
    }

    public static class VFS
    {
        public static IVirtualFileSystem Current { get; private set; }

        public static void SetCurrent(IVirtualFileSystem fileSystem)
        {
            Current = fileSystem;
        }
    }
}
