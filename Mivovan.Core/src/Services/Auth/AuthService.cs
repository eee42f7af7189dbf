/*
 * Holds the sign-in state: a token cached in memory and stored in the repository, the current
 * UserId, and the IsAuthorize flag, whose changes raise OnAutorizeChange. Login saves the token
 * first and then sets the flag. CheckForAuthorize rebuilds the token and user from the database
 * and raises UserInfoChange when a stored user matches. Logout clears the OAuth session, deletes
 * the stored auth records, drops the cached token and detaches the current user's books before
 * clearing the flag. SaveUser writes the profile as the one active user, and two lookups return a
 * stored book token by reading URL or udid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.DataBaseEntity;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.Repository;

namespace Mivovan.Core.Services.Auth
{
    public class AuthService : IAuthService
    {
        #region Private Properties
        /// <summary>
        /// Static, so one lock is shared by every instance; it guards only reading and assigning
        /// _token, not the database read in GetToken or the repository write in SaveToken.
        /// </summary>
        private static object _tokenLocker = new object();
        private readonly IRepository _repository;
        private readonly IAnalytics _analytics;
        private readonly ILogger _logger;
        private readonly ICryptoService _crypto;
        private readonly IOAuthService _oauthService;
        private bool _isAuthorize;
        private Token _token;
        #endregion

        #region Public EventHandlers

        public event EventHandler<UserInfo> UserInfoChange;
        public event EventHandler<bool> OnAutorizeChange;
        #endregion

        #region Public Properties
        /// <summary>
        /// Starts empty and is set from the token in SaveToken and CheckForAuthorize;
        /// GetUserInfoFromDb and ResetActiveUser filter rows by it, so it must be set before they
        /// run.
        /// </summary>
        public string UserId { get; set; } = "";

        #endregion

        #region Constructor

        public AuthService(IRepository repository, IAnalytics analytics, IOAuthService oauthService, ILogger logger, ICryptoService crypto)
        {
            _repository = repository;
            _analytics = analytics;
            _oauthService = oauthService;
            _logger = logger;
            _crypto = crypto;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Matches OnlineReadingUrl exactly and returns the first match's BookToken; with no match
        /// the result is an empty string, not null.
        /// </summary>
        public string GetTokenForBook(string path)
        {
            var books = _repository.BookRepository.GetWhere(x => x.OnlineReadingUrl == path);
            if (books.Any())
            {
                return books.First().BookToken;
            }

            return string.Empty;
        }

        /// <summary>
        /// Same lookup as GetTokenForBook, keyed on the book's Udid.
        /// </summary>
        public string GetTokenForBookByUdid(string udid)
        {
            var books = _repository.BookRepository.GetWhere(x => x.Udid == udid);
            if (books.Any())
            {
                return books.First().BookToken;
            }

            return string.Empty;
        }

        public bool IsAuthorize
        {
            get
            {
                return _isAuthorize;
            }

            set
            {
                // OnAutorizeChange fires only on a real change, so setting true twice notifies
                // once; BookmarkSyncService replays its stored queue on the true notification.
                if (_isAuthorize != value)
                {
                    _isAuthorize = value;
                    OnAutorizeChange?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// A null token is ignored entirely. The token is saved and awaited before the flag
        /// changes, so OnAutorizeChange handlers already see the new UserId and stored token.
        /// </summary>
        public async Task Login(Token token)
        {
            if (token != null)
            {
                await SaveToken(token);
                IsAuthorize = true;
            }
        }

        public void Logout()
        {
            _analytics.LogEvent("logout", new Dictionary<string, string>() { { "success", "true" } });

            _logger.Info("Пользователь вышел из аккаунта");

            _oauthService.ClearSession();

            _repository.AuthEntityRepository.DeleteAll();

            // Cleared only once the stored token is gone: GetToken answers from this cache until then,
            // and afterwards finds nothing in the database to cache again.
            _token = null;

            // Runs while UserId still holds the signed-out user, so that user's books lose their
            // UserId; UserId itself keeps its old value.
            ResetActiveUser();

            IsAuthorize = false;
        }

        /// <summary>
        /// Returns the cached token when there is one; otherwise builds a Token from the first
        /// stored auth record that has a UserId, caches it and returns it, or returns null when no
        /// such record exists.
        /// </summary>
        public Token GetToken()
        {
            lock (_tokenLocker)
            {
                if (_token != null)
                {
                    return _token;
                }
            }

            // Runs outside the lock, so two first calls can both read the database and each assign
            // _token.
            var authEntity = GetAuthEntity();

            if (authEntity != null)
            {
                _token = new Token
                {
                    AcсessToken = authEntity.Token,
                    UserId = authEntity.UserId,
                    ExpiresIn = authEntity.ExpiresIn,
                    TokenType = authEntity.TokenType
                };
            }

            return _token;
        }

        /// <summary>
        /// The token must not be null, because its UserId is read. The cache is replaced before the
        /// repository write, so GetToken returns the new token even while that write is still
        /// pending.
        /// </summary>
        public async Task SaveToken(Token token)
        {
            lock (_tokenLocker)
            {
                _token = token;
            }

            UserId = token.UserId;

            await _repository.SaveToken(token);
        }

        /// <summary>
        /// Returns false when there is no stored token. The flag becomes true only when a user row
        /// matches the token's UserId; otherwise the method returns whatever value IsAuthorize
        /// already held.
        /// </summary>
        public bool CheckForAuthorize()
        {
            Token t = GetToken();
            if (t == null)
            {
                return false;
            }

            UserId = t.UserId;

            UserInfo userInfo = GetUserInfoFromDb();

            if (userInfo != null)
            {
                IsAuthorize = true;

                UserInfoChange?.Invoke(this, userInfo);
            }

            return IsAuthorize;
        }

        public UserInfo GetUserInfoFromDb()
        {
            UserInfo userInfo = null;

            // The query already filters by UserId, so FirstOrDefault simply takes the first row,
            // or null when there is none.
            var users = _repository.UserEntityRepository.GetWhere(x => x.UserId == UserId).ToList();
            var userEntity = users.FirstOrDefault(x => x.UserId == UserId);

            if (userEntity != null)
            {
                userInfo = new UserInfo
                {
                    UserId = userEntity.UserId,
                    AvatarUrl = userEntity.Avatar,
                    FirstName = userEntity.FirstName,
                    LastName = userEntity.LastName,
                    MiddleName = userEntity.MiddleName,
                    Phone = userEntity.Phone,
                    Country = userEntity.Country,
                    CityName = userEntity.CityName,
                    BirthDay = userEntity.BirthDay,
                    Role = userEntity.Role,
                    Gender = userEntity.Gender,
                    IsUserActive = userEntity.IsUserActive,
                    Email = userEntity.Login
                };
            }

            return userInfo;
        }

        /// <summary>
        /// Updates the existing row for userInfo.UserId, or creates one when there is none. In both
        /// cases the row ends with IsUserActive true after ResetActiveUser has cleared the flag
        /// everywhere, so this user is the only active one. The returned task is already complete.
        /// </summary>
        public Task SaveUser(UserInfo userInfo)
        {
            var repository = _repository.UserEntityRepository;
            var userFirst = repository.GetWhere(x => x.UserId == userInfo.UserId).ToList();
            var userEntity = userFirst.FirstOrDefault(x => x.UserId == userInfo.UserId);
            // Uses the current UserId, not userInfo.UserId, to choose which books to detach.
            ResetActiveUser();

            if (userEntity != null)
            {
                userEntity.UserId = userInfo.UserId;
                userEntity.Login = userInfo.Email;
                userEntity.Avatar = userInfo.AvatarUrl;
                userEntity.FirstName = userInfo.FirstName;
                userEntity.LastName = userInfo.LastName;
                userEntity.MiddleName = userInfo.MiddleName;
                userEntity.Phone = userInfo.Phone;
                userEntity.Country = userInfo.Country;
                userEntity.CityName = userInfo.CityName;
                userEntity.BirthDay = userInfo.BirthDay;
                userEntity.Role = userInfo.Role;
                userEntity.Gender = userInfo.Gender;
                userEntity.IsUserActive = true;
                repository.Update(userEntity);
            }
            else
            {
                var newUserEntity = new UserEntity
                {
                    UserId = userInfo.UserId,
                    Login = userInfo.Email,
                    Avatar = userInfo.AvatarUrl,
                    FirstName = userInfo.FirstName,
                    LastName = userInfo.LastName,
                    MiddleName = userInfo.MiddleName,
                    Phone = userInfo.Phone,
                    Country = userInfo.Country,
                    CityName = userInfo.CityName,
                    BirthDay = userInfo.BirthDay,
                    Role = userInfo.Role,
                    Gender = userInfo.Gender,
                    IsUserActive = true
                };
                repository.Create(newUserEntity);
            }

            if (userInfo != null)
            {
                UserInfoChange?.Invoke(this, userInfo);
            }

            return Task.FromResult(true);
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Sets IsUserActive to false on every active user and clears UserId on each book owned by
        /// the current UserId. Example: with UserId "u1" owning two books, both books end with an
        /// empty UserId and are saved back.
        /// </summary>
        private void ResetActiveUser()
        {
            var repository = _repository.UserEntityRepository;
            var bookRepository = _repository.BookRepository;

            List<UserEntity> users = repository.GetWhere(x => x.IsUserActive).ToList();
            List<BookEntity> books = bookRepository.GetWhere(x => x.UserId == UserId).ToList();

            if (users == null)
            {
                return;
            }

            if (books == null)
            {
                return;
            }

            foreach (var b in books)
            {
                b.UserId = string.Empty;
                bookRepository.Update(b);
            }

            foreach (var u in users)
            {
                u.IsUserActive = false;
                repository.Update(u);
            }
        }

        /// <summary>
        /// Deletes each leading auth record whose UserId is null, from the database and from the
        /// list, until one with a UserId comes first, then returns it. Example: records [null
        /// UserId, "u1"] delete the first and return "u1"; records [null UserId] delete it and
        /// return null.
        /// </summary>
        private AuthEntity GetAuthEntity()
        {
            List<AuthEntity> authEntities = _repository.AuthEntityRepository?.GetAll()?.ToList();
            if (authEntities == null || authEntities.Count <= 0)
            {
                return null;
            }

            AuthEntity item = authEntities.FirstOrDefault();

            while (item != null && item?.UserId == null)
            {
                _repository.AuthEntityRepository?.Delete(item);
                authEntities.Remove(item);
                item = authEntities.FirstOrDefault();
            }

            return item;
        }

        #endregion
    }
}
