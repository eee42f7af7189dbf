/*
 * Downloads one file over HTTP into a local path, resuming from the bytes already on disk and
 * retrying until the whole file is written or Stop is called. Start runs the loop: it reads the
 * local file length, builds a GET with a Range header through FileRequest, and follows an Android
 * 302 by hand. It then takes the offset and total size from the 200 or 206 reply, checks free
 * space, and has CopyResponseStreamToFile write the body. The flags _isCancel and _isCompleated
 * are shared by Start, the copy loop, Stop and the plugin event handler, and they end the loop.
 * BackgroundDownload instead hands the file to the download-manager plugin, whose property events
 * File_PropertyChanged turns into the same status and progress callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.Core.Services.Settings;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Xamarin.Forms;

namespace Mivovan.Core.Services.DownloadService
{
    public class FileDownloader : IFileDownloader
    {
        private readonly IFileManager _fileManager;
        private readonly IFileDownloaderCallback _callback;
        private readonly Models.Interfaces.ILogger _logger;
        private readonly IHttpClientHandlerProvider _httpClientHandlerProvider;
        private readonly IAppSettings _appSettings;
        private readonly IAuthService _authService;
        private readonly INetworkConnection _networkConnection;

        private const int TIME_OUT_IN_SECONDS = 5;

        /// <summary>
        /// Chunk size for copying the response body: 12 × 1024 = 12,288 bytes per Read call.
        /// </summary>
        private const int BUFFER_SIZE = 1024 * 12;
        /// <summary>
        /// Cap set on each attempt's handler for its request content buffer.
        /// </summary>
        private const int MAX_REQUEST_BUFFER_SIZE = 1024;

        /// <summary>
        /// Plugin download tracked by BackgroundDownload; File_PropertyChanged clears it on
        /// completion, and Stop aborts it when it is set.
        /// </summary>
        private IDownloadFile File { get; set; }
        /// <summary>
        /// Counts HTTP attempts for the life of the instance; nothing here resets it, and it also
        /// picks the low-space wait.
        /// </summary>
        private int tryCount = 0;
        /// <summary>
        /// Waits after a low-space failure, indexed by Math.Min(tryCount, 7) - 1: attempt 1 waits 1
        /// second, attempt 3 waits 1 minute, and attempt 7 and later wait 3 hours.
        /// </summary>
        private readonly TimeSpan[] timeDelays = new TimeSpan[]
        {
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(10),
            TimeSpan.FromMinutes(1),
            TimeSpan.FromMinutes(5),
            TimeSpan.FromMinutes(10),
            TimeSpan.FromHours(1),
            TimeSpan.FromHours(3)
        };

        /// <summary>
        /// Set by Stop and polled by the copy loop and the outer retry loop; it also selects the
        /// Stop status at the end of Start.
        /// </summary>
        private bool _isCancel;
        /// <summary>
        /// Set when a read returns no data after at least originSize bytes are in the file, or when
        /// the plugin reports completion; either one ends the retry loop.
        /// </summary>
        private bool _isCompleated;

        private readonly IAppVersion _appVersion;
        private readonly ILowSpaceCallback _lowSpaceCallBack;

        /// <summary>
        /// Size in whole megabytes, recorded on the first written chunk; OnSizeChanged fires only
        /// while it is still 0.
        /// </summary>
        private int _size = 0;

        public FileDownloader(Models.Interfaces.ILogger logger,
        IFileManager fileManager,
        IHttpClientHandlerProvider httpClientHandlerProvider,
        IAuthService authService,
        IFileDownloaderCallback callback,
        IAppVersion appVersion,
        IAppSettings appSettings,
        INetworkConnection networkConnection,
        ILowSpaceCallback lowSpaceCallBack)
        {
            _authService = authService;

            _lowSpaceCallBack = lowSpaceCallBack;
            _appVersion = appVersion;
            _httpClientHandlerProvider = httpClientHandlerProvider;
            _logger = logger;

            _fileManager = fileManager;

            _callback = callback;

            _appSettings = appSettings;

            _networkConnection = networkConnection;
        }

        /// <summary>
        /// Volatile so a caller on another thread sees the running state that Start sets and
        /// clears.
        /// </summary>
        private volatile bool _isWorking;

        public bool IsWorking
        {
            get { return _isWorking; }
        }

        /// <summary>
        /// Returns at once if a download is already running. The loop ends only on cancel or when
        /// the whole file has been written, so a failing server is retried without limit.
        /// </summary>
        public async Task Start(string url, string localfilepath, bool forceLoad)
        {
            if (_isWorking)
            {
                return;
            }
            _isWorking = true;
            // Each run starts with fresh flags, so a Stop from an earlier run does not end this
            // one.
            _isCompleated = false;
            _isCancel = false;

            var isException = false;

            // The access token only decides whether FileRequest adds an Authorization header; the
            // header itself is rebuilt from the auth service.
            string bookToken = _authService.GetToken().AcсessToken;

            // The caller passes a path relative to the configured API base URL.
            url = _appSettings.Settings.DebugSettings.APIUrl + url;

            string userAgentString = "MivovanApp/" + _appVersion.GetApplicationVersionWithDot()
                                    + " (" + _appVersion.GetArchitecture() + "; " + _appVersion.GetOsVersion()
                                    + "; " + _appVersion.GetDeviceModel() + ")";

            // Default error text for the final Error status; a failed reply replaces it with the
            // server's 403 body or with the reason phrase.
            string errorText = "Ошибка загрузки ЭФУ!";
            do
            {
                // With Wi-Fi-only set and no Wi-Fi, the attempt is skipped and counted as a
                // failure unless forceLoad overrides the setting; the loop then checks again.
                if (_appSettings.Settings.UseWiFiOnly && !_networkConnection.IsWiFiConnection() && !forceLoad)
                {
                    isException = true;

                }
                else
                {
                    long offset;
                    try
                    {
                        // The bytes already on disk become the resume offset sent in the Range
                        // header.
                        offset = await _fileManager.GetFileLengthIfExist(localfilepath);
                    }
                    catch (IOException e)
                    {
                        isException = true;
                        OnError(e);

                        // Blocks the thread for 5 seconds; continue then re-tests the loop
                        // condition and tries again.
                        Task.Delay(TimeSpan.FromSeconds(5)).GetAwaiter().GetResult();
                        continue;
                    }

                    // A fresh handler is made for each attempt and disposed when it ends, so the
                    // client below is created with disposeHandler false.
                    using (var handler = _httpClientHandlerProvider.GetHandler(HttpClientHandlerType.DownloadService))
                    {
                        handler.MaxRequestContentBufferSize = MAX_REQUEST_BUFFER_SIZE;

                        // Carries the stored session cookie into this request. Parallel downloads
                        // share the list, so it is read and changed under its lock.
                        lock (BookUtilities.DownloadCookies)
                        foreach (var o in BookUtilities.DownloadCookies)
                        {
                            if (o.Name == "unisession")
                            {
                                handler.CookieContainer.SetCookies(new Uri(url), "unisession=" + o.Value);
                            }
                        }

                        using (var client = new HttpClient(handler, false))
                        {
                            var msg = FileRequest(url, bookToken, userAgentString, offset);

                            // tryCount rises before the send, so the first attempt sees 1 and the
                            // low-space delay index starts at 0.
                            tryCount++;
                            isException = false;

                            // Wait is reported before every attempt; Downloading is reported only
                            // once the reply is usable and enough space is free.
                            _callback.OnStatusChanged(DownloadStatus.Wait);

                            try
                            {
                                // ResponseHeadersRead returns as soon as the headers arrive, so
                                // the body is streamed into the file instead of being buffered in
                                // memory.
                                using (var response = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead))
                                {
                                    var responseHeaders = response.Content.Headers;

                                    var cookies = handler.CookieContainer.GetCookies(new Uri(url));

                                    _logger.Debug(response.RequestMessage.RequestUri.AbsoluteUri);
                                    // Keeps whichever session cookie expires later and saves it to
                                    // settings, so the session survives across runs. One download
                                    // at a time: a save that meets another fails and resets the settings.
                                    lock (BookUtilities.DownloadCookies)
                                    foreach (Cookie item in cookies)
                                    {
                                        if (item.Name == "unisession")
                                        {
                                            var cookieValue = BookUtilities.DownloadCookies.FirstOrDefault(x =>
                                                x.Name == "unisession");
                                            if (cookieValue != null)
                                            {
                                                if (DateTime.Compare(item.Expires, cookieValue.Expires) > 0)
                                                {
                                                    BookUtilities.DownloadCookies.Remove(cookieValue);
                                                    BookUtilities.DownloadCookies.Add(item);
                                                }
                                            }
                                            else
                                            {
                                                BookUtilities.DownloadCookies.Add(item);
                                            }
                                            _appSettings.Settings.DownloadCookies = BookUtilities.DownloadCookies;
                                            _appSettings.SaveSettings();
                                        }
                                    }

                                    HttpResponseMessage tmpResponse = response;
                                    // On Android a 302 Found is followed by hand with the same
                                    // cookie container and the same resume offset.
                                    if (Device.RuntimePlatform == Device.Android && response.StatusCode == HttpStatusCode.Found)
                                    {
                                        if (response.Headers.Any(x => x.Key == "Location"))
                                        {
                                            var newUrl = response.Headers.FirstOrDefault(x => x.Key == "Location").Value.FirstOrDefault();
                                            if (!string.IsNullOrEmpty(newUrl))
                                            {
                                                // The token goes to the new location only when it
                                                // has the same scheme, host and port as the original
                                                // URL; otherwise no Authorization header is sent.
                                                var locationToken = IsSameOrigin(url, newUrl) ? bookToken : "";
                                                var locationMsg = FileRequest(newUrl, locationToken, userAgentString, offset);
                                                var locationHandler = _httpClientHandlerProvider.GetHandler(HttpClientHandlerType.DownloadService);
                                                locationHandler.CookieContainer = handler.CookieContainer;
                                                locationHandler.AllowAutoRedirect = true;
                                                // Auto-redirect is on, so any further hops of this
                                                // second request are followed automatically.
                                                var locationResponse = await new HttpClient(locationHandler, true).SendAsync(locationMsg, HttpCompletionOption.ResponseHeadersRead);
                                                if (locationResponse != null)
                                                {
                                                    tmpResponse = locationResponse;
                                                    responseHeaders = locationResponse.Content.Headers;
                                                }
                                            }
                                        }
                                    }

                                    long originSize = 0;
                                    // A 200 means the server ignored the Range: the partial file
                                    // is deleted and the whole body is written from offset 0,
                                    // sized by Content-Length.
                                    if (tmpResponse.StatusCode == HttpStatusCode.OK)
                                    {
                                        await _fileManager.DeleteFile(localfilepath);
                                        offset = 0;
                                        originSize = responseHeaders.ContentLength.Value;
                                    }
                                    else if (tmpResponse.StatusCode == HttpStatusCode.PartialContent)
                                    {
                                        // For example, with 4000 bytes on disk the request asks
                                        // for bytes=4000-, and a Content-Range of bytes
                                        // 4000-9999/10000 gives offset 4000 and originSize 10000.
                                        offset = responseHeaders.ContentRange.From.Value;
                                        originSize = responseHeaders.ContentRange.Length.Value;
                                    }
                                    else
                                    {
                                        // Any other status is a failure: a 403 supplies its
                                        // response body as the error text, and other statuses
                                        // supply their reason phrase.
                                        if (tmpResponse.StatusCode == HttpStatusCode.Forbidden)
                                        {
                                            if (tmpResponse.Content != null)
                                            {
                                                errorText = await tmpResponse.Content.ReadAsStringAsync();
                                            }
                                        }
                                        else
                                        {
                                            errorText = tmpResponse.ReasonPhrase;
                                        }

                                        isException = true;
                                    }

                                    // With nothing to write, break leaves the do-while itself, so
                                    // any reply other than a sized 200 or 206 ends the run with
                                    // the Error status instead of retrying.
                                    if (originSize == 0)
                                    {
                                        isException = true;
                                        break;
                                    }

                                    // Free space is compared against the full file size
                                    // originSize; if too little is free, the low-space callback
                                    // runs, the code waits per timeDelays, and it tries again.
                                    if (await _fileManager.GetAvailableSpaceSize() <= originSize)
                                    {
                                        _lowSpaceCallBack.OnLowSpace();
                                        isException = true;

                                        // On the 2nd attempt, Math.Min(2, 7) - 1 = 1 picks the
                                        // 10-second wait.
                                        Task.Delay(timeDelays[Math.Min(tryCount, timeDelays.Length) - 1]).GetAwaiter().GetResult();
                                        continue;
                                    }
                                    _callback.OnStatusChanged(DownloadStatus.Downloading);

                                    using (var responseStream = await tmpResponse.Content.ReadAsStreamAsync())
                                    {
                                        // The copy positions this stream at offset, so a resumed
                                        // body lands after the bytes that were kept.
                                        using (var outputFileStream = await _fileManager.OpenWrite(localfilepath))
                                        {
                                            CopyResponseStreamToFile(outputFileStream, responseStream, offset, originSize);

                                            // A file still shorter than originSize counts as a
                                            // failure, and the next attempt resumes from its new
                                            // length.
                                            isException = outputFileStream.Position < originSize;

                                            // A cancelled copy is not an error, so the final
                                            // status becomes Stop.
                                            if (_isCancel)
                                            {
                                                isException = false;
                                            }
                                        }
                                    }
                                }
                            }

                            catch (WebException e)
                            {
                                // Send and copy failures are logged and then retried after the
                                // 10-second wait below.
                                isException = true;
                                OnError(e);
                            }
                            catch (Exception e)
                            {
                                isException = true;
                                OnError(e);
                            }
                        }

                    }

                    if (isException)
                    {
                        _logger.Debug($"Try to reload [try count = {tryCount}];[timeDelay = {10} sec]");

                        // Blocks the thread for 10 seconds between failed attempts, matching the
                        // delay in the log line.
                        Task.Delay(TimeSpan.FromSeconds(10)).GetAwaiter().GetResult();
                    }
                }

            } while (!_isCancel && !_isCompleated);

            // Cancel takes precedence over error, and Error is reported only when the last attempt
            // failed.
            if (_isCancel)
            {
                _callback.OnStatusChanged(DownloadStatus.Stop);
            }
            else if (isException)
            {
                _callback.OnStatusChanged(DownloadStatus.Error, errorText);
            }
            else
            {
                _callback.OnStatusChanged(DownloadStatus.Complete);
            }

            // Cleared only after the final status is sent, so a Start called from inside that
            // callback returns at once.
            _isWorking = false;
        }

        private static bool IsSameOrigin(string url, string otherUrl)
        {
            Uri baseUri;
            Uri otherUri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out baseUri) || !Uri.TryCreate(baseUri, otherUrl, out otherUri))
            {
                return false;
            }
            return string.Equals(baseUri.Scheme, otherUri.Scheme, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(baseUri.Host, otherUri.Host, StringComparison.OrdinalIgnoreCase)
                   && baseUri.Port == otherUri.Port;
        }

        /// <summary>
        /// Builds a GET with the app's User-Agent. bookToken only switches the Authorization header
        /// on; its value comes fresh from the auth service. A positive offset adds an open-ended
        /// Range, so offset 4000 sends bytes=4000-.
        /// </summary>
        private HttpRequestMessage FileRequest(string url, string bookToken, string userAgent, long offset)
        {
            HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, url);
            msg.Headers.Add("User-Agent", userAgent);
            if (bookToken != "")
            {
                msg.Headers.Add("Authorization",
                    _authService.GetToken().TokenType + " " + _authService.GetToken().AcсessToken);
            }
            if (offset > 0)
            {
                msg.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(offset, null);
            }
            return msg;
        }

        /// <summary>
        /// Hands the download to the plugin instead of the HTTP loop. A file already in the bundle
        /// folder or in the temp bundle folder is reported complete at once. A URL already in the
        /// plugin queue is re-attached so its events reach this instance. Otherwise a new plugin
        /// download is created with User-Agent, Authorization and the local path as headers, and
        /// then started.
        /// </summary>
        private async Task BackgroundDownload(string url, string localfilepath, string userAgent, string bookToken)
        {
            var localpath = Path.Combine(
                PathHelper.BundlesStoragePath, Path.GetFileName(localfilepath));
            if (_fileManager.Exists(localpath).Result)
            {
                _callback.OnStatusChanged(DownloadStatus.Complete);
                return;
            }

            bool downloading = false;

            // The plugin queue is cast to a List so it can be searched by URL.
            var queue = (List<IDownloadFile>)CrossDownloadManager.Current.Queue;
            await Task.Delay(100);

            if (queue != null)
            {
                if (queue.Count > 0)
                {
                    if (queue.Exists(
                        delegate(IDownloadFile x) { return x.Url == url; }))
                        downloading = true;
                }
            }

            if (!downloading)
            {

                var templocalpath = Path.Combine(
                    PathHelper.BundlesTempStoragePath, Path.GetFileName(localfilepath));
                if (_fileManager.Exists(templocalpath).Result)
                {
                    _callback.OnStatusChanged(DownloadStatus.Complete);
                    return;
                }

                File = CrossDownloadManager.Current.CreateDownloadFile(url,
                    new Dictionary<string, string>
                    {
                        { "User-Agent", userAgent },
                        { "Authorization", _authService.GetToken().TokenType + " " + _authService.GetToken().AcсessToken },
                        { "LocalPath", localfilepath }
                    });

                _callback.OnStatusChanged(DownloadStatus.Wait);

                // Subscribing before Start lets early status and size events reach the handler.
                File.PropertyChanged += File_PropertyChanged;
                await Task.Delay(100);
                CrossDownloadManager.Current.Start(File, true);
            }
            else
            {
                _callback.OnStatusChanged(DownloadStatus.Downloading);

                File = queue.Find(delegate(IDownloadFile x) { return x.Url == url; });
                File.PropertyChanged += File_PropertyChanged;
            }
        }

        /// <summary>
        /// Translates plugin property changes into callbacks: Status maps to Error, Stop, Complete
        /// or Downloading; TotalBytesExpected runs a space check; TotalBytesWritten reports
        /// progress.
        /// </summary>
        private async void File_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var file = (IDownloadFile)sender;
            if (file == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "Status":
                    if (file.Status == DownloadFileStatus.FAILED)
                    {
                        _callback.OnStatusChanged(DownloadStatus.Error);
                        return;
                    }
                    if (file.Status == DownloadFileStatus.CANCELED)
                    {
                        _callback.OnStatusChanged(DownloadStatus.Stop);
                    }
                    else if (file.Status == DownloadFileStatus.COMPLETED)
                    {
                        _callback.OnStatusChanged(DownloadStatus.Complete);

                        // Completion also ends Start's loop if one is running, and unsubscribing
                        // stops events from the finished file.
                        _isCompleated = true;

                        if (File != null)
                        {
                            File.PropertyChanged -= File_PropertyChanged;
                            File = null;
                        }
                    }
                    else if (file.Status == DownloadFileStatus.RUNNING)
                    {
                        _callback.OnStatusChanged(DownloadStatus.Downloading);
                    }
                    break;
                case "TotalBytesExpected":
                    var totalSize = file.TotalBytesExpected;
                    if (totalSize > 0)
                    {
                        // Keeps a reserve of 1200 MiB / 3 = 400 MiB: with 1 GiB free,
                        // 1,073,741,824 - 419,430,400 = 654,311,424 bytes remain, so a 700 MB file
                        // triggers low space and a stop.
                        if (await _fileManager.GetAvailableSpaceSize() - (1200L * 1024 * 1024 / 3)
                            <= totalSize)
                        {
                            _lowSpaceCallBack.OnLowSpace();
                            Stop();
                            await Task.Delay(100);
                            _callback.OnStatusChanged(DownloadStatus.Stop);
                            Stop();
                        }
                    }
                    break;
                case "TotalBytesWritten":
                    // The ratio of written to expected bytes, so 3,000,000 of 12,000,000 gives
                    // 0.25.
                    var progress = (double)file.TotalBytesWritten / file.TotalBytesExpected;
                    _callback.OnDownloadProgressChanged(progress, file.TotalBytesWritten);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the body starting at offset, 12 KB at a time, and reports progress after each
        /// chunk as position / originSize. Cancel is checked before each read, so Stop takes effect
        /// within one chunk.
        /// </summary>
        private void CopyResponseStreamToFile(Stream outputFileStream, Stream responseStream, long offset, long originSize)
        {
            // Setting Position to offset keeps the bytes already on disk when resuming; offset 0
            // overwrites from the start.
            outputFileStream.Position = offset;

            var buffer = new byte[BUFFER_SIZE];
            int count;
            do
            {
                if (_isCancel)
                {
                    break;
                }

                count = responseStream.Read(buffer, 0, BUFFER_SIZE);
                if (count > 0)
                {
                    outputFileStream.Write(buffer, 0, count);
                    offset = outputFileStream.Position;
                    var progress = (double)outputFileStream.Position / originSize;

                    _callback.OnDownloadProgressChanged(progress, outputFileStream.Position);
                    // The size is reported in bytes while _size is 0. A file under 1 MB still
                    // gives _size 0 by integer division (500,000 / 1,048,576 = 0), so
                    // OnSizeChanged then repeats on every chunk.
                    if (_size == 0)
                    {
                        var tmpSize = originSize / (1024 * 1024);

                        _size = Convert.ToInt32(tmpSize);

                        _callback.OnSizeChanged(originSize);
                    }
                }
                else
                {
                    // A zero-length read after every byte is written marks the transfer complete
                    // and ends the outer loop.
                    _isCompleated = outputFileStream.Position >= originSize;
                }
            } while (count > 0);
        }

        private void OnError(Exception e)
        {
            _logger.Debug(e);
        }

        /// <summary>
        /// Stop only sets the flag and aborts a plugin download; the HTTP loop notices it at its
        /// next chunk or loop check.
        /// </summary>
        public void Stop()
        {
            _isCancel = true;
            if (File != null)
            {
                CrossDownloadManager.Current.Abort(File);
            }
        }
    }
}
