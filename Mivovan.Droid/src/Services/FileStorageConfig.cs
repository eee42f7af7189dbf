using System.IO;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;

namespace Mivovan.Droid.Services
{
    /// <summary>
    /// The database and the books are kept in the app's private files folder.
    /// </summary>
    public class FileStorageConfig : IFileStorageConfig
    {
        public string SQLiteDatabaseFolder => Android.App.Application.Context.FilesDir.AbsolutePath;

        public string BookStorageFolder => Path.Combine(SQLiteDatabaseFolder, Paths.BundlesStorageFolder);
    }
}
