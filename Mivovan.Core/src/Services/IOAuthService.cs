/*
 * OAuth steps: build the authorization url, verify a returned uri into UserInfo, exchange a code
 * for an AuthResponse, fetch user info by token, and clear the session.
 */
using System.Threading.Tasks;
using Mivovan.Core.Network.Models;

namespace Mivovan.Core.Services
{
    public interface IOAuthService
    {
        string GetVerifyAuthorizationUrl();
        UserInfo Verify(string uri);
        AuthResponse GetToken(string code);
        string GetUserInfo(string token);
        Task ClearSession();
    }
}
