/*
 * Holds one process-wide SQLite connection: the first Init call sets it, later calls are ignored,
 * and it reads null until then.
 */
using SQLite;

namespace Mivovan.Core.Services.DataBase
{
    public static class SQLiteRepositoryConnection
    {
        private static volatile SQLiteConnection _connection;
        public static SQLiteConnection Connection { get { return _connection; } }

        public static void Init(SQLiteConnection connection)
        {
            if (_connection == null)
            {
                _connection = connection;
            }
        }
    }
}
