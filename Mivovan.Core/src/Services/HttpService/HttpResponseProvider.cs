/*
 * Produces responses for content requests and for calls proxied to the app's server. GetResponse
 * reads the current container's temp id. It then either relays a web container's network reply
 * with the content URL's MIME type, or reads the container's local stream. A Range header on a
 * local stream gets a partial-content slice copied into memory; otherwise the whole stream is
 * returned as Ok. GetWebResponseToLocalContent builds an authorized request against the configured
 * base URL, sends it through the injected message response helper, and copies headers, status and
 * body stream into a response. Exceptions caught by either method end in a NotFound response.
 */
namespace Mivovan.Core.Services.HttpService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Text.RegularExpressions;
    using Container;
    using Container.Interfaces;
    using Helper;
    using HttpService.Interfaces;
    using Mivovan.Core.Models.Interfaces;
    using Mivovan.Core.Models.Tools;
    using Mivovan.Core.Services.Auth;
    using ModernHttpClient;
    using Stream = System.IO.Stream;

    public class HttpResponseProvider : IHttpResponseProvider
    {
        private readonly IContainerManager _containerManager;
        private readonly ILogger _logger;
        private readonly IHttpMessageResponse _httpMessageResponse;
        private readonly IAuthService _authService;
        private readonly IAppConst _appConst;

        public HttpResponseProvider(
            IContainerManager containerManager,
            IHttpMessageResponse httpMessageResponse,
            IAuthService authService,
            IAppConst appConst,
            ILogger logger
            )
        {
            _containerManager = containerManager;
            _httpMessageResponse = httpMessageResponse;
            _authService = authService;
            _appConst = appConst;
            _logger = logger;
        }

        /// <summary>
        /// Runs synchronously: the container lookups and the web container call block on their
        /// tasks through Result, and tokenSource is only passed on along the web container path.
        /// </summary>
        public IResponse GetResponse(IRequest request, System.Threading.CancellationTokenSource tokenSource = null)
        {
            Stream stream = null;
            try
            {
                // Only the ContentUrl of the parsed URI is used; its path also decides the MIME
                // type sent back with content on both paths.
                var uriModel = UriHelper.ParseUri(request.Uri);
                var tempId = _containerManager.GetUdid();
                string contentUrl = uriModel.ContentUrl;
                string destinationMimeType = MimeTypeHelper.FromPath(contentUrl);
                long length = 0;

                // A web container serves content through its own network call, so local streams
                // and Range handling are skipped; a null reply from it becomes NotFound.
                if (_containerManager.GetContainerByTempId(tempId).Result is WebContainer)
                {
                    var containerResponse = ((WebContainer)_containerManager.GetContainerByTempId(tempId).Result).
                        GetNetworkResponseByStream(contentUrl, request.Headers, tokenSource).Result;
                    if (containerResponse != null)
                    {
                        // Status code and body come from the container reply, but the content type
                        // is the one derived from contentUrl; the reply headers are then added one
                        // by one.
                        var resultResponse = new CrosslResponse(containerResponse.StatusCode, destinationMimeType,
                            containerResponse.Data);
                        foreach (var item in containerResponse.Headers)
                        {
                            resultResponse.AddHeader(item.Key, item.Value);
                        }

                        return resultResponse;
                    }

                    return new CrosslResponse(CrossResponseStatus.NotFound);
                }

                stream = _containerManager.GetStreamFromContainer(tempId, contentUrl);

                // Both a missing stream and Stream.Null count as absent content.
                if (stream == null || stream == Stream.Null)
                {
                    return new CrosslResponse(CrossResponseStatus.NotFound);
                }

                // Rewinds seekable streams so the skip loop and full reads start at byte zero; on
                // a non-seekable stream the Length read below throws and the catch returns
                // NotFound.
                if (stream.CanSeek && stream.Length > 0)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }

                length = stream.Length;
                var writeDataLength = length;
                var outputStream = stream;
                CrosslResponse response;
                // Only the first bytes=from-to pair is matched, and either number may be empty; a
                // header like bytes=0-99,200-299 is served as 0-99.
                var rangeHeaderRegex = new Regex(@"bytes=(?<from>\d*)-(?<to>\d*)");
                if (request.Headers.ContainsKey("Range") && request.Headers["Range"] != null && rangeHeaderRegex.IsMatch(request.Headers["Range"]))
                {
                    var rangeValues = request.Headers["Range"];
                    var match = rangeHeaderRegex.Match(rangeValues);
                    var fromRange = match.Groups["from"].ToString();
                    var toRange = match.Groups["to"].ToString();
                    // An empty side becomes -1; a number too large for long makes Parse throw,
                    // which ends in NotFound through the catch.
                    var from = !string.IsNullOrEmpty(fromRange) ? long.Parse(fromRange) : -1;
                    var to = !string.IsNullOrEmpty(toRange) ? long.Parse(toRange) : -1;
                    // Suffix form: for bytes=-500 on a 2000-byte stream, from becomes 1500 and to
                    // 1999, the last 500 bytes.
                    if (from == -1 && to != -1)
                    {
                        from = length - to;
                        to = length - 1;
                    }
                    else if (from != -1 && to == -1)
                    {
                        // Open-ended form: bytes=100- on 2000 bytes gives to = 1999.
                        to = length - 1;
                    }

                    // Rejected examples on 2000 bytes: bytes=- (both sides -1), bytes=-3000 (from
                    // -1000), bytes=0-2000 (to past the end) and bytes=500-100.
                    if (from < 0 || to >= length || from > to)
                    {
                        return new CrosslResponse(CrossResponseStatus.RangeNotSatisfiable);
                    }

                    _logger.Debug($"New From {from} to {to}");
                    var fromPoint = from;
                    _logger.Debug($"Seek {fromPoint}");
                    if (fromPoint != 0 || to < length)
                    {
                        // Moves to the range start by reading and discarding up to 64 KiB at a
                        // time instead of seeking.
                        byte[] buffer = new byte[64 * 1024];
                        int pos = 0;
                        while (pos < fromPoint)
                        {
                            int readed = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, fromPoint - pos));
                            pos += readed;
                        }

                        // The requested slice is copied into memory, sized to - from + 1
                        // (bytes=100-199 gives 100 bytes); the loop repeats because Read may
                        // return fewer bytes than asked, and it stops early at end of stream with
                        // the rest left zeroed.
                        var rangeBytes = new byte[to - from + 1];
                        int filled = 0;
                        int readCount;
                        while (filled < rangeBytes.Length && (readCount = stream.Read(rangeBytes, filled, rangeBytes.Length - filled)) > 0)
                        {
                            filled += readCount;
                        }
                        outputStream = new MemoryStream(rangeBytes);
                        outputStream.Position = 0;
                    }
                    else
                    {
                        outputStream = stream;
                    }

                    response = new CrosslResponse(CrossResponseStatus.PartialContent, destinationMimeType, outputStream);
                    response.AddHeader("Accept-Ranges", "bytes");
                    // Content-Range reports the resolved bounds and the total, e.g. bytes
                    // 1500-1999/2000, while Content-Length below gets the slice size, 500.
                    response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, to, length));
                    writeDataLength = (int)(to - from + 1);
                    response.AddHeader("Connection", "Keep-Alive");
                    response.AddHeader("Keep-Alive", "timeout=2, max=99");
                }
                else
                {
                    if (length != outputStream.Length)
                    {
                        byte[] bytes = new byte[length];
                        outputStream.Read(bytes, 0, bytes.Length);
                        outputStream = new MemoryStream(bytes);
                        outputStream.Position = 0;
                    }

                    // Without a usable Range header the whole stream is returned as Ok, and the
                    // connection is marked to close.
                    response = new CrosslResponse(CrossResponseStatus.Ok, destinationMimeType, outputStream);
                    response.AddHeader("Connection", "Close");
                }

                // Content-Length is the full length or the slice size, formatted with the
                // invariant culture whatever the device culture is.
                response.AddHeader("Content-Length", writeDataLength.ToString(CultureInfo.InvariantCulture));
                response.AddHeader("Access-Control-Allow-Origin", "*");
                return response;
            }
            catch (Exception e)
            {
                _logger?.Debug(e);
                return new CrosslResponse(CrossResponseStatus.NotFound);
            }
        }

        public async System.Threading.Tasks.Task<IResponse> GetWebResponseToLocalContent(string uri,
            System.Collections.Generic.IDictionary<string, string> headersDictionary = null)
        {
            // A null dictionary is replaced; a supplied one is changed in place, since headers are
            // removed from it and Authorization is added to it.
            headersDictionary = headersDictionary ?? new Dictionary<string, string>();
            // The path is appended to BaseUrl by plain concatenation, with no separator inserted.
            Uri uri1 = new Uri(_appConst.BaseUrl + uri);
            var httpMethod = HttpMethod.Get;
            // An X-CSRFToken header marks a form-style call: it is dropped along with Content-Type
            // and Referer, and a path containing /save/ or /remove/ is sent as POST; every other
            // call is GET.
            if (headersDictionary.ContainsKey("X-CSRFToken"))
            {
                headersDictionary.Remove("X-CSRFToken");
                headersDictionary.Remove("Content-Type");
                headersDictionary.Remove("Referer");
                if (uri.Contains("/save/"))
                    httpMethod = HttpMethod.Post;
                if (uri.Contains("/remove/"))
                    httpMethod = HttpMethod.Post;
            }
            // The header value is the word Token followed by the auth service's current access
            // token.
            headersDictionary.Add("Authorization", "Token " + _authService.GetToken().AcсessToken);
            var httpRequestMessage = new HttpRequestMessage(httpMethod, uri1);
            if (headersDictionary != null)
            {
                foreach (var header in headersDictionary)
                {
                    try
                    {
                        // Values that the request header collection rejects with FormatException
                        // are logged and left out, and the request still goes ahead.
                        httpRequestMessage.Headers.Add(header.Key, header.Value);
                    }
                    catch (FormatException e)
                    {
                        _logger.Debug(e);
                    }
                }
            }
            _logger.Debug("(Uri)->: " + httpRequestMessage.RequestUri);
            HttpClient httpClient = null;


            try
            {
                CrosslResponse crossResponse = new CrosslResponse();
                NativeMessageHandler httpMessageHandler = new NativeMessageHandler
                {
                    AllowAutoRedirect = true
                };
                // Passing false keeps the handler alive when the client is disposed in finally;
                // the native handler follows redirects.
                httpClient = new System.Net.Http.HttpClient(httpMessageHandler, false);
                System.Net.Http.HttpResponseMessage serverResponse = _httpMessageResponse.GetResponseMessage(httpRequestMessage, httpClient,null);
                // Multi-valued headers are joined with commas; an ArgumentException from Add drops
                // that header silently, and other failures are logged.
                foreach (var keyValuePair in serverResponse.Headers)
                {
                    try
                    {
                        crossResponse.Headers.Add(keyValuePair.Key, string.Join(",", keyValuePair.Value.ToArray()));
                    }
                    catch (ArgumentException)
                    {
                        // ignored
                    }
                    catch (Exception e)
                    {
                        _logger.Debug(e);
                    }
                }

                // Content headers such as Content-Type and Content-Length are copied the same way,
                // after the message headers.
                foreach (var keyValuePair in serverResponse.Content.Headers)
                {
                    try
                    {
                        crossResponse.Headers.Add(keyValuePair.Key, string.Join(",", keyValuePair.Value.ToArray()));
                    }
                    catch (ArgumentException)
                    {
                        // ignored
                    }
                    catch (Exception e)
                    {
                        _logger.Debug(e);
                    }
                }

                // The body stream is handed on unread, and the status is the numeric HTTP code.
                crossResponse.Data = await serverResponse.Content.ReadAsStreamAsync();
                crossResponse.StatusCode = (int)serverResponse.StatusCode;
                return crossResponse;
            }
            catch (System.Net.WebException webEx)
            {
                _logger.Debug(webEx);
                // WebException and every other exception end the same way: logged, then a NotFound
                // response.
                return new CrosslResponse { StatusCode = CrossResponseStatus.NotFound };
            }
            catch (Exception exception)
            {
                _logger.Debug(exception);
                return new CrosslResponse { StatusCode = CrossResponseStatus.NotFound };
            }
            finally
            {
                // Runs on success and failure alike.
                httpClient?.Dispose();
            }
        }
    }
}
