/*
 * Opens book containers by path and serves files from them. Each opened container is cached under
 * its path and linked to a temp id taken from the path's last segments. On a cache miss,
 * GetContainerByPath asks IContainerFactory for a container and stores the temp id in Udid, which
 * GetUdid returns. GetContainerByTempId and GetStreamFromContainer resolve an id back to its
 * container through both dictionaries. CloseContainer closes a container and forgets it, so its id
 * stops resolving. Four IContainer kinds follow: a folder read through IFileManager, an HTTP
 * source that sends the auth token, a zip archive, and a null placeholder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Http;
using System.Text;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.VirtualFileSystem;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.Core.Services.HttpService;
using Mivovan.Core.Services.HttpService.Interfaces;
using Mivovan.Core.Services.KeySource.Interfaces;
using ModernHttpClient;
using HttpMethod = System.Net.Http.HttpMethod;
using Xamarin.Forms;

namespace Mivovan.Core.Services.Container
{
    public class ContainerManager : IContainerManager
    {
        private readonly IContainerFactory _containerFactory;
        /// <summary>
        /// Cache of opened containers keyed by normalized path. A path is here exactly when
        /// _containerTempIdPathLinker maps some temp id to it, because GetContainerByPath adds to
        /// both dictionaries and CloseContainer removes from both.
        /// </summary>
        private readonly Dictionary<string, IContainer> _containers = new Dictionary<string, IContainer>();
        
     
        /// <summary>
        /// Maps each temp id back to its path. Lookups by path scan the values one by one.
        /// </summary>
        private readonly Dictionary<string, string> _containerTempIdPathLinker = new Dictionary<string, string>();

        /// <summary>
        /// Temp id of the container last opened or taken from the cache by GetContainerByPath.
        /// CloseContainer does not clear it, and it stays unchanged when the factory yields a
        /// NullContainer or the path has no '/'.
        /// </summary>
        public string Udid { get; set; } = string.Empty;

        public ContainerManager(IContainerFactory containerFactory)
        {
            _containerFactory = containerFactory;
        }

        /// <summary>
        /// Waits synchronously on both the temp-id lookup and the file read. A null or empty path
        /// reads "index.html".
        /// </summary>
        public Stream GetStreamFromContainer(string id,string path)
        {
            var container = GetContainerByTempId(id);
            var location = !string.IsNullOrEmpty(path) ? path : "index.html";
            return container.Result.GetFileStream(location).Result;
        }
        
        public async Task<IContainer> GetContainerByPath(string path)
        {
           
            // On WPF and GTK, backslashes become forward slashes so the cache key and the '/'
            // split below match other platforms. GetContainerTempIdByPath and CloseContainer
            // normalize the same way, so their keys agree.
            if(Device.RuntimePlatform=="WPF" || Device.RuntimePlatform == "GTK")
                path = path.Replace("\\", "/");

            if (_containers.ContainsKey(path))
            {
                // On a cache hit the linker always holds this path, so First finds it and Udid is
                // reset to that container's temp id.
                var pair = _containerTempIdPathLinker.First(x => x.Value == path);

                Udid = pair.Key;
                return _containers[path];
            }

            var container = await _containerFactory.GetContainer(path);

            // A NullContainer is returned without caching and leaves Udid as it was.
            if (container is NullContainer) return container;

            var containers = path.Split('/');
            // A path without '/' is also returned uncached, so each call for it asks the factory
            // again.
            if (containers.Count() <= 1) return container;

            Udid = containers[containers.Count()-1];
            if (path.Contains("https"))
            {
                Udid = containers[containers.Count() - 2];
            }
            // Add throws if another cached path already produced the same temp id. The linker is
            // written first, so in that case neither dictionary changes.
            _containerTempIdPathLinker.Add(Udid, path);
            _containers.Add(path, container);

            return container;
        }


        /// <summary>
        /// Returns null when no cached path matches, because FirstOrDefault yields a default pair.
        /// It runs synchronously despite the async signature.
        /// </summary>
        public async Task<string> GetContainerTempIdByPath(string path)
        {
            if (Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "GTK")
                path = path.Replace("\\", "/");
            return _containerTempIdPathLinker.FirstOrDefault(x => x.Value == path).Key;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown temp id. A NullContainer comes
        /// back only when the stored path is null or empty.
        /// </summary>
        public async Task<IContainer> GetContainerByTempId(string tempId)
        {
            
            var path = _containerTempIdPathLinker[tempId];
            if (!string.IsNullOrEmpty(path))
                return _containers[path];
            return new NullContainer();
        }

        public string GetUdid()
        {
            return Udid;
        }

        /// <summary>
        /// Calls Close on the container, then removes both its temp-id link and its cache entry.
        /// Paths that are not cached are ignored.
        /// </summary>
        public void CloseContainer(string path)
        {

            if (Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "GTK")
                path = path.Replace("\\", "/");
            if (_containers.ContainsKey(path))
            {
                var tempId = _containerTempIdPathLinker.FirstOrDefault(x => x.Value == path).Key;
                _containerTempIdPathLinker.Remove(tempId);
                _containers[path].Close();
                _containers.Remove(path);
            }
        }
    }

    /// <summary>
    /// Container over a directory, read through IFileManager with _path as its root.
    /// </summary>
    internal class FolderContainer : IContainer
    {
        private readonly IFileManager _fileManager;
        private readonly string _path;

        public FolderContainer(IFileManager fileManager, string path)
        {
            _fileManager = fileManager;
            _path = path;
        }

        /// <summary>
        /// Returns Stream.Null, not null, when uri leaves the folder or the combined file does not
        /// exist; otherwise the file is opened through IFileManager.
        /// </summary>
        public async Task<Stream> GetFileStream(string uri)
        {
            if (!IsInsideFolder(uri))
                return Stream.Null;

            var location = Path.Combine(_path, uri);

            var isExist = await _fileManager.Exists(location);
            if (isExist)
            {
                return await _fileManager.OpenRead(location);
            }
            
            return Stream.Null;
        }

        /// <summary>
        /// Rejects rooted paths and any path that climbs above the folder at some point, counting
        /// depth segment by segment across '/' and '\'. Empty and "." segments do not count. E.g.
        /// "a/../b" goes 1,0,1 and passes, while "a/../../b" reaches -1 and fails. An empty uri
        /// passes and resolves to the folder itself.
        /// </summary>
        private static bool IsInsideFolder(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return true;
            if (Path.IsPathRooted(uri))
                return false;

            var depth = 0;
            foreach (var segment in uri.Split('/', '\\'))
            {
                if (segment.Length == 0 || segment == ".")
                    continue;
                if (segment == "..")
                {
                    if (--depth < 0)
                        return false;
                }
                else
                    depth++;
            }
            return true;
        }

        public async Task Close()
        {
        
        }

        public void Dispose()
        {
         
        }
    }

    /// <summary>
    /// Placeholder for when no real container exists. Its GetFileStream returns null in place of a
    /// Task, so callers must check the task itself for null before awaiting it.
    /// </summary>
    internal class NullContainer : IContainer
    {
        public Task<Stream> GetFileStream(string uri)
        {
            return null;
        }

        public async Task Close()
        {
            
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Container that fetches files over HTTP relative to the base address in _path.
    /// </summary>
    internal class WebContainer : IContainer
    {
        private readonly string _path;
        private readonly ILogger _logger;
        private readonly IHttpMessageResponse _httpMessageResponse;
        private readonly IHttpClientHandlerProvider _httpClientHandlerProvider;
        private readonly IAuthService _authService;

        public WebContainer(IAuthService authService, string path, ILogger logger, IHttpClientHandlerProvider httpClientHandlerProvider,
            IHttpMessageResponse httpMessageResponse)
        {
            _path = path;
            _logger = logger;
            _authService = authService;
            _httpClientHandlerProvider = httpClientHandlerProvider;
            _httpMessageResponse = httpMessageResponse;
        }

        /// <summary>
        /// Returns the body only for a success status. Other statuses, including the NotFound
        /// responses built from exceptions, become Stream.Null.
        /// </summary>
        public async Task<Stream> GetFileStream(string uri)
        {
            var res = await GetNetworkResponseByStream(uri);
            if (res != null && res.IsSuccessStatusCode) return res.Data;
            else return Stream.Null;
        }
        
        /// <summary>
        /// Rewrites uri relative to _path, sends a GET with the caller's headers and the auth
        /// token, and wraps status, headers and body into a CrosslResponse. Failures during sending
        /// and reading turn into NotFound responses.
        /// </summary>
        public async Task<IResponse> GetNetworkResponseByStream(string uri, IDictionary<string, string> headersDictionary = null, CancellationTokenSource token = null)
        {
            const string mediaPath = "/media/ebook/";

            // A leading "mix/efu-", one digit and '/' are removed, e.g. "mix/efu-3/page.html"
            // becomes "page.html". The regex is anchored, so the prefix is removed only at the
            // start.
            if (uri.Contains("mix/efu"))
            {
                var r = new System.Text.RegularExpressions.Regex(@"^mix\/efu-[0-9]\/");
                uri = r.Replace(uri, "");
            }

            else
            {
                // Otherwise, the part of the base address after "/media/ebook/" is removed from
                // uri wherever it occurs. E.g. base ".../media/ebook/123/" with uri "123/ch1.html"
                // gives "ch1.html", so that directory is not repeated when the two are combined
                // below.
                var index1 = _path.Split(new string[] { mediaPath }, StringSplitOptions.None);

                if (index1.Count() > 1 && uri.Contains(index1[1]))
                {
                    uri = uri.Replace(index1[1], "");
                }
            }


            // Path.Combine uses the platform separator, which is a backslash on Windows, so
            // backslashes are turned into slashes before the Uri is built.
            var url = new Uri(Path.Combine(_path, uri).Replace("\\", "/"));
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            if (headersDictionary != null)
                foreach (var header in headersDictionary)
                {
                    // A caller header that HttpRequestHeaders rejects with a FormatException is
                    // logged and left out of the request.
                    try
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }
                    catch (FormatException e)
                    {
                        _logger.Debug(e);
                    }
                }

            _logger.Debug("(Uri)->: " + request.RequestUri);

            HttpClient httpClient = null;
            try
            {
                // Without authorization the header is still sent, as "Token " followed by an empty
                // token.
                var accessToken = _authService.IsAuthorize ? _authService.GetToken().AcсessToken : "";
                var crossResponse = new CrosslResponse();

                // disposeHandler is false, so disposing the client in finally leaves the
                // provider's handler usable for later requests.
                httpClient = new HttpClient(_httpClientHandlerProvider.GetHandler(HttpClientHandlerType.WebContainer),false);
                httpClient.DefaultRequestHeaders.Add("Authorization", "Token " + accessToken);
                var serverResponse = _httpMessageResponse.GetResponseMessage(request, httpClient, token);

                // Response headers and content headers are flattened into one collection, with
                // multiple values joined by commas. An ArgumentException from the add is ignored
                // without logging; any other exception is logged.
                foreach (var header in serverResponse.Headers)
                {
                    try
                    {
                        crossResponse.Headers.Add(header.Key, string.Join(",", header.Value.ToArray()));
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (Exception e)
                    {
                        _logger.Debug(e);
                    }
                }

                foreach (var header in serverResponse.Content.Headers)
                {
                    try
                    {
                        crossResponse.Headers.Add(header.Key, string.Join(",", header.Value.ToArray()));
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (Exception e)
                    {
                        _logger.Debug(e);
                    }
                }

                // Body and numeric status are filled in whatever the status code is; GetFileStream
                // decides what counts as success.
                crossResponse.Data = await serverResponse.Content.ReadAsStreamAsync();
                crossResponse.StatusCode = (int)serverResponse.StatusCode;
                return crossResponse;
            }
            catch (WebException e)
            {
                // Any failure, not only a WebException, yields a response with status NotFound and
                // no data.
                _logger.Debug(e);
                return new CrosslResponse { StatusCode = CrossResponseStatus.NotFound };
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
                return new CrosslResponse { StatusCode = CrossResponseStatus.NotFound };
            }
            finally
            {
                httpClient?.Dispose();
            }
        }

        /// <summary>
        /// Formats headers one per line as "key = value". Joining a one-element array returns the
        /// value unchanged.
        /// </summary>
        private string HeaderString(Dictionary<string, string> headers)
        {
            var sb = new StringBuilder();
            foreach (var header in headers)
            {
                var value = string.Join(" ", new string[] { header.Value });
                sb.Append(header.Key + " = " + value);
                sb.AppendLine();
            }
            return sb.ToString();
        }

    
        public async Task Close()
        {
        }


        public void Dispose()
        {
           
        }
    }

    /// <summary>
    /// Container over a zip archive that is opened in the constructor and released by Close;
    /// Dispose does nothing.
    /// </summary>
    internal class ZipContainer : IContainer
    {
        private readonly ZipFile _zipFile;
        

        public ZipContainer(string path, IVirtualFileSystem virtualFileSystem)
        {
            // The virtual file system is set before the ZipFile is created. If opening the archive
            // throws, the exception is caught and _zipFile stays null, so every later lookup finds
            // no entry.
            VFS.SetCurrent(virtualFileSystem);
            
            try
            {
                _zipFile = new ZipFile(path);
            }
            catch(Exception)
            {

            }
        }
        

        /// <summary>
        /// When "index.html" is missing, "index.xhtml" is tried instead. A missing entry gives
        /// null, unlike the Stream.Null the folder and web containers return.
        /// </summary>
        public async Task<Stream> GetFileStream(string path)
        {
            ZipEntry entry = null;
            entry = GetEntry(path);

            if (path == "index.html" && entry == null)
            {
                path = "index.xhtml";
                entry = GetEntry(path);
            }


            if (entry == null)
                return null;

            // The entry is copied into a MemoryStream and rewound, so the returned stream stays
            // readable after the using block disposes the zip input stream.
            using (var inputStream = _zipFile.GetInputStream(entry))
            {
                var reader = new MemoryStream();
                inputStream.CopyTo(reader);
                reader.Seek(0, SeekOrigin.Begin);

                return reader;
            }
        }

        internal ZipEntry GetEntry(string path)
        {
            ZipEntry entry = null;
            if (_zipFile == null)
                return null;


            // Leading slashes are stripped before lookup, e.g. "/ch1.html" becomes "ch1.html".
            path = RemoveFirstSlash(path);
            entry = _zipFile.GetEntry(path);

            if (entry == null)
            {
                // the location can be a relative path, so prepend the name of the first entry in the zip file
                var enu = _zipFile.GetEnumerator();
                enu.MoveNext();
                var one = (ZipEntry)enu.Current;
                // E.g. a first entry "OEBPS/" with path "ch1.xhtml" gives "OEBPS/ch1.xhtml". The
                // result can still be null.
                entry = _zipFile.GetEntry(one.Name + path);
            }

            return entry;
        }

        internal string RemoveFirstSlash(string path)
        {
            return path.TrimStart('/');
        }

        public async Task Close()
        {
            // An archive that failed to open leaves _zipFile null, so there is nothing to close.
            _zipFile?.Close();
        }

        public void Dispose()
        {
            ;
        }
    }
}
