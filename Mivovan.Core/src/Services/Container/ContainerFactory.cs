/*
 * Chooses an IContainer for a book path. A URI that is not a file gets a WebContainer, and an
 * existing local folder a FolderContainer. Any other path is opened and its first bytes are
 * compared with the header prefixes: "PK" gives a zip container, "AZBUKA" an AZBUKA container, and
 * anything else a NullContainer. The stream opened for detection is disposed during detection, and
 * each container receives only the path.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.VirtualFileSystem;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Services.Container.Constants;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Network.Proxy;

namespace Mivovan.Core.Services.Container
{
    /// <summary>
    /// Chooses a container for a book path: web, folder, zip, AZBUKA, or an empty container when nothing
    /// matches.
    /// </summary>
    public class ContainerFactory : IContainerFactory
    {
        /// <summary>
        /// Maps header prefixes to container types; the two prefixes cannot both match one header,
        /// so enumeration order does not affect the result.
        /// </summary>
        private readonly Dictionary<string, ContainerType> _fileHeadersDictionary;
        private readonly IFileManager _fileManager;
        private readonly IVirtualFileSystem _virtualFileSystem;
        private readonly ILogger _logger;
        private readonly INetworkService _networkService;
        private readonly IDataProvider _dataProvider;
        private readonly IHttpClientHandlerProvider _httpClientHandlerProvider;
        private readonly IAuthService _authService;
        private readonly IAppSettings _appSettings;
        private readonly IProxyService _proxyService;
        private readonly IHttpMessageResponse _httpMessageResponse;

        public ContainerFactory(IFileManager fileManager, IHttpMessageResponse httpMessageResponse, IVirtualFileSystem virtualFileSystem, ILogger logger, INetworkService networkService,
                                IDataProvider dataProvider, IAuthService authService, IAppSettings appSettings, IHttpClientHandlerProvider httpClientHandlerProvider)
        {
            _fileHeadersDictionary = new Dictionary<string, ContainerType>
            {
                {"AZBUKA", ContainerType.Azbuka},
                {"PK", ContainerType.Zip},
            };

            _fileManager = fileManager;
            _virtualFileSystem = virtualFileSystem;
            _logger = logger;
            _networkService = networkService;
            _dataProvider = dataProvider;
            _authService = authService;
            _appSettings = appSettings;
            _httpClientHandlerProvider = httpClientHandlerProvider;
            _httpMessageResponse = httpMessageResponse;
        }

        /// <summary>
        /// The path must be absolute for Uri to parse it; a relative path throws
        /// UriFormatException.
        /// </summary>
        public async Task<IContainer> GetContainer(string path)
        {
            bool isLocal = new Uri(path).IsFile;
            if (!isLocal)
            {
                return new WebContainer(_authService, path, _logger, _httpClientHandlerProvider, _httpMessageResponse);
            }

            if (await _fileManager.FolderExists(path))
            {
                return new FolderContainer(_fileManager, path);
            }

            // This stream exists only for detection and is disposed inside ResolveStream.
            Stream stream = await _fileManager.OpenRead(path);

            ContainerType containerType = ResolveStream(stream);
            if (containerType == ContainerType.Zip)
            {
                return new ZipContainer(path, _virtualFileSystem);
            }

            if (containerType == ContainerType.Azbuka)
            {
                return new AzbukaContainer(_dataProvider, path);
            }

            return new NullContainer();
        }

        /// <summary>
        /// Reads up to 58 bytes, decodes them as UTF-8 and returns the type whose prefix starts the
        /// text. A file shorter than 58 bytes leaves the rest of the buffer zeroed, which still
        /// lets a "PK" or "AZBUKA" prefix match. Example: a zip file starts with "PK", so the
        /// result is Zip.
        /// </summary>
        private ContainerType ResolveStream(Stream stream)
        {
            const int headerLength = 58;
            byte[] header = new byte[headerLength];
            stream.Read(header, 0, headerLength);
            stream.Seek(0, SeekOrigin.Begin);

            string encodedHeader = Encoding.UTF8.GetString(header, 0, headerLength);

            // Disposes the stream the caller passed in, so it must not be used after this call.
            stream.Dispose();

            foreach (KeyValuePair<string, ContainerType> dictionaryPair in _fileHeadersDictionary)
            {
                if (encodedHeader.StartsWith(dictionaryPair.Key))
                {
                    return dictionaryPair.Value;
                }
            }

            return ContainerType.Unsupported;
        }
    }
}
