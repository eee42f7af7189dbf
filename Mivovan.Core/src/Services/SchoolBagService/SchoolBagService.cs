/*
 * Keeps the user's book list and the demo book list in step across the local repository, the
 * bundle folder on disk and the network service, and hands each list to the caller through a
 * callback. The load methods first report the cached rows, then fetch the server list and drop
 * book types the display should not show. They then copy local download state onto the server
 * entries, recheck bundle files on disk, save the merged list and report it a second time.
 * Downloads are passed to the download service, whose start, stop and low-space events are raised
 * again from here; low space also deletes bundle files that match no cached book. The last
 * callback given to a load method is kept, so a filter change can send a filtered view of the last
 * book list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.DataBase.@interface;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.Core.Services.Repository;
using System.IO;

namespace Mivovan.Core.Services.SchoolBagService
{
    public class SchoolBagService : ISchoolBagService
    {
        /// <summary>
        /// Cached demo rows. The demo load methods replace this list with the merged server list
        /// after saving. SaveDemoBooks reads it for LastDocRef, DeleteUnusedBooks keeps files that
        /// match it, and UpdateDemoBookStatus edits it.
        /// </summary>
        private List<DemoBookEntity> _localDemoBooks = new List<DemoBookEntity>();
        /// <summary>
        /// Cached rows of the current user's books, filled by Init and LoadSchoolBagItems. It is
        /// cleared when the user is not authorized, and it is the set that DownloadAll, StopAll and
        /// DeleteUnusedBooks work over.
        /// </summary>
        private List<BookEntity> _localBooks = new List<BookEntity>();
        /// <summary>
        /// Copy of the demo list last passed to the callback.
        /// </summary>
        List<IEntity> _demoBookList = new List<IEntity>();
        /// <summary>
        /// Copy of the book list last passed to the callback; Filter_OnFiltersChanged filters this
        /// list, not the repository.
        /// </summary>
        List<IEntity> _bookList = new List<IEntity>();
        readonly IDownloadService _downloadService;
        readonly IRepository _repository;
        readonly IAuthService _authService;
        readonly INetworkService _networkService;
        readonly IFileManager _fileManager;
        readonly ILogger _logger;
        /// <summary>
        /// One-shot flag set by SetRefreshFromServer. The next LoadSchoolBagItems call consumes it
        /// and fetches from the server even when the caller passed false.
        /// </summary>
        private bool _refreshFromServer;
        /// <summary>
        /// When true, Init first renames bundle files from Udid to ExternalRiderId before resuming
        /// downloads.
        /// </summary>
        private bool _migrateNeed;
        /// <summary>
        /// Set only while StopAll runs, so that DownloadAll queues nothing during that window.
        /// </summary>
        private bool _isStopDownloading;
        /// <summary>
        /// Callback from the latest load call, reused when filters change.
        /// </summary>
        private Action<LoadSchoolBagItemsCallbackModel> _callback;

        public event EventHandler StartDownloading;
        public event EventHandler StopDownloading;
        public event EventHandler LowAvailableSpace;

        /// <summary>
        /// Serializes the file-deletion loop in DeleteUnusedBooks.
        /// </summary>
        private object lockobject = new object();

        public IFilter Filter { get; private set; }

        public SchoolBagService(IAuthService authService, IDownloadService downloadService,
            IRepository repository, INetworkService networkService,
            IFileManager fileManager, ILogger logger, IThreadService threadService)
        {
            _networkService = networkService;
            _authService = authService;
            _repository = repository;
            _downloadService = downloadService;
            _fileManager = fileManager;
            _logger = logger;
            // The three download service events are forwarded as this service's own events, with
            // this service as sender.
            _downloadService.StartDownloading += _downloadService_StartDownloading;
            _downloadService.StopDownloading += _downloadService_StopDownloading;
            _downloadService.LowAvailableSpace += _downloadService_LowAvailableSpace;
            // The filter receives the services it needs, and every change to it rebuilds the shown
            // list through Filter_OnFiltersChanged.
            Filter = new Filter(_authService, networkService, threadService, logger);
            Filter.OnFiltersChanged += Filter_OnFiltersChanged;
        }

        /// <summary>
        /// Resumes every demo book and user book left WaitingForDownload, Downloading or in Error
        /// at the last run.
        /// </summary>
        public async Task Init()
        {
            // Migration of the bundle folder. A file whose name equals a book's Udid is renamed to
            // that book's ExternalRiderId, or deleted when a file with that name already exists in
            // the same folder.
            if (_migrateNeed)
            {

                var localBooks = _repository.BookRepository.GetAll();
                await _fileManager.EnsureFolderExists(PathHelper.BundlesStoragePath);
                // The file list, and the Exists check below, are waited on synchronously through
                // Result.
                foreach (var i in _fileManager.GetFilesIn(PathHelper.BundlesStoragePath).Result)
                {
                    var filename = Path.GetFileName(i);
                    var directory = Path.GetDirectoryName(i);
                    var book = localBooks.FirstOrDefault(x => x.Udid == filename);

                    if (book != null)
                    {
                        if (_fileManager.Exists(Path.Combine(directory, book.ExternalRiderId)).Result == false)
                        {
                            _fileManager.RenameFile(i, Path.Combine(directory, book.ExternalRiderId));
                        }
                        else
                        {
                            _fileManager.DeleteFile(i);
                        }
                    }
                    else
                    {
                        book = localBooks.FirstOrDefault(x => x.ExternalRiderId == filename);
                    }
                }
            }

            // Demo rows are read before user rows. Each demo or user book left mid-download or in
            // Error is handed back to the download service one at a time.
            _localDemoBooks = _repository.DemoBookRepository.GetAll().ToList();
            foreach (var item in _localDemoBooks)
            {
                if (item.State == BookStatus.WaitingForDownload || item.State == BookStatus.Downloading ||
                    item.State == BookStatus.Downloading || item.State == BookStatus.Error)
                {
                    await BookDownload(item);
                }
            }

            // Only the rows whose UserId matches the signed-in user are resumed and cached.
            _localBooks = _repository.BookRepository.GetWhere(x => x.UserId == _authService.UserId).ToList();
            foreach (var item in _localBooks)
            {
                if (item.State == BookStatus.WaitingForDownload || item.State == BookStatus.Downloading ||
                    item.State == BookStatus.Downloading || item.State == BookStatus.Error)
                {
                    await BookDownload(item);
                }
            }
        }

        public Task Subscribe(IDownloadServiceCallback downloadServiceCallback)
        {
            return Task.FromResult(true);
        }

        private void Filter_OnFiltersChanged(object sender, EventArgs e)
        {
            // The handler reacts only when the sender is the Filter and a book list has already
            // been reported.
            var filter = sender as Filter;

            if (filter == null || _bookList.Count == 0) return;



            // Filtering runs only when at least one of the four criteria is set. For author,
            // subject and publisher, a title of "Все" puts no limit on the result, and a unit
            // limits it only when its Number is 0 or more.
            if (filter.Unit != null || filter.Author != null || filter.Publisher != null || filter.Subject != null)
            {
                List<IEntity> filterList = new List<IEntity>();
                foreach (var item in _bookList)
                {
                    // Only BookEntity items are tested, so other entries in the list never appear
                    // in the filtered result.
                    if (item is BookEntity book)
                    {
                        bool isAdd = true;
                        if (filter.Author != null && filter.Author.Title != "Все")
                        {
                            isAdd = isAdd && book.Authors.Contains(filter.Author.Title);
                        }
                        if (filter.Unit != null && filter.Unit.Number >= 0)
                        {
                            // Units is a '#'-separated list that is matched exactly against the
                            // unit name. For example, Units "1#2#10" matches name "2" but not "0".
                            string[] splitUnit = book.Units.Split('#');
                            bool isContains = false;
                            foreach (var unit in splitUnit)
                            {
                                if (unit == filter.Unit.Name)
                                {
                                    isContains = true;
                                }
                            }
                            isAdd = isAdd && isContains;
                        }
                        if (filter.Subject != null && filter.Subject.Title != "Все")
                        {
                            isAdd = isAdd && book.Subject == filter.Subject.Title;
                        }
                        if (filter.Publisher != null && filter.Publisher.Title != "Все")
                        {
                            isAdd = isAdd && book.Publisher == filter.Publisher.Title;
                        }
                        if (isAdd) filterList.Add(book);
                    }
                }
                // The filtered list is sent with IsFiltered set, and always with fromServer false.
                _callback.Invoke(new LoadSchoolBagItemsCallbackModel
                {
                    SchoolBagItems = filterList.Select(i => i).ToList(),
                    fromServer = false,
                    IsFiltered = true
                });
            }
            else
            {
                // With no criteria set, the stored _bookList instance itself is sent, not a copy.
                _callback.Invoke(new LoadSchoolBagItemsCallbackModel
                {
                    SchoolBagItems = _bookList,
                    fromServer = false
                });
            }
        }

        public async Task LoadSchoolBagItems(Action<LoadSchoolBagItemsCallbackModel> callback,
            bool refreshFromServer = true, string searchText = null, CancellationToken cancellationToken = default)
        {
            _callback = callback;
            // A pending SetRefreshFromServer request overrides the argument and is reset, so it
            // forces exactly one server fetch.
            if (_refreshFromServer)
            {
                refreshFromServer = true;
                _refreshFromServer = false;
            }

            var result = new List<IEntity>();
            // Search text is lowercased once, and the Nomenklatura comparisons below lowercase
            // their side as well, so matching ignores case.
            searchText = string.IsNullOrEmpty(searchText) ? string.Empty : searchText.ToLower();

            // A signed-out user gets an empty list. Queued or running downloads of cached books
            // are stopped first, and the cache is then emptied.
            if (!_authService.IsAuthorize)
            {
                if (_localBooks != null && _localBooks.Any())
                {
                    foreach (var book in _localBooks)
                    {
                        if (book.State == BookStatus.WaitingForDownload ||
                            book.State == BookStatus.Downloading ||
                            book.State == BookStatus.Downloading)
                        {
                            await BookStop(book);
                        }
                    }

                    _localBooks.Clear();
                }

                if (cancellationToken.IsCancellationRequested) return;

                _bookList = new List<IEntity>(result);
                callback.Invoke(new LoadSchoolBagItemsCallbackModel
                {
                    SchoolBagItems = result.Select(i => i).ToList(),
                    fromServer = false
                });

                return;
            }

            // Rows are reloaded from the repository on every authorized call, so state changes
            // saved elsewhere are picked up before the first callback.
            _localBooks = _repository?.BookRepository?.GetWhere(x => x.UserId == _authService.UserId).ToList();

            foreach (var book in _localBooks)
            {
                // Books that are WaitingForDownload or Downloading keep their state. Every other book is
                // re-checked against the bundle folder, because the file may have been deleted
                // since the state was saved.
                if (book.State != BookStatus.WaitingForDownload && book.State != BookStatus.Downloading)
                {
                    if (await _fileManager.Exists(Path.Combine(PathHelper.BundlesStoragePath, book.Udid ?? "")))
                    {
                        // Example: a bundle file present with ServerVersion 4 and LocalVersion 4
                        // gives ReadyForOpen.
                        book.State = book.ServerVersion > book.LocalVersion && book.LocalVersion != default
                            ? BookStatus.Update
                            : BookStatus.ReadyForOpen;
                    }
                    else
                    {
                        book.State = BookStatus.NotReady;
                        book.LocalVersion = default;
                    }
                }
            }


            var books = _localBooks;
            if (!string.IsNullOrEmpty(searchText))
            {
                // The search keeps rows whose Nomenklatura contains the text; a null Nomenklatura
                // is treated as empty and matches only when the text is empty.
                books = _localBooks.Where(x =>
                    x.UserId == _authService.UserId &&
                    (x.Nomenklatura ?? string.Empty).ToLower().Contains(searchText)).ToList();
            }

            if (cancellationToken.IsCancellationRequested) return;

            result.AddRange(books);
            _bookList = new List<IEntity>(result);
            // First report, built from local data only. The list is copied, so later changes to
            // result do not reach the caller.
            callback.Invoke(new LoadSchoolBagItemsCallbackModel
            {
                SchoolBagItems = result.Select(i => i).ToList(),
                fromServer = false
            });

            // With a non-empty cache and no refresh requested, the method ends after the local
            // report. An empty cache always goes on to the server.
            if (_localBooks.Any() && !refreshFromServer)
            {
                return;
            }

            IEnumerable<BookEntity> serverBookList = null;
            // A null response leaves allBooks and serverBookList null, and the cached books are
            // then kept.
            var serverBooks = await GetNetworkBag();
            var allBooks = serverBooks?.Select(i => BookMapProperty(i, new BookEntity()));

            // On a small display, InteractiveCharts books are dropped as well as books of type
            // Other.
            serverBookList = DisplayMetric.IsSmallDisplay
                ? allBooks?.Where(x =>
                    BookUtilities.GetBookType(x.Slug) != BookType.InteractiveCharts &&
                    BookUtilities.GetBookType(x.Slug) != BookType.Other)
                : allBooks?.Where(x => BookUtilities.GetBookType(x.Slug) != BookType.Other);

            if (cancellationToken.IsCancellationRequested) return;

            // A non-empty server list replaces the local one. It gets the local state first, is
            // saved while _localBooks still holds the old rows (SaveBooks reads LastDocRef from
            // them), and only then becomes the cache.
            if (serverBookList != null && serverBookList.Any())
            {
                result.Clear();
                List<BookEntity> serverSortedBooks = serverBookList.ToList();
                await UpdateServerBooksByLocalStateAndStorage(serverSortedBooks, _localBooks);
                await SaveBooks(serverSortedBooks);
                _localBooks = serverSortedBooks;
                result.InsertRange(0, serverSortedBooks);
            }

            if (cancellationToken.IsCancellationRequested) return;


            if (string.IsNullOrEmpty(searchText))
            {
                var booksView = _localBooks.ToList();
            }
            else
            {
                // The search is applied again to the new cache, so the second report honours the
                // same text as the first.
                var booksView = _localBooks.Where(i => (i.Nomenklatura ?? string.Empty).ToLower().Contains(searchText))
                    .ToList();
                result = new List<IEntity>(booksView);
            }

            if (cancellationToken.IsCancellationRequested) return;
            _bookList = new List<IEntity>(result);
            // Second report, marked fromServer true even when the server returned nothing. Here
            // result is passed without being copied.
            callback.Invoke(new LoadSchoolBagItemsCallbackModel
            {
                SchoolBagItems = result,
                fromServer = true
            });
        }


        public async Task LoadDemoItems(Action<LoadSchoolBagItemsCallbackModel> callback)
        {
            _callback = callback;

            var result = new List<IEntity>();

            // Stored demo rows are deleted before being read back into the cache, and that
            // read-back forms the first report.
            _repository?.DemoBookRepository?.DeleteAll();
            _localDemoBooks = _repository?.DemoBookRepository?.GetAll().ToList();

            result.AddRange(_localDemoBooks);

            _demoBookList = new List<IEntity>(result);

            callback.Invoke(new LoadSchoolBagItemsCallbackModel
            {
                SchoolBagItems = result.Select(i => i).ToList(),
                fromServer = false
            });

            IEnumerable<DemoBookEntity> serverBookList = null;
            var serverBooks = await GetNetworkDemoBag();
            var allBooks = serverBooks?.Select(i => DemoBookMapProperty(i, new DemoBookEntity()));

            serverBookList = DisplayMetric.IsSmallDisplay
                ? allBooks?.Where(x =>
                    BookUtilities.GetBookType(x.Slug) != BookType.InteractiveCharts &&
                    BookUtilities.GetBookType(x.Slug) != BookType.Other)
                : allBooks?.Where(x => BookUtilities.GetBookType(x.Slug) != BookType.Other);


            if (serverBookList != null && serverBookList.Any())
            {
                result.Clear();
                // Every server demo entry has its Size reset to 0 before the merge.
                List<DemoBookEntity> serverSortedBooks = serverBookList.Select(x =>
                {
                    x.Size = 0;
                    return x;
                }).ToList();
                // DemoBookEntity lists are accepted here because IEnumerable<BookEntity> is
                // covariant. Unlike the user list, this path has no cancellation check and no
                // early return.
                await UpdateServerBooksByLocalStateAndStorage(serverSortedBooks, _localDemoBooks);
                await SaveDemoBooks(serverSortedBooks);
                _localDemoBooks = serverSortedBooks;
                result.InsertRange(0, serverSortedBooks);
            }

            _demoBookList = new List<IEntity>(result);
            callback.Invoke(new LoadSchoolBagItemsCallbackModel
            {
                SchoolBagItems = result,
                fromServer = true
            });
        }


        /// <summary>
        /// Same flow as LoadDemoItems, but the server list comes from a search by nomenklatura, and
        /// the results replace the demo cache and the demo repository rows.
        /// </summary>
        public async Task LoadBookSearchItems(Action<LoadSchoolBagItemsCallbackModel> callback, string nomenklatura)
        {
            _callback = callback;

            var result = new List<IEntity>();

            _repository?.DemoBookRepository?.DeleteAll();
            _localDemoBooks = _repository?.DemoBookRepository?.GetAll().ToList();

            result.AddRange(_localDemoBooks);

            _demoBookList = new List<IEntity>(result);

            callback.Invoke(new LoadSchoolBagItemsCallbackModel
            {
                SchoolBagItems = result.Select(i => i).ToList(),
                fromServer = false
            });

            IEnumerable<DemoBookEntity> serverBookList = null;
            var serverBooks = await GetNetworkBookSearchBag(nomenklatura);
            var allBooks = serverBooks?.Select(i => DemoBookMapProperty(i, new DemoBookEntity()));

            serverBookList = DisplayMetric.IsSmallDisplay
                ? allBooks?.Where(x =>
                    BookUtilities.GetBookType(x.Slug) != BookType.InteractiveCharts &&
                    BookUtilities.GetBookType(x.Slug) != BookType.Other)
                : allBooks?.Where(x => BookUtilities.GetBookType(x.Slug) != BookType.Other);


            if (serverBookList != null && serverBookList.Any())
            {
                result.Clear();
                List<DemoBookEntity> serverSortedBooks = serverBookList.Select(x =>
                {
                    x.Size = 0;
                    return x;
                }).ToList();
                await UpdateServerBooksByLocalStateAndStorage(serverSortedBooks, _localDemoBooks);
                await SaveDemoBooks(serverSortedBooks);
                _localDemoBooks = serverSortedBooks;
                result.InsertRange(0, serverSortedBooks);
            }

            _demoBookList = new List<IEntity>(result);
            callback.Invoke(new LoadSchoolBagItemsCallbackModel
            {
                SchoolBagItems = result,
                fromServer = true
            });
        }

        private async Task UpdateServerBooksByLocalStateAndStorage(IEnumerable<BookEntity> serverBooks, IEnumerable<BookEntity> localBookState)
        {
            // Local rows are indexed by Udid. ToDictionary throws if two local rows share a Udid
            // or if one has a null Udid.
            var localHash = localBookState.ToDictionary(i => i.Udid, i => i);


            foreach (var serverBook in serverBooks)
            {
                // A server book with a null Udid is looked up under the empty string.
                if (localHash.ContainsKey(serverBook?.Udid ?? string.Empty))
                {
                    var localBook = localHash[serverBook?.Udid];
                    if (serverBook != null)
                    {
                        // Fields known only on the device (state, location, owner, versions and
                        // download info) are copied from the matching local row onto the server
                        // entry.
                        serverBook.State = localBook.State;
                        serverBook.Uri = localBook.Uri;
                        serverBook.UserId = localBook.UserId;
                        serverBook.LocalVersion = localBook.LocalVersion;
                        serverBook.DownloadingUrl = localBook.DownloadingUrl;
                        serverBook.DownloadingVersion = localBook.DownloadingVersion;

                        // Books mid-download keep their copied state, so a half-written bundle is
                        // not reported as ReadyForOpen.
                        if (localBook.State != BookStatus.WaitingForDownload && localBook.State != BookStatus.Downloading)
                        {
                            if (await _fileManager.Exists(Path.Combine(PathHelper.BundlesStoragePath, localBook.Udid ?? "")))
                            {
                                // Update needs a non-default LocalVersion, so a file with
                                // no recorded version counts as ReadyForOpen. For example,
                                // ServerVersion 5 and LocalVersion 3 gives Update, but
                                // ServerVersion 5 and LocalVersion 0 gives ReadyForOpen.
                                serverBook.State = serverBook.ServerVersion > serverBook.LocalVersion && serverBook.LocalVersion != default
                                    ? BookStatus.Update
                                    : BookStatus.ReadyForOpen;
                            }
                            else
                            {
                                serverBook.State = BookStatus.NotReady;
                                serverBook.LocalVersion = default;
                            }
                        }
                    }
                }
                else
                {
                    // A server book with no local record can still match a bundle already on disk,
                    // for instance one left by another account. Then it shows as ReadyForOpen
                    // without being fetched again.
                    if (await _fileManager.Exists(Path.Combine(PathHelper.BundlesStoragePath, serverBook.Udid ?? "")))
                    {
                        serverBook.State = serverBook.ServerVersion > serverBook.LocalVersion && serverBook.LocalVersion != default
                            ? BookStatus.Update
                            : BookStatus.ReadyForOpen;
                    }
                    else
                    {
                        serverBook.State = BookStatus.NotReady;
                        serverBook.LocalVersion = default;
                    }
                }
            }

        }

        /// <summary>
        /// Each wrapper simply awaits the matching network call; the callers handle a null
        /// response.
        /// </summary>
        private async Task<DemoCollectionResponse> GetNetworkDemoBag()
        {
            return await _networkService.GetDemoBag();
        }

        private async Task<BagCollectionResponse> GetNetworkBag()
        {
            return await _networkService.GetBag();
        }

        private async Task<DemoCollectionResponse> GetNetworkBookSearchBag(string nomenklatura)
        {
            return await _networkService.GetSearchBag(nomenklatura);
        }

        /// <summary>
        /// Runs on the thread pool. It clears every stored demo row and then creates one row per
        /// given book, keeping a LastDocRef that is non-empty in the cached copy.
        /// </summary>
        private async Task SaveDemoBooks(IEnumerable<DemoBookEntity> books)
        {
            await Task.Run(() =>
            {
                try
                {
                    _repository.DemoBookRepository.DeleteAll();
                    foreach (var book in books)
                    {
                        var savedBook = _localDemoBooks.FirstOrDefault(x => x.Udid == book.Udid);
                        if (savedBook != null && !String.IsNullOrEmpty(savedBook.LastDocRef))
                        {
                            book.LastDocRef = savedBook.LastDocRef;
                        }
                        _repository.DemoBookRepository.Create(book);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, nameof(SaveDemoBooks));
                }
            });
        }

        /// <summary>
        /// Same rewrite as SaveDemoBooks for user books. It must run before _localBooks is
        /// replaced, or the LastDocRef lookup would find the new entries instead of the saved ones.
        /// </summary>
        private async Task SaveBooks(IEnumerable<BookEntity> books)
        {
            await Task.Run(() =>
            {
                try
                {
                    _repository.BookRepository.DeleteAll();
                    foreach (var book in books)
                    {
                        var savedBook = _localBooks.FirstOrDefault(x => x.Udid == book.Udid);
                        if (savedBook != null && !String.IsNullOrEmpty(savedBook.LastDocRef))
                        {
                            book.LastDocRef = savedBook.LastDocRef;
                        }

                        _repository.BookRepository.Create(book);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, nameof(SaveBooks));
                }
            });
        }

        /// <summary>
        /// The second argument is overwritten. The result comes from ServerBookToLocal and is
        /// stamped with the signed-in user's id.
        /// </summary>
        private BookEntity BookMapProperty(BagResponse serverBook, BookEntity localBook)
        {
            localBook = BookUtilities.ServerBookToLocal(serverBook, _authService.UserId);

            return localBook;
        }

        /// <summary>
        /// Demo entries are mapped without a user id.
        /// </summary>
        private DemoBookEntity DemoBookMapProperty(BagResponse serverBook, DemoBookEntity localBook)
        {
            localBook = BookUtilities.ServerDemoBookToLocal(serverBook);
            return localBook;
        }


        /// <summary>
        /// Books still being fetched are only stopped, and their files and stored row are left
        /// unchanged. Other books lose both the stored bundle and the temp bundle and are marked
        /// NotReady.
        /// </summary>
        public async Task DeleteBook(BookEntity book)
        {
            if (book.State == BookStatus.WaitingForDownload || book.State == BookStatus.Downloading ||
                book.State == BookStatus.Downloading)
            {
                _downloadService.StopBook(book);
            }
            else
            {
                // Both bundle deletions finish before the state change, and the repository row is
                // updated only after them.
                await Task.Run(() => _fileManager.DeleteFile(Path.Combine(PathHelper.BundlesStoragePath, book.Udid)));
                await Task.Run(() => _fileManager.DeleteFile(Path.Combine(PathHelper.BundlesTempStoragePath, book.Udid)));
                book.State = BookStatus.NotReady;
                await Task.Run(() =>
                {
                    _repository.BookRepository.Update(book);
                });
            }
        }

        /// <summary>
        /// Hands the book to the download service and returns at once, without waiting for the
        /// download to finish.
        /// </summary>
        public async Task BookDownload(BookEntity book)
        {
            _downloadService.DownloadBook(book);
        }

        public async Task BookStop(BookEntity book)
        {
            _downloadService.StopBook(book);
        }

        /// <summary>
        /// Queues each cached book that is NotReady, Error or Update and has a DownloadUrl. Books
        /// already queued, downloading or ready are skipped.
        /// </summary>
        public async Task DownloadAll()
        {
            if (_localBooks != null)
            {
                foreach (BookEntity book in _localBooks)
                {
                    if (book.State == BookStatus.NotReady ||
                        book.State == BookStatus.Error ||
                        book.State == BookStatus.Update)
                    {
                        if (!_isStopDownloading && book.DownloadUrl != null)
                        {
                            BookDownload(book);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the download service first, then stops each cached book that is not at rest
        /// (NotReady, ReadyForOpen or Update). The guard flag is cleared at the end.
        /// </summary>
        public async Task StopAll()
        {
            _isStopDownloading = true;

            _downloadService.StopAll();
            if (_localBooks != null)
            {
                foreach (BookEntity book in _localBooks)
                {
                    if (book.State != BookStatus.NotReady &&
                        book.State != BookStatus.ReadyForOpen &&
                        book.State != BookStatus.Update)
                    {
                        BookStop(book);
                    }
                }
            }

            // The guard is released only after every stop request has been passed to the download
            // service.
            _isStopDownloading = false;
        }

        private void _downloadService_StartDownloading(object sender, EventArgs eventArgs)
        {
            // The event is raised again with this service as sender and null event args.
            StartDownloading?.Invoke(this, null);
        }

        private void _downloadService_StopDownloading(object sender, EventArgs eventArgs)
        {
            StopDownloading?.Invoke(this, null);
        }

        /// <summary>
        /// Subscribers are told about low space before unused bundles are deleted.
        /// </summary>
        private async void _downloadService_LowAvailableSpace(object sender, EventArgs e)
        {
            LowAvailableSpace?.Invoke(this, null);
            await DeleteUnusedBooks();
        }

        /// <summary>
        /// A bundle file is kept when its name equals the Udid of a cached user book or demo book.
        /// For example, with user book "a" and demo book "b", files a, b and c leave only c
        /// deleted.
        /// </summary>
        public async Task DeleteUnusedBooks()
        {
            var files = await _fileManager.GetFilesIn(PathHelper.BundlesStoragePath);

            // Nothing is deleted when the folder is empty or the user book cache is empty, even if
            // demo books are cached.
            if (files == null || !files.Any() || _localBooks == null || !_localBooks.Any()) return;
            // The file list is awaited before the lock, and the deletion loop itself runs without
            // awaiting.
            lock (lockobject)
            {
                foreach (var file in files)
                {
                    var localBook = _localBooks?.FirstOrDefault(x => x?.Udid == Path.GetFileName(file));
                    if (localBook == null && _localDemoBooks?.Any(x => x?.Udid == Path.GetFileName(file)) != true)
                    {
                        _fileManager.DeleteFile(file);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the next LoadSchoolBagItems call fetch from the server once.
        /// </summary>
        public void SetRefreshFromServer()
        {
            _refreshFromServer = true;
        }

        public void UpdateDemoBookStatus(string bookUdid, BookStatus status)
        {
            // Changes only the cached row, not the repository. First throws
            // InvalidOperationException when no cached demo book has this Udid.
            var savedDemoBook = _localDemoBooks.First(b => b.Udid == bookUdid);
            savedDemoBook.State = status;
        }

        public void UpdateBookStatus(string bookUdid, BookStatus status)
        {
            // Same in-memory update for user books, and it also throws when the Udid is not
            // cached.
            var savedBook = _localBooks.First(b => b.Udid == bookUdid);
            savedBook.State = status;
        }
    }
}
