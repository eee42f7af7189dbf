/*
 * Sets up a local SQLite store and gives access to it: the constructor creates a table for each of
 * ten entity types, and each property hands out a generic repository for one of those types.
 * SaveToken turns a token's lifetime in seconds into a local expiry timestamp and stores it as the
 * single auth row for that user. The constructor and SaveToken both lock the shared
 * SQLiteRepositoryConnection.Connection object, so they do not interleave with other code that
 * locks it.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Models.DataBaseEntity;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.DataBase;
using Mivovan.Core.Services.DataBase.@interface;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.Repository
{
    /// <summary>
    /// Хранит репозитории и обеспечивает доступ к ним
    /// </summary>
    public class UnitOfWorkRepository : IRepository
    {
        private readonly ILogger _logger;
        public UnitOfWorkRepository(ILogger logger)
        {
            // All table creation runs under the connection lock, so the tables are set up before
            // repositories built from this class read or write them.
            lock (SQLiteRepositoryConnection.Connection)
            {
                _logger = logger;
                SQLiteRepositoryConnection.Connection.CreateTable<AuthEntity>();
                SQLiteRepositoryConnection.Connection.CreateTable<DemoBookEntity>();
                SQLiteRepositoryConnection.Connection.CreateTable<BookEntity>();
                SQLiteRepositoryConnection.Connection.CreateTable<ShopEntity>();
                SQLiteRepositoryConnection.Connection.CreateTable<BookmarkLocal>();
                SQLiteRepositoryConnection.Connection.CreateTable<UserEntity>();
                SQLiteRepositoryConnection.Connection.CreateTable<NoteLocal>();
                SQLiteRepositoryConnection.Connection.CreateTable<BookmarkQueueTableEntity>();
                SQLiteRepositoryConnection.Connection.CreateTable<NoteQueueTableEntity>();
                SQLiteRepositoryConnection.Connection.CreateTable<PaymentQueueEntity>();
            }
        }
        private IEntityRepository<AuthEntity> _authEntityRepository;
        /// <summary>
        /// Each repository property below builds its SQLiteEntityRepository on first read, caches
        /// it in the backing field and returns the cached one after that.
        /// </summary>
        public IEntityRepository<AuthEntity> AuthEntityRepository => _authEntityRepository ?? (_authEntityRepository = new SQLiteEntityRepository<AuthEntity>());

        private IEntityRepository<DemoBookEntity> _demoBookRepository;
        public IEntityRepository<DemoBookEntity> DemoBookRepository => _demoBookRepository ?? (_demoBookRepository = new SQLiteEntityRepository<DemoBookEntity>());

        private IEntityRepository<BookEntity> _bookRepository;
        public IEntityRepository<BookEntity> BookRepository => _bookRepository ?? (_bookRepository = new SQLiteEntityRepository<BookEntity>());

        private IEntityRepository<ShopEntity> _shopRepository;
        public IEntityRepository<ShopEntity> ShopRepository => _shopRepository ?? (_shopRepository = new SQLiteEntityRepository<ShopEntity>());

        private IEntityRepository<UserEntity> _userEntityRepository;
        public IEntityRepository<UserEntity> UserEntityRepository => _userEntityRepository ?? (_userEntityRepository = new SQLiteEntityRepository<UserEntity>());

        private IEntityRepository<BookmarkLocal> _bookmarkRepository;
        public IEntityRepository<BookmarkLocal> BookmarkRepository => _bookmarkRepository ?? (_bookmarkRepository = new SQLiteEntityRepository<BookmarkLocal>());

        private IEntityRepository<NoteLocal> _noteRepository;
        public IEntityRepository<NoteLocal> NoteRepository => _noteRepository ?? (_noteRepository = new SQLiteEntityRepository<NoteLocal>());

        private IEntityRepository<BookmarkQueueTableEntity> _bookmarkQueryRepository;
        public IEntityRepository<BookmarkQueueTableEntity> BookmarkQueryRepository => _bookmarkQueryRepository ?? (_bookmarkQueryRepository = new SQLiteEntityRepository<BookmarkQueueTableEntity>());

        private IEntityRepository<NoteQueueTableEntity> _noteQueryRepository;
        public IEntityRepository<NoteQueueTableEntity> NoteQueryRepository => _noteQueryRepository ?? (_noteQueryRepository = new SQLiteEntityRepository<NoteQueueTableEntity>());

        private IEntityRepository<PaymentQueueEntity> _paymentQueueRepository;
        public IEntityRepository<PaymentQueueEntity> PaymentQueueRepository => _paymentQueueRepository ?? (_paymentQueueRepository = new SQLiteEntityRepository<PaymentQueueEntity>());

        /// <summary>
        /// Получить и сохранить токен авторизации/обновления
        /// </summary>
        public Task<AuthEntity> SaveToken(Token token)
        {
            // The whole read-modify-write runs under the connection lock, so two saves for the
            // same user cannot both miss the existing row and insert two rows.
            lock (SQLiteRepositoryConnection.Connection)
            {
                // getToken is the same object as token, so the converted ExpiresIn written through
                // it is what the later token.ExpiresIn reads store.
                var getToken = token;

                var expiresTime = DateTime.Now;
                // ExpiresIn arrives as a count of seconds in a string; int.Parse throws on null or
                // non-numeric text, before anything is written. Example: "3600" issued at 10:00:00
                // becomes 11:00:00 that day, stored with the "s" format as yyyy-MM-ddTHH:mm:ss.
                expiresTime = expiresTime.AddSeconds(int.Parse(token.ExpiresIn));
                // The local date and time are kept, so an expiry that passes midnight stays later
                // than the issue time. The caller's token object is changed in place.
                getToken.ExpiresIn = expiresTime.ToString("s");

                var repos = AuthEntityRepository;
                // The filtered rows are materialized and the first match is taken, so if duplicate
                // rows exist for a user only the first is updated.
                var exists = repos.GetWhere(x => x.UserId == token.UserId).ToList().FirstOrDefault(x => x.UserId == token.UserId);
                if (exists != null)
                {
                    exists.Token = token.AcсessToken;
                    exists.ExpiresIn = token.ExpiresIn;
                    exists.TokenType = token.TokenType;
                    exists.UserId = token.UserId;
                    repos.Update(exists);
                    // The work is done synchronously inside the lock; the result is wrapped in an
                    // already completed Task.
                    return Task.FromResult(exists);
                }
                else
                {
                    var saveToken = new AuthEntity
                    {
                        UserId = token.UserId,
                        ExpiresIn = token.ExpiresIn,
                        Token = token.AcсessToken,
                        TokenType = token.TokenType
                    };
                    repos.Create(saveToken);
                    return Task.FromResult(saveToken);
                }
            }
        }
    }
}
