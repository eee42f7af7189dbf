/*
 * Generic CRUD repository over the single shared connection in SQLiteRepositoryConnection. Each
 * call runs its sqlite-net operation inside TryCatchLock, which locks on that connection object so
 * calls from different threads run one at a time, and rethrows any exception unchanged.
 * SQLiteRepositoryConnection.Init must have run first, because the connection is null until then.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Mivovan.Core.Services.DataBase.@interface;
using SQLite;

namespace Mivovan.Core.Services.DataBase
{
    public class SQLiteEntityRepository<T> : IEntityRepository<T> where T : IEntity, new()
    {
        public virtual bool Exists(int id)
        {
            return TryCatchLock(() =>
            {
                // True when at least one row has the given Id.
                return SQLiteRepositoryConnection.Connection.Table<T>().Count(b => b.Id == id) > 0;
            });
        }

        public virtual IEnumerable<T> GetWhere(Expression<System.Func<T, bool>> predicate)
        {
            return TryCatchLock(()=> SQLiteRepositoryConnection.Connection.Table<T>().Where(predicate));
        }

        public virtual T Get(int id)
        {
            return TryCatchLock(()=> SQLiteRepositoryConnection.Connection.Find<T>(id));
        }

        public virtual void DeleteAll()
        {
            TryCatchLock(() => SQLiteRepositoryConnection.Connection.DeleteAll<T>());
        }

        public virtual void DeleteWhere(Expression<System.Func<T, bool>> predicate)
        {
            TryCatchLock(() => SQLiteRepositoryConnection.Connection.Table<T>().Delete(predicate));
        }

        public virtual void Update(T entity)
        {
            // Id 0 marks an entity that was never saved, so it is inserted; any other Id updates
            // the existing row.
            TryCatchLock(() => entity.Id == 0 ?
                SQLiteRepositoryConnection.Connection.Insert(entity) : SQLiteRepositoryConnection.Connection.Update(entity));
        }

        public virtual IEnumerable<T> GetAll()
        {
            return TryCatchLock(() => SQLiteRepositoryConnection.Connection.Table<T>());
        }

        public virtual void Create(T entity)
        {
            TryCatchLock(() => SQLiteRepositoryConnection.Connection.Insert(entity));
        }

        public virtual void Delete(T entity)
        {
            TryCatchLock(() => SQLiteRepositoryConnection.Connection.Delete(entity));
        }

        public virtual void Delete(int id)
        {
            TryCatchLock(() => SQLiteRepositoryConnection.Connection.Delete<T>(id));
        }

        public int Count(Expression<System.Func<T, bool>> func = null)
        {
            // A null predicate counts the whole table.
            return TryCatchLock(() => func == null ? SQLiteRepositoryConnection.Connection.Table<T>().Count() : SQLiteRepositoryConnection.Connection.Table<T>().Count(func));
        }

        /// <summary>
        /// The lock object is the connection itself, which every repository type shares, so all
        /// entity types serialise on this one lock.
        /// </summary>
        private TOut TryCatchLock<TOut>(System.Func<TOut> func)
        {
            try
            {
                lock (SQLiteRepositoryConnection.Connection)
                {
                    return func.Invoke();
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
