// Stand-in for java.io.File (Mono.Android's Java.IO): a path on this machine's file system.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>Free bytes on the volume holding this path (0 when it can't be found, as in Java).</summary>
        public long FreeSpace
        {
            get
            {
                try { return new DriveInfo(AbsolutePath).AvailableFreeSpace; }
                catch (System.Exception) { return 0; }
            }
        }

        public override string ToString() => Path;
    }
}
