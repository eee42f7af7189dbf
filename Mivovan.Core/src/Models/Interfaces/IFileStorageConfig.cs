/*
 * Supplies the folders for the SQLite database and for stored books.
 */
namespace Mivovan.Core.Models.Interfaces
{
    public interface IFileStorageConfig
    {
        string SQLiteDatabaseFolder { get; }
        string BookStorageFolder { get; }
    }
}
