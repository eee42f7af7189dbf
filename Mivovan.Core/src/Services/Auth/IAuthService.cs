/*
 * Declares the authentication state: an authorized flag and a user id, storage for the token and
 * the user record, and token lookup for a book. Changes are announced through UserInfoChange and
 * OnAutorizeChange.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Core.Network.Models;

namespace Mivovan.Core.Services.Auth
{
    public interface IAuthService
    {
        /// <summary>
        /// Потенциальный пользователь.
        /// Вызывается при изменении получении данных пользователя.
        /// </summary>
        event EventHandler<UserInfo> UserInfoChange;

        event EventHandler<bool> OnAutorizeChange;

        /// <summary>
        /// IsAuthorize and UserId are settable from outside, as well as reported by events.
        /// </summary>
        bool IsAuthorize { get; set; }
        string UserId { get; set; }

        Task Login(Token token);
        void Logout();

        UserInfo GetUserInfoFromDb();
        Task SaveUser(UserInfo userInfo);

        Token GetToken();
        Task SaveToken(Token token);

        bool CheckForAuthorize();

        /// <summary>
        /// Two lookups for a book token: one keyed by file path, one by book udid.
        /// </summary>
        string GetTokenForBook(string path);
        string GetTokenForBookByUdid(string udid);
    }
}
