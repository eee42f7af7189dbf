/*
 * Generic CRUD contract over IEntity types, with lookups by int id and LINQ expression predicates
 * for filtered reads, deletes and counts.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Mivovan.Core.Services.DataBase.@interface
{
    /// <summary>
    /// The new() constraint lets implementations create T instances themselves.
    /// </summary>
    public interface IEntityRepository<T> where T : IEntity, new()
    {
        IEnumerable<T> GetAll();
        bool Exists(int id);
        IEnumerable<T> GetWhere(Expression<Func<T, bool>> predicate);
        T Get(int id);
        void Create(T entity);
        void Delete(int id);
        void Delete(T entity);
        void DeleteAll();
        void DeleteWhere(Expression<Func<T, bool>> predicate);
        void Update(T entity);
        int Count(Expression<Func<T, bool>> func = null);
    }
}
