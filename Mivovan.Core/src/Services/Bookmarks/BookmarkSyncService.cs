/*
 * Queues bookmark creates and deletes in the repository and replays them to the server one at a
 * time through a single BookmarkQueueTask, then reloads the server's list. AddToQueue stores each
 * item and either starts it at once or puts it in an in-memory waiting queue. The task's events
 * delete a finished item or update a failed one, then start the next waiting item. After the last
 * success, LoadBookmarksForBook replaces the local bookmarks for that book with the server's and
 * raises OnListSyncronized. Items still in the database are replayed by StartQueueIfExist when
 * authorization turns true or when a book with pending items is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.Repository;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.Bookmarks
{
    public class BookmarkSyncService : IBookmarkSyncService
    {
        #region Private Properties
        private readonly INetworkService _networkService;
        private readonly IAuthService _authService;
        private readonly IRepository _repository;
        private ILogger _logger;

        /// <summary>
        /// The one task runs at most one item at a time; _runningItem records which one, so
        /// IsPending can recognize it.
        /// </summary>
        private BookmarkQueueTask _bookmarkQueueTask;
        /// <summary>
        /// Lives only in memory; the database copy of each item lets StartQueueIfExist rebuild the
        /// queue later.
        /// </summary>
        private IWaitingQueue<BookmarkQueueTableEntity> _waitingQueue;
        private BookmarkQueueTableEntity _runningItem;
        #endregion


        #region Public EventHandlers
        public event EventHandler<List<BookmarkLocal>> OnListSyncronized;
        #endregion

        #region Constructor
        public BookmarkSyncService(INetworkService networkService, IAuthService authService, IRepository repository, ILogger logger)
        {
            _networkService = networkService;
            _authService = authService;
            _repository = repository;
            _logger = logger;

            _bookmarkQueueTask = new BookmarkQueueTask(networkService, authService, repository, logger);
            _bookmarkQueueTask.OnFinished += _bookmarkQueueTask_OnFinished;
            _bookmarkQueueTask.OnError += _bookmarkQueueTask_OnError;
            _authService.OnAutorizeChange += authService_OnAutorizeChange;

            _waitingQueue = new WaitingQueue<BookmarkQueueTableEntity>();
        }

        #endregion

        #region Private Methods

        private void authService_OnAutorizeChange(object sender, bool e)
        {
            // Only a change to authorized replays the queue; signing out does nothing here.
            if (e)
            {
                StartQueueIfExist();
            }
        }

        private void _bookmarkQueueTask_OnError(object sender, BookmarkQueueTableEntity e)
        {
            // A failed item stays stored, so it is retried on the next StartQueueIfExist; the
            // queue still moves on to the next waiting item.
            _repository.BookmarkQueryRepository.Update(e);

            if (_waitingQueue.HasNext())
            {
                BookmarkQueueTableEntity item = _waitingQueue.DequeueNext();
                _runningItem = item;
                _bookmarkQueueTask.Start(item);
            }
        }

        private void _bookmarkQueueTask_OnFinished(object sender, BookmarkQueueTableEntity e)
        {
            // A successful item is removed from storage before the next one starts.
            _repository.BookmarkQueryRepository.Delete(e);

            if (_waitingQueue.HasNext())
            {
                BookmarkQueueTableEntity item = _waitingQueue.DequeueNext();
                _runningItem = item;
                _bookmarkQueueTask.Start(item);
            }
            else
            {
                // The server reload runs only once the waiting queue is empty, for the book of the
                // item that just finished, on the thread pool; its exceptions are logged and not
                // rethrown.
                Task.Run(async () =>
                {
                    try
                    {
                        await LoadBookmarksForBook(e.BookUdid);
                    }
                    catch (Exception exception)
                    {
                        _logger?.Debug(exception);
                    }
                });
            }
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// A create stores the serialized CFI, chapter and page as ContentJSON; a delete stores the
        /// server id. Other action types return without queuing anything.
        /// </summary>
        public void AddToQueue(BookmarkLocal bookmark, BookmarkActionType type)
        {
            string json;
            BookmarkQueueTableEntity item;
            switch (type)
            {
                case BookmarkActionType.Create:
                    json = CreateServerJSON(bookmark);
                    item = new BookmarkQueueTableEntity
                    {
                        ActionType = type,
                        BookUdid = bookmark.BookUdid,
                        ContentJSON = json,
                        UserId = bookmark.UserId
                    };
                    break;

                case BookmarkActionType.Delete:
                    // A delete carries only the server id. A bookmark without a ServerId has not
                    // reached the server: its stored create is dropped instead.
                    if (bookmark.ServerId == null)
                    {
                        json = CreateServerJSON(bookmark);
                        // Matching is by identical JSON and user. Example: deleting a page-12
                        // bookmark that has no ServerId removes a stored create whose JSON came
                        // from the same CFI, chapter and page, so nothing is ever sent.
                        _repository.BookmarkQueryRepository.DeleteWhere(x => x.ActionType == BookmarkActionType.Create &&
                                                                             x.ContentJSON == json && x.UserId == bookmark.UserId);
                        return;
                    }
                    json = bookmark.ServerId;
                    item = new BookmarkQueueTableEntity
                    {
                        ActionType = type,
                        BookUdid = bookmark.BookUdid,
                        ContentJSON = json,
                        UserId = bookmark.UserId
                    };
                    break;

                default:
                    return;
            }

            // When the task is idle the item is written to the database and starts at once.
            if (!_bookmarkQueueTask.IsWorking)
            {
                //if Queue is empty, just start task
                _repository.BookmarkQueryRepository.Create(item);
                _runningItem = item;
                _bookmarkQueueTask.Start(item);
                return;
            }
            else
            {
                //.. otherwise add this task to waiting queue for this user and continue waiting
                _waitingQueue.AddToQueue(item);
            }
      
            // Reached only on the waiting path; the item is stored as well, so it survives even
            // though the in-memory queue does not.
            _repository.BookmarkQueryRepository.Create(item);
        }

        /// <summary>
        /// With no bookId every stored item of the current user is replayed; it runs on authorization and whenever a
        /// book still has pending items.
        /// </summary>
        public void StartQueueIfExist(string bookId = null)
        {
            List<BookmarkQueueTableEntity> items;
            if (bookId == null)
            {
                items = _repository.BookmarkQueryRepository.GetWhere(x => x.UserId == _authService.UserId).ToList();
            }
            else
            {
                items = _repository.BookmarkQueryRepository.GetWhere(x => x.BookUdid == bookId && x.UserId == _authService.UserId).ToList();
            }
            //we need to load all bookmarks queries
            foreach (var item in items)
            {
                // Skips items already running or waiting, so replaying twice, once on
                // authorization and again on book load, does not queue duplicates.
                if (IsPending(item))
                {
                    continue;
                }

                // The first non-pending item starts the task; the rest go to the waiting queue in
                // database order.
                if (!_bookmarkQueueTask.IsWorking)
                {
                    //if Queue is empty, just start task
                    _runningItem = item;
                    _bookmarkQueueTask.Start(item);
                }
                else
                {
                    //.. otherwise add this task to waiting queue for this user and continue waiting
                    _waitingQueue.AddToQueue(item);
                }
            }

            return;
        }

        /// <summary>
        /// If this user has stored queue items for the book, they are replayed instead of fetching,
        /// and the fetch happens after the queue empties through the OnFinished handler.
        /// </summary>
        public async Task LoadBookmarksForBook(string bookId)
        {
            //if we have any waiting task for this book we want to load
            //we shouldnt load them from server, we just wait for bookmark action in queue
            if (_repository.BookmarkQueryRepository.GetWhere(x => x.UserId == _authService.UserId &&
                                                                  x.BookUdid == bookId).Any())
            {
                StartQueueIfExist(bookId);
                return;
            }

            try
            {
                // Every returned bookmark is stored under this bookId and the current user.
                List<BookmarkServer> bookmarks = await _networkService.GetBookmarks();
                _logger.Debug($"Retrieved [{bookmarks.Count}] bookmarks, flushing local repository");

                // Local rows for this book and user are deleted first, so the server list replaces
                // them instead of adding to them.
                _repository.BookmarkRepository.DeleteWhere(x => x.BookUdid == bookId && x.UserId == _authService.UserId);

                List<BookmarkLocal> books = new List<BookmarkLocal>();
                foreach (BookmarkServer b in bookmarks)
                {
                    var bookmarkLocal = new BookmarkLocal
                    {
                        CFI = b.fragment_cfi,
                        ChapterHref = b.chapter_href,
                        PackageaHref = b.package_href,
                        PageNumber = int.Parse(b.paper_page),
                        ServerId = b.id,
                        BookUdid = bookId,
                        Text = b.title,
                        UserId = _authService.UserId
                    };

                    books.Add(bookmarkLocal);
                    _repository.BookmarkRepository.Create(bookmarkLocal);
                }

                //invoke event to notify core 
                OnListSyncronized?.Invoke(this, books);
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }
        }

        /// <summary>
        /// True when a waiting item carries this bookmark's create JSON or its server id; the
        /// running item is not checked, and an exception from the lookup yields false.
        /// </summary>
        public bool IsInQueue(BookmarkLocal bookmark)
        {
            try
            {
                return _waitingQueue.TryFoundBookByQuery(book => (book.ContentJSON == CreateServerJSON(bookmark) || book.ContentJSON == bookmark.ServerId));
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// True when an item with the same action, book, content and user is running or waiting.
        /// Example: a stored create for page 12 that is already running is skipped rather than
        /// started a second time.
        /// </summary>
        private bool IsPending(BookmarkQueueTableEntity item)
        {
            Func<BookmarkQueueTableEntity, bool> same = x => x != null && x.ActionType == item.ActionType &&
                                                             x.BookUdid == item.BookUdid &&
                                                             x.ContentJSON == item.ContentJSON &&
                                                             x.UserId == item.UserId;
            if (_bookmarkQueueTask.IsWorking && same(_runningItem))
            {
                return true;
            }

            try
            {
                return _waitingQueue.TryFoundBookByQuery(x => same(x));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Includes chapter_href only when ChapterHref is set. The string serves as the bookmark's
        /// identity when matching queued creates, so the same bookmark must always produce the same
        /// JSON.
        /// </summary>
        private string CreateServerJSON(BookmarkLocal bookmark)
        {
            string json = bookmark.ChapterHref == null
                ? JsonConvert.SerializeObject(new BookmarkServer {fragment_cfi = bookmark.CFI, paper_page = bookmark.PageNumber.ToString()})
                : JsonConvert.SerializeObject(new BookmarkServer {fragment_cfi = bookmark.CFI, chapter_href = bookmark.ChapterHref, paper_page = bookmark.PageNumber.ToString() });

            _logger.Debug(json);

            return json;
        }
        #endregion
    }
}
