/*
 * Downloads one track file straight into the book's storage folder and reports to the caller
 * through the action given to Start. Status changes from the owned FileDownloader become
 * EpubTrackStatus values on the TrackInfo, which is handed back on Downloading and on Complete.
 * Progress and size events and Stop have empty bodies, and the IDownloadStoped receiver is stored
 * but not called.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Content.EpubModels;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.Core.Services.Settings;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.DownloadService
{
    public class TrackDownloadTask : ITrackDownloadTask, IFileDownloaderCallback
    {
        private readonly IFileManager _fileManager;
        private readonly IFileDownloader _fileDownloader;
        private readonly Action<BookEntity, Action<BookEntity>> _callback;
        private Action<TrackInfo> _trackLoadCompleted;
        private readonly ILogger _logger;
        private readonly IAnalytics _analytics;
        private readonly IDownloadStoped _downloadStopped;

        public TrackInfo TrackInfo { get; private set; }

        public TrackDownloadTask(
            IFileManager fileManager,
            ILogger logger,
            IAnalytics analytics,
            IHttpClientHandlerProvider httpHandler,
            Action<BookEntity, Action<BookEntity>> callback,
            IAuthService authService,
            IDownloadStoped downloadStopped,
            IAppVersion appVersion,
            IAppSettings appSettings,
            INetworkConnection networkConnection,
            ILowSpaceCallback lowSpaceCallback
            )
        {
            _downloadStopped = downloadStopped;
            _callback = callback;
            _fileManager = fileManager;
            _logger = logger;
            _analytics = analytics;
            // This instance is the downloader's callback, so its events arrive in the methods
            // below.
            _fileDownloader = new FileDownloader(logger,fileManager,httpHandler,authService, this, appVersion, appSettings, networkConnection, lowSpaceCallback);
        }


        /// <summary>
        /// There is no temp folder: the file is written straight to storage/BookUdid/FileName, the
        /// path TaskPool checks before starting a download.
        /// </summary>
        public async Task Start(TrackInfo trackInfo, Action<TrackInfo> action)
        {
            TrackInfo = trackInfo;
            _trackLoadCompleted = action;
            string path = Path.Combine(PathHelper.BundlesStoragePath, trackInfo.BookUdid);
            await _fileManager.EnsureFolderExists(path);
            // Not awaited and exceptions are swallowed, so Start returns once the folder exists.
            Task.Run(async () =>
            {
                try
                {
                    var pathFile = Path.Combine(path, trackInfo.FileName);
                    await _fileDownloader.Start(trackInfo.DownloadUrl, pathFile, true);
                }
                catch
                {
                    // ignored
                }
            });
        }

        public void Stop()
        {
         
        }

        /// <summary>
        /// In a normal run the callback fires twice, with Loading when the transfer begins and
        /// Loaded when it finishes; any other status leaves TrackInfo unchanged and calls nothing.
        /// </summary>
        public void OnStatusChanged(DownloadStatus status, string error = null)
        {
            switch (status)
            {
                case DownloadStatus.Complete:
                    TrackInfo.Status = EpubTrackStatus.Loaded;
                    _trackLoadCompleted?.Invoke(TrackInfo);
                    break;
                case DownloadStatus.Downloading:
                    TrackInfo.Status = EpubTrackStatus.Loading;
                    _trackLoadCompleted?.Invoke(TrackInfo);
                    break;
            }   
        }

        public void OnDownloadProgressChanged(double percent, double position)
        {
            
        }

        public void OnSizeChanged(long size)
        {
 
        }

      }
}
