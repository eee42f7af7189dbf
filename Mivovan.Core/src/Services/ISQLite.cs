/*
 * Hands out a SQLiteConnection from the sqlite-net library.
 */
using SQLite;

namespace Mivovan.Core.Services
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
