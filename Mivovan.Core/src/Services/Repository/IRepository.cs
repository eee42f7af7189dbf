/*
 * Single access point to the database tables, with one IEntityRepository per entity type. The
 * types cover auth, demo books, books, shop items, bookmarks, users, notes, the bookmark and note
 * queue tables, and the payment queue.
 */
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.DataBaseEntity;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.DataBase.@interface;

namespace Mivovan.Core.Services.Repository
{
    /// <summary>
    /// Repository for access to various entities from the data base.
    /// </summary>
    public interface IRepository
    {
        IEntityRepository<AuthEntity> AuthEntityRepository { get; }
        IEntityRepository<DemoBookEntity> DemoBookRepository { get; }
        IEntityRepository<BookEntity> BookRepository { get; }
        IEntityRepository<ShopEntity> ShopRepository { get; }
        IEntityRepository<BookmarkLocal> BookmarkRepository { get; }
        IEntityRepository<UserEntity> UserEntityRepository { get; }
        IEntityRepository<NoteLocal> NoteRepository { get; }
        /// <summary>
        /// These two properties are named QueryRepository but hold the queue table entities
        /// BookmarkQueueTableEntity and NoteQueueTableEntity.
        /// </summary>
        IEntityRepository<BookmarkQueueTableEntity> BookmarkQueryRepository { get; }
        IEntityRepository<NoteQueueTableEntity> NoteQueryRepository { get; }
        IEntityRepository<PaymentQueueEntity> PaymentQueueRepository { get; }

        /// <summary>
        /// The only member beyond the typed repositories. It stores a Token and returns the
        /// resulting AuthEntity.
        /// </summary>
        Task<AuthEntity> SaveToken(Token token);
    }
}
