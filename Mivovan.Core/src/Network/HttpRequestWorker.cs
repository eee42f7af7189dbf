/*
 * Sends one HTTP request and returns the response body as a string, acting as the transport
 * beneath RequestManager. A lazily created HttpClient is kept per instance and rebuilt whenever
 * the UseProxy setting flips, with its handler supplied by IHttpClientHandlerProvider. Each
 * request carries a JSON accept header, an optional Authorization header and account header, and a
 * User-Agent built from app version and device data. Request bodies written to the log first pass
 * through a step that masks the first password value.
 */
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Settings;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Mivovan.Core.Network
{
    public class HttpRequestWorker : IRequestWorker
    {
        /// <summary>
        /// Static, so every worker instance serialises client creation on the same lock.
        /// </summary>
        private static volatile object lockObject = new object();
        private readonly ILogger _logger;
        private readonly IAppVersion _appVersion;
        private readonly IAppSettings _appSettings;
        private readonly IHttpClientHandlerProvider _httpClientHandlerProvider;
        private readonly IAuthService _authService;

        private bool _lastUseProxy = false;
        /// <summary>
        /// Static semaphore that lets only one WriteLog call at a time write its multi-line block,
        /// keeping blocks from interleaving.
        /// </summary>
        private static SemaphoreSlim _locker = new SemaphoreSlim(1);

        private HttpClient _client = null;

        public HttpRequestWorker(ILogger logger,
            IAppVersion appVersion,
            IAppSettings appSettings,
            IAuthService authService,
            IHttpClientHandlerProvider httpClientHandlerProvider)
        {
            _appVersion = appVersion;
            _appSettings = appSettings;
            _logger = logger;
            _authService = authService;

            _httpClientHandlerProvider = httpClientHandlerProvider;
        }

        /// <summary>
        /// When UseProxy differs from the value seen on the last access (e.g. false, then true),
        /// _client is nulled so a handler with the new proxy settings is fetched. The null check is
        /// repeated inside the lock, so two callers racing past the first check create only one
        /// client.
        /// </summary>
        private HttpClient Client
        {
            get
            {
                if (_lastUseProxy != _appSettings.Settings.UseProxy)
                {
                    _client = null;
                }

                _lastUseProxy = _appSettings.Settings.UseProxy;

                if (_client != null)
                {
                    return _client;
                }

                lock (lockObject)
                {
                    if (_client != null)
                    {
                        return _client;
                    }

                    // Passing false means disposing this client leaves the handler alone; the
                    // 30-second timeout applies to each SendAsync.
                    var client = new HttpClient(_httpClientHandlerProvider.GetHandler(HttpClientHandlerType.RequestWorker), false)
                    {
                        Timeout = TimeSpan.FromSeconds(30)
                    };

                    _client = client;

                    return _client;
                }
            }
        }

        public async Task<string> SendRequest(Uri uri, HttpMethod method, string json = null, Token token = null, string accountId = null)
        {
            // The body is logged before the null check, so a null json appears as empty text.
            _logger.Debug($"(URI)->: {uri}, HttpMethod: {method.Method}, Request data: {GetSequreBodyContent(json)}");

            if (json == null)
            {
                json = string.Empty;
            }

            var contentType = "application/json";

            // GET requests never carry a body, so json is ignored for them; other methods always
            // send a UTF-8 JSON body, which is empty when json was null.
            var request = new HttpRequestMessage(method, uri)
            {
                Content = method == HttpMethod.Get
                    ? null
                    : new StringContent(json, System.Text.Encoding.UTF8, contentType)
            };

            request.Headers.Add("accept", "application/json");

            if (token != null)
            {
                // The header value is the token type, a space, then the access token, e.g. "Bearer
                // abc".
                request.Headers.Add("Authorization", token.TokenType + " " + token.AcсessToken);
            }

            if (accountId != null)
            {
                request.Headers.Add("X-Account", accountId);
            }

            var userAgent = $"MivovanApp/{_appVersion.GetApplicationVersionWithDot()}" +
                            $" ({_appVersion.GetArchitecture()}; {_appVersion.GetOsVersion()}; {_appVersion.GetDeviceModel()})";

            request.Headers.Add("User-Agent", userAgent);

            // Every catch below rethrows, so this NotFound placeholder is replaced by the real
            // response before any return.
            var wcfRespons = new HttpResponseMessage(HttpStatusCode.NotFound);

            try
            {
                wcfRespons = await Client.SendAsync(request);

                // A 401 on a URI ending in "/mobile/books/" logs the user out, yet the body is
                // still read and returned to the caller.
                if (uri.ToString().EndsWith("/mobile/books/")
                    && wcfRespons.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _authService.Logout();
                }
            }
            catch (WebException e)
            {
                _logger.Debug(e);
                throw;
            }
            catch (Exception e)
            {
                _logger.Debug(e);

                // Platform exceptions whose type name starts with "Java.Net." are wrapped in a
                // WebException, so callers catch the same type as for other network failures; all
                // other exceptions are rethrown unchanged.
                if (e.GetType().ToString().StartsWith("Java.Net.", StringComparison.OrdinalIgnoreCase))
                {
                    throw new WebException(e.GetType().ToString() ?? "", e);
                }

                throw;
            }

            // The status code is not checked, so error bodies come back like any other body; null
            // is returned only when there is no content.
            return wcfRespons?.Content == null
                ? null
                : await wcfRespons.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Writes the request URI, masked request headers, masked body, response headers and the
        /// response body as one block while holding _locker.
        /// </summary>
        private async Task WriteLog(HttpResponseMessage wcfRespons, string request)
        {
            try
            {
                await _locker.WaitAsync();

                _logger.Debug("\r\n(Uri)->: " + wcfRespons.RequestMessage.RequestUri);
                _logger.Debug("\r\n(Headers)-> :\r\n{\r\n" + GetSequreHeaderString(wcfRespons.RequestMessage.Headers) + "\r\n}");
                _logger.Debug("\r\n(JSON)->: " + GetSequreBodyContent(request));
                _logger.Debug("\r\n(SrvHeaders)<- :\r\n{\r\n" + GetSequreHeaderString(wcfRespons.Headers) + "\r\n}");

                var text = await wcfRespons.Content.ReadAsStringAsync();
                text = text ?? string.Empty;

                // Bodies longer than 1000 characters are cut to their first 1000, followed by "
                // ... ".
                if (text.Length > 1000)
                {
                    text = text.Substring(0, 1000) + " ... ";
                }

                _logger.Debug("\r\n(JSON)<-: " + text);
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }
            finally
            {
                _locker.Release();
            }
        }

        private string GetSequreHeaderString(HttpHeaders headers)
        {
            var sb = new System.Text.StringBuilder();

            foreach (var header in headers)
            {
                // Authorization values become *** so tokens stay out of these lines; headers with
                // several values are joined with spaces.
                var value = string.Equals(header.Key, "Authorization", StringComparison.OrdinalIgnoreCase)
                    ? "***"
                    : string.Join(" ", header.Value);
                sb.Append(header.Key + "=" + value);
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Masks only the first "password" key, matched case-insensitively: it finds the next quote
        /// after the key, then the quote after that, and masks the span between them. Example:
        /// {"password":"abc"} gives openQuote at the quote before a and closeQuote after c, so
        /// "abc" in quotes turns into three asterisks in quotes. If the key or either quote is
        /// missing, the input is returned unchanged.
        /// </summary>
        private string GetSequreBodyContent(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return content;
            }

            var passwordKey = "\"password\"";
            var passwordStart = content.IndexOf(passwordKey, StringComparison.OrdinalIgnoreCase);

            if (passwordStart == -1)
            {
                return content;
            }

            //IndexOf первой кавычки
            var openQuote = content.IndexOf("\"", passwordStart + passwordKey.Length, StringComparison.OrdinalIgnoreCase);
            //IndexOf последней кавычки
            var closeQuote = openQuote == -1 ? -1 : content.IndexOf("\"", openQuote + 1, StringComparison.OrdinalIgnoreCase);

            if (closeQuote == -1)
            {
                return content;
            }

            var password = content.Substring(openQuote, closeQuote - openQuote + 1);

            // Replace swaps every occurrence of the quoted span, so the same quoted text elsewhere
            // in the body is masked as well.
            return content.Replace(password, SafePassword(password));
        }

        /// <summary>
        /// Keeps quote characters and turns every other character into *, so the masked text has
        /// the same length, e.g. "ab" in quotes gives two asterisks in quotes.
        /// </summary>
        private string SafePassword(string password)
        {
            var sb = new System.Text.StringBuilder();

            foreach (var c in password.ToCharArray())
            {
                if (c == '"')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("*");
                }
            }

            return sb.ToString();
        }
    }
}
