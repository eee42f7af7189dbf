/*
 * Runs book downloads keyed by book Udid, refusing new ones once MaxTasks are registered, and
 * starts track downloads without registering them. TryDownload creates a BookDownloadTask,
 * registers it and starts it on a long-running task. Each book task reports back through OnStoped,
 * which removes it, raises AllTaskStopped when none remain and asks the IDownloadGetNext callback
 * for the next book. Entries are added and removed under a static lock object shared by all pool
 * instances.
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
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Mivovan.Core.Services.DownloadService
{
    public class TaskPool : ITaskPool, IDownloadStoped
    {
        private readonly IFileManager _fileManager;

        private readonly ILogger _logger;

        private readonly IHttpClientHandlerProvider _httphandler;

        private readonly IDownloadGetNext _callback;
        private readonly Action<BookEntity, Action<BookEntity>> _bookChanged;
        private readonly IAppVersion _appVersion;
        private readonly IAppSettings _appSettings;
        private readonly INetworkConnection _networkConnection;
        private readonly ILowSpaceCallback _lowSpaceCallback;
        private readonly IAnalytics _analytics;
        private readonly IAuthService _authService;

        public event EventHandler<TrackInfo> TrackStatusChanged;

        public event EventHandler AllTaskStopped;

        /// <summary>
        /// Each entry stays until its task calls OnStoped with the same Udid.
        /// </summary>
        private Dictionary<string, IBookDownloadTask> _downloadTasks = new Dictionary<string, IBookDownloadTask>();

        private static int MaxTasks = 4;

        /// <summary>
        /// Leaves _bookChanged, _callback, _appSettings, _networkConnection and _lowSpaceCallback
        /// unset, so tasks created by a pool built this way receive nulls for them.
        /// </summary>
        public TaskPool(IFileManager fileManager, ILogger logger, IAnalytics analytics, IAuthService authService, 
            IHttpClientHandlerProvider httphandler, IAppVersion appVersion)
        {
            _appVersion = appVersion;
            _httphandler = httphandler;
            _fileManager = fileManager;
            _logger = logger;
            _analytics = analytics;
            _authService = authService;
        }

        public TaskPool(IFileManager fileManager, ILogger logger, IAnalytics analytics, IAuthService authService, 
            IHttpClientHandlerProvider httphandler, Action<BookEntity, Action<BookEntity>> bookChanged, IDownloadGetNext callback, IAppVersion appVersion,
            IAppSettings appSettings, INetworkConnection networkConnection, ILowSpaceCallback lowSpaceCallback)
        {
            _lowSpaceCallback = lowSpaceCallback;
            _callback = callback;
            _bookChanged = bookChanged;
            _networkConnection = networkConnection;
            _appSettings = appSettings;
            _fileManager = fileManager;
            _appVersion = appVersion;
            _logger = logger;
            _httphandler = httphandler;
            _analytics = analytics;
            _authService = authService;
        }

        private static object _downloadLockObject = new object();

        public bool Exists(string udid)
        {
            return _downloadTasks.ContainsKey(udid);
        }

        /// <summary>
        /// Returns false when the pool is full or the book is null, and true both when a new task
        /// starts and when one already exists for the Udid.
        /// </summary>
        public bool TryDownload(BookEntity book)
        {
            if (_downloadTasks.Count >= MaxTasks || book == null)
            {
                return false;
            }

            lock (_downloadLockObject)
            {
                if (Exists(book.Udid))
                {
                    return true;
                }
                var task = new BookDownloadTask(_fileManager, _logger, _analytics, _httphandler, _bookChanged, _authService, this, _appVersion, _appSettings, _networkConnection, _lowSpaceCallback);
                // The task is registered before it is started, still under the lock, so a second
                // call for the same Udid sees it.
                _downloadTasks[book.Udid] = task;
                // Not awaited, so TryDownload returns at once; OnStoped is passed as Start's
                // action argument.
                Task.Factory.StartNew(() => task.Start(book, OnStoped), System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            return true;
        }

        /// <summary>
        /// If the file is already stored, the callback runs at once with StartTrack set. Otherwise
        /// a TrackDownloadTask starts outside the dictionary, so tracks don't count toward MaxTasks
        /// and can't be stopped through the pool.
        /// </summary>
        public async Task TrackDownload(TrackInfo trackInfo, Action<TrackInfo> TrackLoadCompleted)
        {
           
                // storage/Udid/FileName is the same path TrackDownloadTask writes to.
                string key4 = PathHelper.BundlesStoragePath + "/" + trackInfo.BookUdid+"/"+trackInfo.FileName;

                string path4 = System.IO.Path.Combine(key4);

              
                bool trg = await _fileManager.Exists(path4);

                if (!trg)
                {
                    lock (_downloadLockObject)
                    {
                        var task = new TrackDownloadTask(_fileManager, _logger, _analytics, _httphandler, _bookChanged, _authService, this, _appVersion, _appSettings, _networkConnection, _lowSpaceCallback);
                        Task.Factory.StartNew(() => task.Start(trackInfo, TrackLoadCompleted), System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                    }
                }
                else
                {
                    trackInfo.StartTrack = true;

                    TrackLoadCompleted?.Invoke(trackInfo);
                  
                }
        }

        /// <summary>
        /// Returns true only when a task is registered for the Udid and was asked to stop; the
        /// entry itself is removed in OnStoped.
        /// </summary>
        public bool TryStopTaskByBookUdid(string udid)
        {
            if(_downloadTasks.Count == 0 || string.IsNullOrEmpty(udid))
            {
                return false;
            }

            if (Exists(udid))
            {
                var task = GetTaskByBookUdid(udid);
                task.Stop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Вызов колбека к worker или процессу делегировщику, для загрузки книги из очереди
        /// </summary>
        /// <param name="udid">Идентификатор книги</param>
        public void OnStoped(string udid)
        {
            // A null udid removes nothing, but the event check and MoveNext still run, so the next
            // queued book is requested either way.
            if (udid != null)
                lock (_downloadLockObject)
                    _downloadTasks.Remove(udid);
            // нет загрузки книга, отправляем событие
            if (_downloadTasks == null || _downloadTasks.Count < 1)
            {
                AllTaskStopped?.Invoke(this, null);
            }
            _callback.MoveNext();
        }

        /// <summary>
        /// Entries stay registered until each task reports back through OnStoped.
        /// </summary>
        public void TryStopAll()
        {
            foreach(var task in _downloadTasks)
            {
                task.Value.Stop();
            }
        }

        private IBookDownloadTask GetTaskByBookUdid(string udid)
        {
            return _downloadTasks[udid];
        }

        public int GetTaskCount()
        {
            if (_downloadTasks == null)
                return 0;

            return _downloadTasks.Count;

        }

    }
}
