/*
 * Holds the bookmark list for the open book and the reader's position: CurrentBookUdid,
 * PageNumber, ChapterHref and Text, which callers set before adding or removing bookmarks.
 * LoadBookMarks must run first: it fills the list from the repository, then starts a background
 * server sync whose result replaces the list through OnListSyncronized. AddBookmark and
 * RemoveBookmark update the list, raise the change events, queue the server action through the
 * sync service and write the local repository, all under one lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Network;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Services.Bookmarks;

namespace Mivovan.Core.Services.Bookmarks
{
    public class BookmarksService: IBookmarkService
    {
        #region Private Properties
        private readonly IRepository _repository;
        private readonly IBookmarkSyncService _bookmarkSyncService;
        private readonly IAuthService _authService;
        private readonly IAnalytics _analytics;

        /// <summary>
        /// Static, so it is shared by all instances; it guards add and remove, but not
        /// LoadBookMarks or the list replacement after a sync.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// Null until LoadBookMarks runs, and replaced with a new list after each server sync.
        /// </summary>
        private List<BookmarkLocal> _list;
        #endregion

        #region Public EventHandlers

        public event EventHandler<List<BookmarkLocal>> BookmarksListChanged;
        public event EventHandler<bool> PageHaveBookmark;
        public event EventHandler<int> GotToPaperPage;
        #endregion

        #region Public Properties

        public string CurrentBookUdid { get; set; }

        public int PageNumber { get; set; }

        public string ChapterHref { get; set; }

        public string PackageHref { get; set; }

        public string Text { get; set; }

        #endregion

        #region Constructor

        public BookmarksService(IRepository repository, IBookmarkSyncService bookmarkSyncService, IAuthService authService, IAnalytics analytics)
        {
            _repository = repository;
            _bookmarkSyncService = bookmarkSyncService;
            _authService = authService;
            _analytics = analytics;

            bookmarkSyncService.OnListSyncronized += BookmarkSyncService_OnListSyncronized;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Allows one bookmark per page: nothing happens if the list already has one on PageNumber
        /// or the same bookmark waits in the sync queue. The cfi is wrapped, so "/6/4" is stored as
        /// "epubcfi(/6/4)".
        /// </summary>
        public void AddBookmark(string cfi)
        {
            var bookmark = new BookmarkLocal
            {
                BookUdid = CurrentBookUdid,
                CFI = $"epubcfi({cfi})",
                ChapterHref = ChapterHref,
                PageNumber = PageNumber,
                Text = Text,
                UserId = _authService.UserId
            };

            lock (_lockObj)
            {
                if (_list.Exists(x => x.PageNumber == PageNumber) || _bookmarkSyncService.IsInQueue(bookmark))
                {
                    return;
                }

                _analytics.LogEvent("add_bookmark");

                PageHaveBookmark?.Invoke(this, true);

                _list.Add(bookmark);

                BookmarksListChanged?.Invoke(this, _list);

                // The create is queued before the local row is written, and the local row carries
                // no ServerId.
                _bookmarkSyncService.AddToQueue(bookmark, BookmarkActionType.Create);

                _repository.BookmarkRepository.Create(bookmark);
            }
        }

        /// <summary>
        /// A null bookmark means the one on the current page; if there is none, nothing happens.
        /// </summary>
        public void RemoveBookmark(BookmarkLocal bookmark)
        {
            if (bookmark == null)
            {
                BookmarkLocal firstOrDefault = _list.FirstOrDefault(x => x.PageNumber == PageNumber);
                if (firstOrDefault == null)
                {
                    return;
                }

                bookmark = firstOrDefault;
                PageHaveBookmark?.Invoke(this, false);
            }

            lock (_lockObj)
            {
                // Skipped while an action with the same JSON or server id is still waiting in the
                // sync queue.
                if (_bookmarkSyncService.IsInQueue(bookmark))
                {
                    return;
                }

                _analytics.LogEvent("remove_bookmark");

                if (bookmark.PageNumber == PageNumber)
                {
                    PageHaveBookmark?.Invoke(this, false);
                }

                _list.Remove(bookmark);

                BookmarksListChanged?.Invoke(this, _list);

                _bookmarkSyncService.AddToQueue(bookmark, BookmarkActionType.Delete);

                _repository.BookmarkRepository.Delete(bookmark);
            }
        }
        
        public void LoadBookMarks()
        {
            _list = _repository.BookmarkRepository.GetWhere(x => x.BookUdid == CurrentBookUdid && x.UserId == _authService.UserId).ToList();

            BookmarksListChanged?.Invoke(this, _list);

            // The sync runs in the background and its errors are swallowed; CurrentBookUdid is
            // read when the task runs, not when it is queued.
            Task.Run(async () =>
            {
                try
                {
                    await _bookmarkSyncService.LoadBookmarksForBook(CurrentBookUdid);
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Raises PageHaveBookmark on every page change, with true or false depending on whether
        /// the list has a bookmark on that page.
        /// </summary>
        public void ChangePageNumber(int number)
        {
            PageNumber = number;
            PageHaveBookmark?.Invoke(this, _list.Exists(x => x.PageNumber == number));
        }

        public void GoToBookmark(int pageNum)
        {
            GotToPaperPage?.Invoke(this, pageNum);
        }

        #endregion

        #region Private Methods

        private void BookmarkSyncService_OnListSyncronized(object sender, List<BookmarkLocal> e)
        {
            // Takes the server's list as is, so any later local edits apply to that list.
            _list = e;
            BookmarksListChanged?.Invoke(this, _list);
        }
        #endregion
    }
}
