/*
 * Opens the app's SQLite database file in the configured folder, first creating the folder and
 * blocking until that finishes.
 */
using System.IO;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.KeySource.Interfaces;
using SQLite;

namespace Mivovan.Core.Services.DataBase
{
    public class SqLiteImplementation : ISQLite
    {
        private readonly IFileStorageConfig _fileStorageConfig;
        private readonly IFileManager _fileManager;

        public SqLiteImplementation(IFileStorageConfig fileStorageConfig, IFileManager fileManager)
        {
            _fileStorageConfig = fileStorageConfig;
            _fileManager = fileManager;
        }

        public SQLiteConnection GetConnection()
        {
            _fileManager.EnsureFolderExists(_fileStorageConfig.SQLiteDatabaseFolder).GetAwaiter().GetResult();

            var sqliteFilename = "LECTASQLite.db3";

            // ReadWrite with Create opens the file or makes it; FullMutex and SharedCache set
            // SQLite's threading and cache modes, and the final true stores DateTime values as
            // ticks.
            return new SQLiteConnection(Path.Combine(_fileStorageConfig.SQLiteDatabaseFolder, sqliteFilename),
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.SharedCache, true);
        }
    }
}
