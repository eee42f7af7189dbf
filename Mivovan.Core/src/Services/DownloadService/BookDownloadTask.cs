/*
 * Downloads one book bundle into a temporary folder, moves it into permanent storage, and reports
 * each state change through a callback. A FileDownloader created in the constructor does the
 * transfer and calls back into this class with progress, size and status events. Those events
 * become edits of the BookEntity, which are passed as actions to the owner's callback rather than
 * applied directly. Start must run before any event arrives, because it sets Book and the handlers
 * read it. When a download completes, stops or fails, the IDownloadStoped receiver gets the book's
 * Udid so the pool can free the slot, and a Timer averages speed samples about every 60 seconds.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.Core.Services.Settings;
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.Collections.ObjectModel;
using Mivovan.Core.Services.Content.EpubModels;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace Mivovan.Core.Services.DownloadService
{
    /// <summary>
    /// Implements both the pool's task interface and the downloader's callback interface, so the
    /// FileDownloader it owns reports back to this same instance.
    /// </summary>
    internal class BookDownloadTask : IBookDownloadTask, IFileDownloaderCallback
    {
        private readonly IFileManager _fileManager;
        private readonly IFileDownloader _fileDownloader;
        private readonly Action<BookEntity, Action<BookEntity>> _callback;
        private readonly ILogger _logger;
        private readonly IAnalytics _analytics;
        private readonly IDownloadStoped _downloadStopped;
        /// <summary>
        /// Speed samples in Mbit/s added by OnDownloadProgressChanged. The field is static, so
        /// every BookDownloadTask shares it, and ResetTimer and SendSpeedAnalytic swap in a new
        /// empty collection.
        /// </summary>
        public static ObservableCollection<double> _speedCollection = new ObservableCollection<double>();

        public BookDownloadTask(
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
            // Passing this instance as the callback makes the downloader's events arrive in
            // OnStatusChanged, OnDownloadProgressChanged and OnSizeChanged.
            _fileDownloader = new FileDownloader(logger, fileManager, httpHandler, authService, this, appVersion, appSettings, networkConnection, lowSpaceCallback);
            
        }

        public bool IsBusy => _fileDownloader.IsWorking;

        public BookEntity Book { get; private set; }

        /// <summary>
        /// Sets Book, makes sure the temp folder exists and launches the download without awaiting
        /// it, so the returned task completes once the transfer has been launched, not when it
        /// ends.
        /// </summary>
        public async Task Start(BookEntity book, Action<string> action)
        {
            Book = book;
            await _fileManager.EnsureFolderExists(PathHelper.BundlesTempStoragePath);
            // The temp path is named after the book's Udid, and OnDownloadCompleted later moves
            // this same path into BundlesStoragePath.
            string path = Path.Combine(PathHelper.BundlesTempStoragePath, Book.Udid);
            // An interrupted download keeps the DownloadingUrl it recorded; otherwise DownloadUrl
            // is used, and ChangeDownloadingVersion later stores it as DownloadingUrl.
            var downloadUrl = string.IsNullOrEmpty(book.DownloadingUrl) ? book.DownloadUrl : book.DownloadingUrl;
            _logger.Info($"Старт загрузки учебника {Book.Nomenklatura}");
            _logger.Debug($"Start downloading: {downloadUrl}\nPath: {path}");
            // Runs on the thread pool and is not awaited; exceptions are swallowed here, so the
            // outcome is learned only through the status callbacks.
            Task.Run(async () =>
            {
                try
                {
                    await _fileDownloader.Start(downloadUrl, path, false);
                }
                catch
                {
                    // ignored
                }
            });
            // Timer.Start loops until Stop is called, so it is started without being awaited.
            ResetTimer();
            _timer?.Start();
        }

        /// <summary>
        /// Stops any running timer and replaces it with a fresh 60-second one, clears the speed
        /// samples, and resets the reference position and time so the next sample is measured from
        /// now and from position zero.
        /// </summary>
        private void ResetTimer()
        {
            _timer?.Stop();
            _timer = null;
            _timer = new Timer(60, SendSpeedAnalytic);
            _speedCollection = new ObservableCollection<double>();
            _prevPosition = 0;
            _prevDateTime = DateTime.Now;
        }

        /// <summary>
        /// The timer is reset even when no book was started; the downloader is asked to stop only
        /// after Start has set Book.
        /// </summary>
        public void Stop()
        {
            ResetTimer();
            if (Book == null) return;
            _fileDownloader.Stop();
        }

        /// <summary>
        /// As with every book edit in this class, the state is sent as an action through
        /// NotifyBookChange for the owner to apply.
        /// </summary>
        public void ChangeBookState(BookStatus status)
        {
            NotifyBookChange(b =>
            {
                b.State = status;
            });
        }

        /// <summary>
        /// Must run before ResetVersions, which zeroes DownloadingVersion.
        /// </summary>
        public void ChangeLocalVersion()
        {
            NotifyBookChange(b =>
            {
                b.LocalVersion = b.DownloadingVersion;
            });
        }

        /// <summary>
        /// Fills each value only if it is unset, so an interrupted download keeps its original
        /// target; e.g. DownloadingVersion 0 with ServerVersion 5 becomes 5, while an existing 4
        /// stays 4.
        /// </summary>
        private void ChangeDownloadingVersion()
        {
            NotifyBookChange(b =>
            {
                if (b.DownloadingVersion <= 0)
                {
                    b.DownloadingVersion = b.ServerVersion;
                }

                if (string.IsNullOrEmpty(b.DownloadingUrl))
                {
                    b.DownloadingUrl = b.DownloadUrl;
                }
            });
        }

        /// <summary>
        /// Pairs the current Book with the edit; if no callback was given, the edit is dropped.
        /// </summary>
        public void NotifyBookChange(Action<BookEntity> action)
        {
            _callback?.Invoke(Book, action);
        }

        /// <summary>
        /// Clearing DownloadingUrl makes the next Start fall back to DownloadUrl.
        /// </summary>
        private void ResetVersions()
        {
            NotifyBookChange(b =>
            {
                b.DownloadingVersion = 0;
                b.DownloadingUrl = string.Empty; 
            });
        }

        /// <summary>
        /// Time and byte position of the previous speed sample; ResetTimer sets them to now and
        /// zero.
        /// </summary>
        private DateTime _prevDateTime = DateTime.Now;
        private Timer _timer;
        private double _prevPosition;

        /// <summary>
        /// Each accepted event records one speed sample, stores the new progress on Book and sends
        /// progress and size to the owner.
        /// </summary>
        public void OnDownloadProgressChanged(double Progress, double position)
        {
            // Progress is a fraction, so 0.421 and 0.428 both truncate to 42 and the event is
            // dropped without taking a sample.
            if (Math.Truncate(Book.Progress * 100) == Math.Truncate(Progress * 100)) return; //если не обновился первый знак после запятой - не отправляем событие (список не дергается)
            var currentTime = DateTime.Now;
            var deltaTime = (currentTime - _prevDateTime).TotalSeconds;
            var deltaPosition = position - _prevPosition;
            // Bytes times 8, over 1024*1024 and the elapsed seconds, gives Mbit/s; e.g. 2,621,440
            // bytes in 2 seconds gives 8*2621440/(1048576*2) = 10.
            var speed = 8 * deltaPosition / (1024 * 1024 * deltaTime);
            _speedCollection.Add(Math.Round(speed,2));
            _prevDateTime = currentTime;
            _prevPosition = position;
            // Book is updated locally as well, so the check above compares against the last value
            // accepted.
            Book.Progress = Progress;
            NotifyBookChange(b =>
            {
                b.Progress = Progress;
            });
            // Size is resent from Book, which OnSizeChanged keeps current.
            NotifyBookChange(b =>
            {
                b.Size = Book.Size;
            });
        }

        public void OnSizeChanged(long size)
        {
            // Stored on Book as well as sent, because each progress event resends Book.Size.
            Book.Size = size;
            NotifyBookChange(b =>
            {
                b.Size = size;
            });
        }

        /// <summary>
        /// Maps downloader statuses onto book states; Stop and Error also run the cleanup in
        /// OnDownloadStopped.
        /// </summary>
        public void OnStatusChanged(DownloadStatus status, string error = null)
        {
            switch (status)
            {
                case DownloadStatus.Wait:
                    ChangeBookState(BookStatus.WaitingForServerResponse);
                    break;
                case DownloadStatus.Stop:
                    ChangeBookState(BookStatus.NotReady);
                    OnDownloadStopped();
                    break;
                case DownloadStatus.Error:
                    // The error text is written to Book directly, before the state change is sent.
                    Book.DownloadError = error;
                    ChangeBookState(BookStatus.Error);
                    OnDownloadStopped();
                    break;
                case DownloadStatus.Complete:
                    // The version and state change once the move to storage is done.
                    OnDownloadCompleted();
                    break;
                case DownloadStatus.Downloading:
                    ChangeBookState(BookStatus.Downloading);
                    // The downloading version and URL are recorded only once the transfer actually
                    // begins.
                    ChangeDownloadingVersion();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves the finished bundle from temp to permanent storage, retrying every 10 seconds for
        /// as long as the move throws IOException. Only after the move succeeds are versions and
        /// state updated, analytics logged and the pool notified.
        /// </summary>
        private async void OnDownloadCompleted()
        {
            ResetTimer();
            bool moveCompleteSuccessfull;
            do
            {
                try
                {
                    await _fileManager.TryMove(
                    Path.Combine(PathHelper.BundlesTempStoragePath, Book.Udid),
                    Path.Combine(PathHelper.BundlesStoragePath, Book.Udid),
                    true);
                    moveCompleteSuccessfull = true;
                }
                catch(IOException ex)
                {
                    _logger.Debug(ex);
                    moveCompleteSuccessfull = false;
                    await Task.Delay(TimeSpan.FromSeconds(10));
                }
            } while (!moveCompleteSuccessfull);
            // Order matters: LocalVersion is copied from DownloadingVersion before ResetVersions
            // zeroes it.
            ChangeLocalVersion();
            ResetVersions();
            // Update is chosen when the server has a newer version than the stored one and
            // LocalVersion is nonzero; e.g. ServerVersion 7 with LocalVersion 6 gives Update, and
            // with 7 it gives ReadyForOpen.
            var newStatus = Book.ServerVersion > Book.LocalVersion && Book.LocalVersion != 0 ? BookStatus.Update : BookStatus.ReadyForOpen;
            ChangeBookState(newStatus);
            _analytics.LogEvent("download_book_finished", new Dictionary<string, string>
            {
                { "book_udid", Book.Udid},
                { "book_num", Book.Nomenklatura},
                { "book_title", Book.Title},
            });
            _logger.Info($"Учебник {Book.Nomenklatura} успешно загружен в память");
            // The Udid lets TaskPool remove this task and request the next queued book.
            _downloadStopped.OnStoped(Book.Udid);
        }

        /// <summary>
        /// Shared cleanup after a stop or an error: it clears the in-progress version, restores the
        /// state from any stored copy, deletes the partial download and frees the pool slot.
        /// </summary>
        private async void OnDownloadStopped()
        {
            ResetTimer();
            ResetVersions();
            // A stopped or failed update must not leave an already stored copy marked NotReady or
            // Error, so the state is taken back from the stored bundle.
            if (await _fileManager.Exists(Path.Combine(PathHelper.BundlesStoragePath, Book.Udid)))
            {
                var newStatus = Book.ServerVersion > Book.LocalVersion && Book.LocalVersion != 0 ? BookStatus.Update : BookStatus.ReadyForOpen;
                ChangeBookState(newStatus);
            }
            // Deletion happens whether or not a stored copy exists, and before the pool is
            // notified.
            await _fileManager.DeleteFile(Path.Combine(PathHelper.BundlesTempStoragePath, Book.Udid));
            _downloadStopped.OnStoped(Book.Udid);
        }

        private void OnDownloadCompletedWithError()
        {
            ResetTimer();
            _analytics.LogEvent("download_book_failed", new Dictionary<string, string>
            {
                { "book_udid", Book.Udid},
                { "book_num", Book.Nomenklatura},
                { "book_title", Book.Title},
            });
            _logger.Info($"Ошибка загрузки учебника {Book.Nomenklatura}");
            _downloadStopped.OnStoped(Book.ServerBookState);
        }

        /// <summary>
        /// Runs on each timer tick and averages the samples gathered since the previous tick. It
        /// maps the average onto a range label and then starts a new sample set; with no samples it
        /// only resets the set.
        /// </summary>
        void SendSpeedAnalytic()
        {
            if (_speedCollection.Count < 1)
            {
                _speedCollection = new ObservableCollection<double>();
                return;
            }
            var averageSpeed = _speedCollection.Average();
            GetSpeedInterval(averageSpeed);
            _speedCollection = new ObservableCollection<double>();
        }

        /// <param name="averageSpeed">Mbit/s</param>
        private string GetSpeedInterval(double averageSpeed)
        {
            // Each range includes its lower bound but not its upper: 5 falls in "5-10", 4.99 falls
            // in "1-5", and values from 100000 up get the last label.
            if (averageSpeed < 1)
            {
                return "Менее 1";
            }
            else if (averageSpeed >= 1 && averageSpeed < 5)
            {
                return "1-5";
            }
            else if (averageSpeed >= 5 && averageSpeed < 10)
            {
                return "5-10";
            }
            else if (averageSpeed >= 10 && averageSpeed < 20)
            {
                return "10-20";
            }
            else if (averageSpeed >= 20 && averageSpeed < 50)
            {
                return "20-50";
            }
            else if (averageSpeed >= 50 && averageSpeed < 100)
            {
                return "50-100";
            }
            else if (averageSpeed >= 100 && averageSpeed < 500)
            {
                return "100-500";
            }
            else if (averageSpeed >= 500 && averageSpeed < 1000)
            {
                return "500-1000";
            }
            else if (averageSpeed >= 1000 && averageSpeed < 5000)
            {
                return "1000-5000";
            }
            else if (averageSpeed >= 5000 && averageSpeed < 10000)
            {
                return "5000-10000";
            }
            else if (averageSpeed >= 10000 && averageSpeed < 50000)
            {
                return "10000-50000";
            }
            else if (averageSpeed >= 50000 && averageSpeed < 100000)
            {
                return "50000-100000";
            }
            else
            {
                return "Более 100000";
            }
        }
    }

    /// <summary>
    /// Counts whole seconds with one-second delays and invokes SendSpeedAnalytics each time the
    /// count reaches WaitTime, then restarts the count.
    /// </summary>
    public class Timer
    {
        private int _seconds;
        private int _waitTime;
        private bool _isRunning;
        private Action _sendSpeedAnalytics;

        public event EventHandler Elapsed;

        protected virtual void OnTimerElapsed()
        {
            Elapsed?.Invoke(this, new EventArgs());
        }

        public int Seconds { get => _seconds; set => _seconds = value; }
        public int WaitTime { get => _waitTime; set => _waitTime = value; }
        public bool IsRunning { get => _isRunning; set => _isRunning = value; }
        public Action SendSpeedAnalytics { get => _sendSpeedAnalytics; set => _sendSpeedAnalytics = value; }

        public Timer(int waitTime, Action sendSpeedAnalytics)
        {
            WaitTime = waitTime;
            SendSpeedAnalytics = sendSpeedAnalytics;
        }

        /// <summary>
        /// With WaitTime 60, the action first runs after about 60 one-second delays and then about
        /// every 60 seconds, until IsRunning turns false.
        /// </summary>
        public async Task Start()
        {
            Seconds = 0;
            IsRunning = true;
            while (IsRunning)
            {
                if (WaitTime == Seconds)
                {
                    SendSpeedAnalytics?.Invoke();
                    Seconds = 0;
                }

                await Task.Delay(1000);
                Seconds++;
            }
        }

        /// <summary>
        /// Only clears the flag; a running loop sees it after its current one-second delay ends.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
            Seconds = 0;
        }
    }
}
