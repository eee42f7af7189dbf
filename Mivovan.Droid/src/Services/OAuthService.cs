/*
 * Runs an OAuth authorization-code sign-in against the endpoints and client credentials in the app
 * constants. GetVerifyAuthorizationUrl must be called first: it builds the authorize URL and
 * stores a fresh state value. Verify later checks that state in the redirect before exchanging the
 * code. GetToken trades the code for an access token, then asks the user-info endpoint for the
 * user's id, blocking on each request. ClearSession wipes WebView cookies but restores the one
 * containing unisession for the API URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xamarin.Forms;
using IdentityModel;
using IdentityModel.Client;
using Newtonsoft.Json;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.Core.Models.Interfaces;
using Autofac;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Core.Services;

namespace Mivovan.Droid.Services
{
    public class OAuthService : IOAuthService
    {
        #region -- Protected properties --

        protected readonly IAppConst _appConst;
        protected readonly IAppSettings _appSettings;

        #endregion

        #region -- Private properties --

        private AuthorizeResponse _authResponse;
        /// <summary>
        /// Holds the state of the latest authorize URL and stays null until
        /// GetVerifyAuthorizationUrl runs. Each later call replaces it, so only the newest URL's
        /// redirect can verify.
        /// </summary>
        private string _currentCSRFToken;

        #endregion

        #region -- Constructors --

        /// <summary>
        /// Dependencies come from the global container, which must be built before this service is
        /// created.
        /// </summary>
        public OAuthService()
        {
            _appConst = AppContainer.Container.Resolve<IAppConst>();
            _appSettings = AppContainer.Container.Resolve<IAppSettings>();
        }

        #endregion

        #region -- Public methods --

        public AuthResponse GetToken(string code)
        {
            var client = new TokenClient(_appConst.UrlAccessToken);
            var tokenParams = new Dictionary<string, string>();
            tokenParams.Add("client_id", _appConst.ClientId);
            tokenParams.Add("client_secret", _appConst.ClientSecret);
            tokenParams.Add("grant_type", "authorization_code");
            tokenParams.Add("code", code);
            tokenParams.Add("redirect_uri", _appConst.RedirectUri);
            // Posts the authorization-code grant fields and blocks until the reply arrives.
            var dic = client.RequestCustomAsync(tokenParams).Result;
            // A second request, made with the new access token, finds the user id.
            string user_id = GetUserInfo(dic.AccessToken);
            return new AuthResponse
            {
                Token = dic.AccessToken,
                ExpiresIn = dic.ExpiresIn.ToString(),
                UserId = user_id
            };
        }

        public string GetUserInfo(string token)
        {
            var client = new UserInfoClient(new Uri(_appConst.UrlResourceOwnerDetails), token);
            var response = client.GetAsync().Result;
            var userJson = response.Raw;
            return JsonConvert.DeserializeObject<Mivovan.Core.Network.Models.UserInfoResponse>(userJson).Id;
        }

        /// <summary>
        /// Takes the redirect the sign-in page ends on (RedirectUri with code and state): the
        /// state must be the one of the latest authorize URL, and the code is exchanged for the
        /// signed-in user. Any other redirect verifies nobody (null).
        /// </summary>
        public UserInfo Verify(string uri)
        {
            // Splits the query on '&' and each pair on its first '='. For "?code=a%2Bb&state=x"
            // this gives code "a+b" and state "x". A key without '=' maps to an empty string, and
            // a repeated key makes ToDictionary throw.
            var query = new Uri(uri).Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
            // A missing code, a missing state or a stale state each return null before any token
            // request is made.
            if (!query.TryGetValue("code", out var code) || !query.TryGetValue("state", out var state) || state != _currentCSRFToken)
                return null;
            return new UserInfo { UserId = GetToken(code).UserId };
        }

        public string GetVerifyAuthorizationUrl()
        {
            var request = new AuthorizeRequest(_appConst.UrlAuthorize);
            var tokenParams = new Dictionary<string, string>();
            tokenParams.Add("client_id", _appConst.ClientId);
            tokenParams.Add("response_type", "code");
            tokenParams.Add("scope", _appConst.Scope);
            tokenParams.Add("redirect_uri", _appConst.RedirectUri);
            // The nonce is random each time and is not kept; only the state is stored for Verify.
            tokenParams.Add("nonce", Guid.NewGuid().ToString("N"));
            _currentCSRFToken = Guid.NewGuid().ToString("N");
            tokenParams.Add("state", _currentCSRFToken);

            var authUrl = request.Create(tokenParams);
            return authUrl;
        }

        public async Task ClearSession()
        {
            var cookieManager = Android.Webkit.CookieManager.Instance;

            // Reads the cookies for the API URL and keeps at most one containing unisession, the
            // last one found.
            var oldCookie = Android.Webkit.CookieManager.Instance.GetCookie(_appSettings.Settings.DebugSettings.APIUrl);
            var sessionKey = "";
            if (!string.IsNullOrEmpty(oldCookie))
            {
                var cookies = oldCookie.Split(";");
                foreach (var cookie in cookies)
                {
                    if (cookie.Contains("unisession"))
                        sessionKey = cookie;
                }
            }

            // Removes every WebView cookie, for all sites.
            cookieManager.RemoveAllCookie();

            if (!string.IsNullOrEmpty(sessionKey))
            {
                // Only the saved session cookie is put back for the API URL.
                cookieManager.SetCookie(_appSettings.Settings.DebugSettings.APIUrl, sessionKey);
            }
        }
        #endregion
    }
}
