// Stand-in for the IdentityModel 1.x OAuth client calls (IdentityModel.Client: AuthorizeRequest,
// TokenClient, UserInfoClient and their responses); NuGet serves only versions that dropped this API.
// The sign-in service is not rebuilt, so no network call is made. The server stand-in's convention
// (notes/server.md): the authorization code "code-<userId>" is exchanged for the access token
// "token-<userId>", whose user info is {"id":"<userId>"}; any other code or token gets an error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IdentityModel.Client
{
    /// <summary>The answer the authorize endpoint redirects with.</summary>
    public class AuthorizeResponse
    {
    }

    public class AuthorizeRequest
    {
        private readonly string _authorizeEndpoint;

        public AuthorizeRequest(string authorizeEndpoint)
        {
            _authorizeEndpoint = authorizeEndpoint;
        }

        /// <summary>The endpoint with the values appended as a URL-encoded query.</summary>
        public string Create(IDictionary<string, string> values)
        {
            var query = string.Join("&", values.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value ?? "")));
            return _authorizeEndpoint + (_authorizeEndpoint.Contains("?") ? "&" : "?") + query;
        }
    }

    public class TokenResponse
    {
        public string AccessToken { get; internal set; }

        /// <summary>Lifetime of the token in seconds.</summary>
        public long ExpiresIn { get; internal set; }
    }

    public class TokenClient
    {
        private const string CodePrefix = "code-";
        private const string TokenPrefix = "token-";

        public TokenClient(string address)
        {
        }

        /// <summary>
        /// The authorization-code grant: a code "code-&lt;userId&gt;" gives the token
        /// "token-&lt;userId&gt;" for an hour; any other request gets no token.
        /// </summary>
        public Task<TokenResponse> RequestCustomAsync(IDictionary<string, string> values, CancellationToken cancellationToken = default)
        {
            values.TryGetValue("grant_type", out var grantType);
            values.TryGetValue("code", out var code);
            var response = new TokenResponse();
            if (grantType == "authorization_code" && code != null && code.StartsWith(CodePrefix) && code.Length > CodePrefix.Length)
            {
                response.AccessToken = TokenPrefix + code.Substring(CodePrefix.Length);
                response.ExpiresIn = 3600;
            }
            return Task.FromResult(response);
        }

        internal static string UserOf(string token) =>
            token != null && token.StartsWith(TokenPrefix) && token.Length > TokenPrefix.Length ? token.Substring(TokenPrefix.Length) : null;
    }

    public class UserInfoResponse
    {
        /// <summary>The JSON body; null when the token was refused.</summary>
        public string Raw { get; internal set; }
    }

    public class UserInfoClient
    {
        private readonly string _token;

        public UserInfoClient(Uri endpoint, string token)
        {
            _token = token;
        }

        public Task<UserInfoResponse> GetAsync(CancellationToken cancellationToken = default)
        {
            var userId = TokenClient.UserOf(_token);
            return Task.FromResult(new UserInfoResponse
            {
                Raw = userId == null ? null : System.Text.Json.JsonSerializer.Serialize(new { id = userId }),
            });
        }
    }
}
