/*
 * Coordinates book and track downloads. A book goes to a task pool, and if the pool turns it down
 * it waits in a queue marked WaitingForDownload. Every book state change goes through BookChanged:
 * it raises BookChange, applies the action to the book, saves the book by Udid and re-checks
 * whether downloading is active. The pool is built with BookChanged and with this instance, and
 * when all its tasks stop it triggers the same status check. That check raises StartDownloading or
 * StopDownloading. MoveNext takes the next queued book and sends it through DownloadBook again.
 */
using System;
using Mivovan.Core.Services.Content.EpubModels;
using Mivovan.Core.Services.KeySource.Interfaces;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using System.Linq;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services.Settings;
using Mivovan.Core.Services.Auth;

namespace Mivovan.Core.Services.DownloadService
{
	public class DownloadService : IDownloadService, IDownloadGetNext, ILowSpaceCallback
	{
		readonly IFileManager _fileManager;
		readonly ITaskPool _taskPool;
		readonly IRepository _repository;
		readonly IWaitingQueue<BookEntity> _waitingQueue;
		readonly ILogger _logger;
		readonly IAnalytics _analytics;

		IDownloadServiceCallback _callbackToUi;

		public event EventHandler<Action<BookEntity>> BookChange;
		public event EventHandler LowAvailableSpace;
		public event EventHandler StartDownloading;
		public event EventHandler StopDownloading;
		public event EventHandler<TrackInfo> TrackSatusChanged;

		/// <summary>
		/// Makes the repository lookup and update in UpdateBook one step, so concurrent callbacks
		/// cannot interleave them.
		/// </summary>
		object lockObject = new object();

		public DownloadService(
			IFileManager fileManager,
			ILogger logger,
			IRepository repository,
			IHttpClientHandlerProvider handler,
			IAuthService authService,
			IAppVersion appVersion,
			IAppSettings appSettings,
			INetworkConnection networkConnection,
			IAnalytics analytics)
		{
			_logger = logger;
			_repository = repository;
			_fileManager = fileManager;
			_analytics = analytics;
			_taskPool = new TaskPool(_fileManager, _logger, _analytics, authService, handler, BookChanged, this, appVersion, appSettings, networkConnection, this);
			_waitingQueue = new WaitingQueue<BookEntity>();
			// After the pool reports that every task has stopped, the listeners learn whether
			// queued work remains.
			_taskPool.AllTaskStopped += TaskPoolOnAllTaskStopped;
		}

		void TaskPoolOnAllTaskStopped(object sender, EventArgs eventArgs)
		{
			CheckDownloadStatus();
		}

		public void BookChanged(BookEntity book, Action<BookEntity> bookAction)
		{
			// The event is raised before the action runs, with the book's Udid as sender, so
			// handlers receive the change to apply rather than the updated book.
			BookChange?.Invoke(book.Udid, bookAction);
			bookAction(book);
			UpdateBook(book);
			CheckDownloadStatus();
		}

		public void DownloadBook(BookEntity book)
		{
			// Analytics logs "download_book_started" only when the pool declines the book and it
			// is queued.
			if (_taskPool.TryDownload(book))
				return;

			_analytics.LogEvent("download_book_started", new System.Collections.Generic.Dictionary<string, string>() {
					{ "book_title", book.Title},
					{ "book_num",book.Nomenklatura },
					{ "book_download_url", book.DownloadUrl }
				});

			_waitingQueue.AddToQueue(book);
			BookChanged(book, b => b.State = BookStatus.WaitingForDownload);
			UpdateBook(book);
		}

		public void DownloadTrack(TrackInfo trackInfo)
		{
			_taskPool.TrackDownload(trackInfo, TrackStatusChanged);
		}

		public async Task<bool> TrackExist(TrackInfo trackInfo)
		{
			// Track files are expected at BundlesStoragePath/BookUdid/FileName.
			var path = PathHelper.BundlesStoragePath + "/" + trackInfo.BookUdid + "/" + trackInfo.FileName;
			var file = System.IO.Path.Combine(path);
			return await _fileManager.Exists(file);
		}

		public void TrackStatusChanged(TrackInfo trackInfo)
		{
			TrackSatusChanged?.Invoke(this, trackInfo);
		}

		public async void StopBook(BookEntity book)
		{
			// A queued book is just removed from the queue. Otherwise an active pool task for it
			// is stopped. Analytics logs the stop only when one of these succeeded.
			if (_waitingQueue.TryFoundBookByQuery(b => b.Udid == book.Udid))
			{
				_analytics.LogEvent("download_book_stopped", new System.Collections.Generic.Dictionary<string, string>() {
					{ "book_title", book.Title},
					{ "book_num", book.Nomenklatura}
				});

				_waitingQueue.RemoveFromQueue(book);
			}
			else if (_taskPool.TryStopTaskByBookUdid(book.Udid))
			{
				_analytics.LogEvent("download_book_stopped", new System.Collections.Generic.Dictionary<string, string>() {
					{ "book_title", book.Title},
					{ "book_num", book.Nomenklatura}
				});

			}

			// State is first reset to NotReady. A book folder that already exists then overrides it.
			BookChanged(book, b => b.State = BookStatus.NotReady);

			// A null Udid becomes an empty name, so the check then falls on the bundles folder
			// itself.
			if (await _fileManager.Exists(System.IO.Path.Combine(PathHelper.BundlesStoragePath, book.Udid ?? string.Empty)))
			{
				// Update only when the server is ahead of a non-zero local version. Server 3
				// with local 2 gives Update; local 0 gives ReadyForOpen.
				var status = book.ServerVersion > book.LocalVersion && book.LocalVersion != 0 ? BookStatus.Update : BookStatus.ReadyForOpen;
				BookChanged(book, b => b.State = status);
			}

			// Progress is cleared and saved after the state has settled.
			book.Progress = 0;
			UpdateBook(book);
		}

		void UpdateBook(BookEntity book)
		{
			lock (lockObject)
			{
				var local = _repository.BookRepository
					.GetWhere(i => i.Udid == book.Udid)
					.FirstOrDefault();

				// Books missing from the repository are never inserted; the update is silently
				// skipped.
				if (local == null)
					return;

				// The stored Id is copied so that Update targets the existing row.
				book.Id = local.Id;
				_repository.BookRepository.Update(book);
			}
		}

		public void StopAll()
		{
			// The queue is cleared before the tasks stop, so a MoveNext during stopping finds
			// nothing to start.
			_waitingQueue.TryToClear();
			_taskPool.TryStopAll();
		}

		public void MoveNext()
		{
			// If the pool declines the book again, DownloadBook puts it back in the queue.
			var book = _waitingQueue.DequeueNext();
			if (book != null)
				DownloadBook(book);
		}

		public void OnLowSpace()
		{
			if (LowAvailableSpace == null)
				return;
			// The event is raised with null arguments.
			LowAvailableSpace(this, null);
		}

		public void CheckDownloadStatus()
		{
			// StopDownloading fires only when the queue is empty and the pool has no tasks. For
			// example, an empty queue with one running task raises StartDownloading.
			if (!_waitingQueue.HasNext() && _taskPool.GetTaskCount() <= 0)
			{
				StopDownloading?.Invoke(this, null);
				return;
			}
			StartDownloading?.Invoke(this, null);
		}
	}
}
