/*
 * Drives a book reader: it opens a book's content, tracks which document and page are shown, and
 * turns every navigation request into UrlChanged events for the view. LoadBook builds a
 * PagesCollection from the content's pages, restores the last document saved for this user and
 * catalog id, publishes BookInfo, and then navigates through ChangeCurrentDocRef. Next, previous,
 * page-number and link requests all end in ChangeCurrentDocRef. It builds a full URL from a schema
 * plus the content's temp id, routes it as a book page, an interactive object or an external link,
 * updates CurrentDocRef, CurrentPageRef and CurrentPageNumber, and reports CanGoNext and
 * CanGoBack. Navigation relies on LoadBook having filled _pages, _bookInfo and _tempId first, and
 * CloseBook logs the reading time and closes the content.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Models.Book;
using Mivovan.Core.Models.Exceptions;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Content;
using Mivovan.Core.Services.Content.EpubModels;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.Interfaces;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.Core.Services.Repository;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;

namespace Mivovan.Core.Services.Reader
{
    /// <summary>
    /// Holds the state of one open book at a time; every event is raised with a null sender, so
    /// listeners must not rely on the sender argument.
    /// </summary>
    public class ReaderCore : IReaderCore
    {
        /// <summary>
        /// Format string for the reading time in the close_book event: one decimal place, so 95.27
        /// seconds is sent as "95.3".
        /// </summary>
        const string READING_TIME_RESOLUTION = "F1";
        /// <summary>
        /// Static, so constructing another ReaderCore replaces the factory for every instance.
        /// </summary>
        private static IContentFactory _contentFactory;
        private readonly IAppContentProvider _contentProvider;
        private readonly IExternalLinkHandler _externalLinkHandler;
        private readonly IRepository _repository;
        private readonly IAuthService _authService;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private readonly IAnalytics _analytics;
        private readonly IFileManager _fileManager;
        private PagesCollection _pages;
        /// <summary>
        /// Starts as NullContent so that CloseBook and the debug text have an object to work with
        /// before any book is loaded.
        /// </summary>
        private IContent _content = new NullContent();
        private string _tempId;
        private string _path;
        /// <summary>
        /// Filled from the content in LoadBook and used only by the Html5 web branch of
        /// ChangeCurrentDocRef.
        /// </summary>
        private string _onlinePath = string.Empty;
        private int _currentPageNumber;
        private string _currentDocRef = string.Empty;
        private string _currentPageRef = string.Empty;
        private BookInfo _bookInfo;
        private OpenBookInfo _book;
        /// <summary>
        /// Reset after the first navigation in LoadBook; CloseBook measures the reading time from
        /// this moment.
        /// </summary>
        private DateTime _currentBookStartTime = DateTime.Now;
        /// <summary>
        /// LoadBook replaces this with the repository match, which may be null; a null value turns
        /// off saving of the last opened page.
        /// </summary>
        private BookEntity _localBook = new BookEntity();
        /// <summary>
        /// Defaults to DateTimeOffset.MinValue, so the first call to ChangeCurrentDocRef is never
        /// dropped by the 500 ms throttle.
        /// </summary>
        private DateTimeOffset _startNavigation;

        /// <summary>
        /// Given a new GUID when a book loads and on each in-book page navigation.
        /// </summary>
        string _correlationId = "";

        public event EventHandler<UrlInfo> UrlChanged;
        /// <summary>
        /// Raised only from the CurrentPageNumber setter, and only when the number actually
        /// changes.
        /// </summary>
        public event EventHandler<int> PageNumber;
        public event EventHandler LoadComplete;
        public event EventHandler CloseComplete;
        public event EventHandler<string> OnError;
        public event EventHandler<List<SearchIndexItem>> SearchIndexesLoaded;
        public event EventHandler<List<TableOfContent>> TableOfContentChanged;
        public event EventHandler<BookInfo> BookInfoChanged;
        public event EventHandler<EpubMobileIndex> MobileIndexChanged;
        public event EventHandler<int> GotoPaperPage;
        public event EventHandler<bool> CanGoBack;
        public event EventHandler<bool> CanGoNext;

        public ReaderCore(
            IContentFactory contentFactory, 
            IAppContentProvider contentProvider, 
            IExternalLinkHandler externalLinkHandler,
            IRepository repository, 
            IAuthService authService, 
            IAppSettings appSettings,
            ILogger logger,
            IFileManager fileManager,
            IAnalytics analytics)
        {
            _contentFactory = contentFactory;
            _contentProvider = contentProvider;
            _externalLinkHandler = externalLinkHandler;
            _repository = repository;
            _authService = authService;
            _appSettings = appSettings;
            _logger = logger;
            _fileManager = fileManager;
            _analytics = analytics;
        }

        public int PagePerContainer { get; set; }
        /// <summary>
        /// Static and shared by all instances; ChangeCurrentDocRef drops a navigation whose full
        /// URL equals it, and ClearValues resets it to empty.
        /// </summary>
        public static string Url { get; set; }
        public string TempId { get; set; }

        public int PageCount { get; set; }

        /// <summary>
        /// Document reference (the part of a book path before any '?' or '#') that the reader
        /// currently shows.
        /// </summary>
        public string CurrentDocRef
        {
            get
            {
                return _currentDocRef;
            }
            set
            {
                // Null or empty values are ignored, so once set the property keeps a non-empty
                // value and assigning string.Empty leaves it unchanged.
                if (string.IsNullOrEmpty(value)) return;
                if (_currentDocRef == value) return;
                _currentDocRef = value;
            }
        }

        /// <summary>
        /// Full path relative to the template, fragment or query included, for example
        /// "ch1.xhtml#page-5".
        /// </summary>
        public string CurrentPageRef
        {
            get
            {
                return _currentPageRef;
            }
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                if (_currentPageRef == value) return;
                _currentPageRef = value;
            }
        }

        /// <summary>
        /// Page number shown in the reader; 0 is what GetPageNum returns when a doc ref has no
        /// page.
        /// </summary>
        public int CurrentPageNumber
        {
            get
            {
                return _currentPageNumber;
            }
            set
            {
                // Negative numbers are ignored, and an equal value returns early, so PageNumber
                // fires only on a real change.
                if (value < 0)
                {
                    return;
                }
                if (_currentPageNumber == value)
                {
                    return;
                }
                _currentPageNumber = value;
                PageNumber?.Invoke(null, _currentPageNumber);
            }
        }

        /// <summary>
        /// Moves forward by PagePerContainer doc refs, so a two-page spread skips two documents at
        /// a time.
        /// </summary>
        public void LoadNextDocRef()
        {
            try
            {
                // With doc refs [a,b,c,d], current b and PagePerContainer 2, this gives d; from c
                // it is clamped to d; from d it is "about:blank".
                var nextDocRef = _pages.GetNextDocRef(CurrentDocRef, PagePerContainer);
                // Null means the current doc ref is not in the list and "about:blank" means it is
                // the last one; both end the call without navigating.
                if (nextDocRef == null)
                {
                    return;
                }

                if (nextDocRef == "about:blank")
                {
                    return;
                }

                // The page number is set from the first page of the target doc ref before the
                // navigation itself runs.
                CurrentPageNumber = _pages.GetPageNum(nextDocRef);
                ChangeCurrentDocRef(
                    url: nextDocRef
                );
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "out index array PaperPage");
                OnError?.Invoke(null, "Невозможно загрузить следующую страницу");
            }
        }

        /// <summary>
        /// Mirror of LoadNextDocRef, except that it also tells the view that going back is no
        /// longer possible.
        /// </summary>
        public void LoadPrevDocRef()
        {
            try
            {
                var prevDocRef = _pages.GetPrevDocRef(CurrentDocRef, PagePerContainer);
                if (prevDocRef == null)
                {
                    CanGoBack?.Invoke(null, false);
                    return;
                }

                if (prevDocRef == "about:blank")
                {
                    // At the first doc ref the page number is reset to 0 before disabling the back
                    // action.
                    CurrentPageNumber = 0;
                    CanGoBack?.Invoke(null, false);
                    return;
                }

                CurrentPageNumber = _pages.GetPageNum(prevDocRef);
                ChangeCurrentDocRef(
                    url: prevDocRef
                );
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "out index array PaperPage");
                OnError?.Invoke(null, "Невозможно загрузить предыдущую страницу");
            }
        }

        /// <summary>
        /// Central navigation step: relative URLs are completed with the book template and then
        /// sent down one of four routes: Html5 content, an external link, a known doc ref, or
        /// anything else as an interactive page.
        /// </summary>
        public void ChangeCurrentDocRef(string url)
        {
            // Calls that arrive within 500 ms of the last accepted one are dropped;
            // _startNavigation is updated only when a call gets through.
            if (DateTimeOffset.Now - _startNavigation < TimeSpan.FromMilliseconds(500)) return;
            _startNavigation = DateTime.Now;
            try
            {
                _logger.Debug($"Goto: {url}\nCurrentDocRef: {this.CurrentDocRef}\nCurrentPageRef: {this.CurrentPageRef}\nCurrentPageNumber: {CurrentPageNumber}");
                // On WPF and GTK the book schema comes from BookUtilities, elsewhere from the
                // content provider; with a temp id of "42" the template is the schema followed by
                // "42/".
                string template = (Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "GTK") ? BookUtilities.Schema + _tempId + "/" : _contentProvider.Schema + _tempId + "/";
                string fullUrl = GetFullUrl(url, template);
                // Html5 content never reaches the doc-ref bookkeeping below; it always returns
                // after at most one UrlChanged event.
                if (_content is Html5Content)
                {
                    if (_bookInfo.SupportedFeatures.ContentType == ContentTypeByPath.Web)
                    {
                        // For web content a non-interactive link is replaced by the content's
                        // online path, so the view reloads the online entry point.
                        if (!UrlIsInteractive(fullUrl)) fullUrl = _onlinePath;

                        // КОСТЫЛЬ - починка enpoint = в RedirectHandler в проекте WebEpublication
                        var separateString = _onlinePath.Contains("index.xhtml") ? "index.xhtml" : "index.html";
                        // Only the part of the online path after the index file name is checked.
                        // If it holds "&endpoint=", everything after that marker is URL-encoded
                        // and put back in place within fullUrl. If "&endpoint=" is missing but
                        // "endpoint=" is present, everything after "endpoint=" is encoded instead.
                        var splitOnlinePath = _onlinePath.Split(new[] { separateString }, StringSplitOptions.None);
                        // The replacement below only changes fullUrl when it still contains the
                        // tail of the online path, which is the case after fullUrl was set to
                        // _onlinePath.
                        if (splitOnlinePath.Count() > 1)
                        {
                            var toReplace = splitOnlinePath[1];
                            if (toReplace.Contains("endpoint="))
                            {
                                var searchString = toReplace.Contains("&endpoint=") ? "&endpoint=" : "endpoint=";
                                var splitedUrlAfterSeparatedString = toReplace.Split(new[] { searchString }, StringSplitOptions.None);
                                // For a tail "?x=1&endpoint=a/b" the parts are "?x=1" and "a/b",
                                // and afterFix becomes "?x=1&endpoint=a%2Fb".
                                var afterFix = $"{splitedUrlAfterSeparatedString[0]}{searchString}{WebUtility.UrlEncode(splitedUrlAfterSeparatedString[1])}";
                                fullUrl = fullUrl.Replace(toReplace, afterFix);
                            }
                        }
                        // КОСТЫЛЬ
                    }
                    else
                    {
                        // Local Html5 content: everything after "?path=" is rebuilt from the temp
                        // id, so ".../style.css?path=/old/x.css" with temp id "42" becomes
                        // ".../style.css?path=/42/".
                        var splitedUcenUrlForPath = fullUrl.Split(new[] { "?path=" }, StringSplitOptions.None);
                        if (splitedUcenUrlForPath.Count() > 1)
                        {
                            var before = splitedUcenUrlForPath[0];

                            // КОСТЫЛЬ - fix поломанного пути на креше нового хэша, для 2го css из ucen'а
                            fullUrl = $"{before}?path=/{_tempId}/";
                            // КОСТЫЛЬ
                        }
                    }
                    var sib = new UrlInfo() { UrlList = new List<string>() { fullUrl }, Type = RefType.Book };
                    // A URL containing "/objects/" is sent as Interactive; on platforms other than
                    // iOS no event is raised for it at all.
                    if (UrlIsInteractive(fullUrl))
                    {
                        var sibInteractive = new UrlInfo() { UrlList = new List<string>() { fullUrl }, Type = RefType.Interactive };
                        sib = sibInteractive;
                        if (Device.OS != TargetPlatform.iOS) return;
                    }
                    UrlChanged?.Invoke(null, sib);
                    return;
                }

                if (Url == fullUrl) return;

                // Any URL not starting with the provider schema, compared case-insensitively, is
                // handed to the external link handler and never shown in the reader.
                if (IsExternal(fullUrl))
                {
                    _externalLinkHandler.OpenLink(fullUrl);
                    return;
                }

                // Strips the template, so "<schema>42/ch1.xhtml#page-5" becomes
                // "ch1.xhtml#page-5".
                var path = fullUrl.Replace(template, "");

                // The doc ref is the part before '?' if there is one, otherwise the part before
                // '#'; "ch1.xhtml#page-5" gives "ch1.xhtml".
                string docRef = path.Contains("?") ? path.Split('?')[0] : path.Split('#')[0];
                // Only doc refs known from the page list are treated as book pages; a null list
                // counts as no match.
                if (_pages.DocRefCollection?.Any(x => x == docRef) ?? false)
                {
                    var queryString = "";
                    // When both markers are present the '#' part wins: "a.xhtml?x#page-3" gives
                    // "page-3".
                    queryString = path.Contains("?") ? path.Split('?')[1] : queryString;
                    queryString = path.Contains("#") ? path.Split('#')[1] : queryString;

                    var supportedZoomFont = _bookInfo?.SupportedFeatures?.ZoomFont;
                    // A jump inside the document already shown, with zoomable fonts, only asks the
                    // view to scroll to a paper page instead of reloading the document.
                    if (supportedZoomFont == true && !String.IsNullOrEmpty(queryString) && docRef == CurrentDocRef && CurrentPageRef != path)
                    {
                        // The number after the first '-' is used, so "page-12" gives 12; a
                        // non-numeric value throws and ends in the catch block below.
                        GotoPaperPage?.Invoke(null, Convert.ToInt32(queryString.Split('-')[1]));
                        CurrentPageRef = path;
                        return;
                    }
                    
                    CurrentDocRef = docRef;
                    CurrentPageRef = path;

                    // A "page-N" query sets the page number directly; otherwise the first page of
                    // the doc ref is used.
                    CurrentPageNumber = queryString.Contains("page-") ? Convert.ToInt32(queryString.Split('-')[1]) : _pages.GetPageNum(docRef);

                    _correlationId = Guid.NewGuid().ToString();

                    // КОСТЫЛЬ с двойной страницей в epub-е
                    var urls = new List<string>();
                    // In a two-page spread an even page is the left side and is paired with the
                    // next doc ref, and an odd page is paired with the previous one, so page 4
                    // gives [doc 4, next] and page 5 gives [previous, doc 5].
                    if (PagePerContainer > 1)
                    {
                        if (CurrentPageNumber % 2 == 0)
                        {
                            urls.Add(fullUrl);
                            // docRef is in the list here, so the neighbor calls never return null;
                            // at the ends they return "about:blank", which has no "://" and is
                            // prefixed with the template as well.
                            var nextDocRef = _pages.GetNextDocRef(docRef, 1);
                            var fullNextUrl = GetFullUrl(nextDocRef, template);
                            urls.Add(fullNextUrl);
                        }
                        else
                        {
                            var prevDocRef = _pages.GetPrevDocRef(docRef, 1);
                            var fullPrevUrl = GetFullUrl(prevDocRef, template);
                            urls.Add(fullPrevUrl);
                            urls.Add(fullUrl);
                        }
                    }
                    else
                    {
                        urls.Add(fullUrl);
                    }
                    // КОСТЫЛЬ

                    if(_bookInfo.SupportedFeatures.MobileIndex != null) return;
                    // Reached only when the features have no mobile index; that case returns above
                    // without raising UrlChanged or updating the navigation buttons.
                    var pagesUrlInfo = new UrlInfo()
                    {
                        UrlList = urls,
                        Type = RefType.Book
                    };
                    UrlChanged?.Invoke(null, pagesUrlInfo);

                    // Saves the doc ref just shown only when the book has a row in the local
                    // repository.
                    if (_localBook != null)
                    {
                        RememberLastOpenedPage();
                    }

                    // The first pair of events checks only whether the doc ref is at either end of
                    // the list; the checks below can then send false again for the step size in
                    // PagePerContainer, so the last value a listener gets is the one to use.
                    CanGoNext?.Invoke(null, !(_pages.DocRefCollection.LastOrDefault() == docRef));
                    CanGoBack?.Invoke(null, !(_pages.DocRefCollection.FirstOrDefault() == docRef));
                    var nextDocRef2 = _pages.GetNextDocRef(docRef, PagePerContainer);
                    if(nextDocRef2 == null || nextDocRef2 == CurrentDocRef)
                        CanGoNext?.Invoke(null, false);
                    var prevDocRef2 = _pages.GetPrevDocRef(docRef, PagePerContainer);
                    if (prevDocRef2 == null || prevDocRef2 == CurrentDocRef)
                        CanGoBack?.Invoke(null, false);
                }
                else
                {
                    // Paths whose doc ref is not in the book are shown as interactive pages,
                    // without changing the current doc ref or page number.
                    var sib = new UrlInfo() { UrlList = new List<string>() { fullUrl }, Type = RefType.Interactive };
                    UrlChanged?.Invoke(null, sib);
                }
            }
            catch (Exception ex)
            {
                // GetDebugBookInfo is called without content here, so the log shows
                // "NoContentTypeResolved".
                _logger.Error(ex, $"Ошибка навигации между страницами\n{GetDebugBookInfo()}");
                OnError?.Invoke(null, "Невозможно загрузить страницу");
            }
        }

        //Путь до страницы
        public string GetFullUrl(string url, string template)
        {
            var fullUrl = url;
            if (IsRelative(fullUrl))
            {
                fullUrl = template + url;
            }

            return fullUrl;
        }

        //Переход на текущую страницу (query: page=123)
        public void ChangeCurrentPageNumber(int pageNumber, bool isSilent = false)
        {
            _logger?.Debug($"ChangeCurrentPageNumber: {pageNumber}, isSilent: {isSilent}");
            if (pageNumber == CurrentPageNumber || pageNumber > PageCount) return;
            // Gives "docRef#fragment" for an exact page match, or only the doc ref of the nearest
            // page otherwise.
            var docRef = _pages.GetPageRefByPageNum(pageNumber);
            // Silent mode updates the number and page ref without navigating; the PageNumber event
            // still fires through the setter.
            if (isSilent)
            {
                CurrentPageNumber = pageNumber;
                CurrentPageRef = docRef;
                return;
            }
            ChangeCurrentDocRef(docRef);
        }

        /// <summary>
        /// Runs as async void, so callers learn the outcome only through LoadComplete or OnError.
        /// </summary>
        public async void LoadBook(string path, OpenBookInfo book)
        {
            _logger.Debug($"Начало загрузки книги: {book?.Title ?? String.Empty}\nPath: {path}\nExternalReaderId: {book?.ExternalReaderId ?? string.Empty}\nUdid: {book?.Udid ?? string.Empty}");
            _book = book ?? new OpenBookInfo();
            ClearValues();
            // The saved row is the first one matching both the signed-in user id and the book's
            // catalog id.
            _localBook = _repository?.BookRepository?
                .GetWhere(x => x.UserId == _authService.UserId && x.CatalogId == book.CatalogId )
                .ToList().FirstOrDefault();
            if (_localBook != null)
            {
                // Moves the opened book to the front of the stored list before its content is
                // loaded.
                SortLocalBooks();
            }
            try
            {
                _pages = new PagesCollection();

                _path = path;
                _content = await _contentFactory.GetContentByPath(_book);
                _logger.Debug($"Контент подготовлен: {_content}");
                // A NullContent result stops the load with OnError, and no open_book analytics
                // event is sent for it.
                if (_content is NullContent)
                {
                    _logger.Error("Ошибка инициализации страницы\n" + GetDebugBookInfo(_content));
                    OnError?.Invoke(null, "Ошибка инициализации страницы");
                    return;
                }

                // Passes the demo flag so the content can return a reduced page list.
                _pages.PageCollection = await _content.TryGetPages(book.IsDemo);
                _correlationId = Guid.NewGuid().ToString();
                _tempId = await _content.GetTempId();
                _onlinePath = _content.GetOnlinePath();
                _logger.Debug($"Получен tempId: {_tempId}");

                // Blocks on the feature task with Result instead of awaiting it.
                var supportedFeatures = _content.GetContentSupportFeatures().Result;
                // Keeps one entry per doc ref, since several pages can share one document;
                // PageCount still counts pages.
                _pages.DocRefCollection = _pages.PageCollection.Select(x => x.DocRef).Distinct().ToList();
                PageCount = _pages.PageCollection.Count();

                _bookInfo = new BookInfo
                {
                    PagesCount = PageCount,
                    SupportedFeatures = supportedFeatures,
                    ContentType = supportedFeatures.ContentType
                };
                // Resumes at the saved doc ref when there is one, otherwise at the first page; an
                // empty page list throws here and ends in the catch block.
                CurrentDocRef = _localBook != null && !string.IsNullOrEmpty(_localBook.LastDocRef) ? _localBook.LastDocRef : _pages.PageCollection.FirstOrDefault().DocRef;
                BookInfoChanged?.Invoke(null, _bookInfo);

                CurrentPageNumber = _pages.GetPageNum(CurrentDocRef);
                // The first navigation of the book goes through the same route as any later link.
                ChangeCurrentDocRef(CurrentDocRef);

                _currentBookStartTime = DateTime.Now;

                var logEventParams = new Dictionary<string, string>
                {
                    {"book_title", _book?.Title ?? String.Empty},
                    {"book_udid", _book?.Udid ?? String.Empty},
                    {"book_num", _book.Num},
                    {"success", "true"},
                };
                // Only Web and Local content get a book_mode entry; other content types send the
                // event without it.
                switch (_bookInfo.ContentType)
                {
                    case ContentTypeByPath.Web:
                        logEventParams.Add("book_mode", "online");
                        break;
                    case ContentTypeByPath.Local:
                        logEventParams.Add("book_mode", "offline");
                        break;
                }
                _analytics.LogEvent("open_book", logEventParams);


                _logger.Info($"Учебник {_book.Num} успешно открыт в читалке");
                LoadComplete?.Invoke(null, new EventArgs());
            }
            catch (Exception ex)
            {
                // The failure event also carries the path that was requested.
                var logEventParams = new Dictionary<string, string>
                {
                    {"book_title", _book?.Title ?? String.Empty},
                    {"book_udid", _book?.Udid ?? String.Empty},
                    {"book_num", _book.Num},
                    {"book_path", path},
                    {"success", "false"},
                };
                _analytics.LogEvent("open_book", logEventParams);
                _logger.Error(ex, "Ошибка инициализации страницы\n" + GetDebugBookInfo(_content));
                OnError?.Invoke(null, "Ошибка инициализации страницы");
            }
        }

        /// <summary>
        /// The finally block raises CloseComplete and clears _book even when logging or closing
        /// fails; with no book open, _book.Num throws and is only logged at debug level.
        /// </summary>
        public void CloseBook()
        {
            try
            {
                var bookReadTime = DateTime.Now.Subtract(_currentBookStartTime).TotalSeconds;
                // A negative duration, for example after the device clock moved back, is reported
                // as 0.
                bookReadTime = bookReadTime > 0 ? bookReadTime : 0.0;

                var eventParams = new Dictionary<string, string>
                {
                    {"book_title", _book?.Title ?? String.Empty},
                    {"book_udid", _book?.Udid ?? String.Empty},
                    {"book_num", _book.Num},
                    {"book_read_time", bookReadTime.ToString(READING_TIME_RESOLUTION, CultureInfo.InvariantCulture)},
                };
                _analytics.LogEvent("close_book", eventParams);

                _content.CloseContent();
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
            }
            finally
            {
                CloseComplete?.Invoke(null, new EventArgs());
                _book = null;
            }
        }

        /// <summary>
        /// Because the table is rebuilt by deleting everything and inserting again, the open book
        /// is written first and the others follow in their previous order. Rows of other users are
        /// written back as well.
        /// </summary>
        public void SortLocalBooks()                    //перемещает открытую книгу в начало списка
        {
            // Removing the open book's row before GetAll keeps it out of the list, so it is
            // written only once.
            _repository.BookRepository.Delete(_localBook.Id);
            var list = _repository?.BookRepository?.GetAll().ToList();
            _repository.BookRepository.DeleteAll();
            _repository.BookRepository.Create(_localBook);

            foreach (var a in list) { _repository.BookRepository.Create(a); }
        }

        public void RememberLastOpenedPage()            //запоминаем на чем закончили читать
        {
            // The row is chosen by catalog id alone, and First throws when there is none; in
            // ChangeCurrentDocRef that ends in the catch block and OnError.
            var lastOpenedPage = _repository.BookRepository.GetWhere(x => x.CatalogId == _localBook.CatalogId).First();

            if (lastOpenedPage != null && CurrentDocRef != null)
            {
                lastOpenedPage.LastDocRef = CurrentDocRef;
                _repository.BookRepository.Update(lastOpenedPage);
            }
        }

        public void SetPagePerContainer(int page)
        {
            PagePerContainer = page;
        }

        /// <summary>
        /// Resets navigation state before a new book loads; because CurrentDocRef ignores empty
        /// values, the old doc ref stays until LoadBook sets a new one.
        /// </summary>
        public void ClearValues()
        {
            try
            {
                CurrentDocRef = string.Empty;
                CurrentPageNumber = 0;
                _pages = new PagesCollection();
                // Clearing the shared Url keeps the next navigation from being dropped as a
                // repeat.
                Url = string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Ошибка очистки полей ReaderCore\n");
            }
        }

        /// <summary>
        /// Any string without "://" counts as relative, including "about:blank".
        /// </summary>
        private bool IsRelative(string fullUrl)
        {
            return !fullUrl.Contains("://");
        }

        private bool IsExternal(string fullUrl)
        {
            return !fullUrl.StartsWith(_contentProvider.Schema, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A URL is treated as an interactive object when its path contains "/objects/".
        /// </summary>
        public bool UrlIsInteractive(string url)
        {
            return url.Contains("/objects/");
        }

        /// <summary>
        /// Builds a multi-line log text, with a placeholder for each value that is not yet known.
        /// </summary>
        private string GetDebugBookInfo(IContent content = null)
        {
            return $"ContentType: {content?.GetType()?.Name ?? "NoContentTypeResolved"}\n" +
                   $"{_bookInfo?.ToString() ?? "NoBookInfoResolved"}\n" +
                   $"ContentPath: {_path ?? "NoPathResolved"}\n" +
                   $"Title: {_book?.Title ?? "NoTitleResolved"}\n" +
                   $"Udid: {_book?.Udid ?? "NoUdidResolved"}\n" +
                   $"ExternalReaderId: {_book?.ExternalReaderId ?? "NoExternalReaderIdResolved"}\n";
        }
    }

    public class BookInfo
    {
        public int PagesCount { get; set; }
        public IContentFeatures SupportedFeatures { get; set; }
        public ContentTypeByPath ContentType { get; set; }

        public override string ToString()
        {
            // Produces text such as "[BookInfo: ContentType=Web, PagesCount=120]"; a value with no
            // enum name gives an empty ContentType.
            return $"[BookInfo: ContentType={Enum.GetName(typeof(ContentTypeByPath), this.ContentType)}, PagesCount={PagesCount}]";
        }
    }

	/// <summary>
	/// One URL for a single page, or two for a spread in left-to-right order, plus whether the view
	/// should treat them as book pages or interactive content.
	/// </summary>
	public class UrlInfo
	{
		public List<string> UrlList { get; set; }
		public RefType Type { get; set; }
	}

	/// <summary>
	/// PageCollection holds one entry per page, and DocRefCollection holds the distinct documents
	/// those pages belong to; all neighbor lookups work on the document list.
	/// </summary>
	public class PagesCollection
	{
		public List<string> DocRefCollection { get; set; }
		public List<PagesModel> PageCollection { get; set; }

		public string GetNextDocRef(string currentDocRef, int offset)
		{
			//список чего есть
			//|0|1|2|3|

			//текущая и следующая
			//|x|-|-|-|
			//|0| 1 |2|3|

			//последняя и следующая
			//|-|-|-|x|
			//|0|1| 2 |3|
            var index = DocRefCollection?.IndexOf(currentDocRef);

            // Null tells callers that the doc ref is unknown, while "about:blank" below marks the
            // end of the book.
            if (index == -1) return null; 
            if (index == DocRefCollection.Count - 1) return "about:blank";

            // The step is clamped to the last doc ref: with [a,b,c,d], current c and offset 2,
            // index 2 is at least 4 - 2, so d is returned.
            var nextDocRef =
                (index >= DocRefCollection.Count - offset)
                    ? DocRefCollection?.ElementAt(DocRefCollection.Count - 1)
                    : DocRefCollection?.ElementAt((int) (index + offset));

			return nextDocRef == currentDocRef ? currentDocRef : nextDocRef;
		}

		/// <summary>
		/// With [a,b,c,d] and offset 2, c gives a, b is clamped to a, a gives "about:blank" and an
		/// unknown ref gives null.
		/// </summary>
		public string GetPrevDocRef(string currentDocRef, int offset)
		{
			//|0|1|2|3|

			//первый и предыдущий
			//|x|-|-|-|
			//|0| 1 |2|3|
			int index = DocRefCollection.IndexOf(currentDocRef);
			if (index == -1)
			{
				//не резолвится
				return null;
			}
			if (index == 0)
			{
				return "about:blank";
			}

			//последний и предшыдущий
			//|-|-|-|x|
			//|0|1| 2 |3|
            var prevDocRef = (index < offset) ? DocRefCollection.ElementAt(0) : DocRefCollection.ElementAt(index - offset);
			return prevDocRef == currentDocRef ? currentDocRef : prevDocRef;
		}

		public int GetPageNum(string docRef)
		{
			// Takes the first page of the doc ref, or 0 when the doc ref has no page or the list
			// is null.
			return PageCollection?.FirstOrDefault(x => x.DocRef == docRef)?.PageNumber ?? 0;
		}

		/// <summary>
		/// Looks for an exact page number first and otherwise falls back to the closest page in the
		/// list.
		/// </summary>
		public string GetPageRefByPageNum(int num)
		{
			var result = PageCollection?.FirstOrDefault(x => x.PageNumber == num);
            if (result != null)
            {
                return result.DocRef + "#" + result.Fragment;
            }

            // OrderBy is stable, so on a tie the page listed earlier wins: with pages 10 and 14
            // and a request for 12, page 10 is chosen; an empty list throws from First.
            var nearest = PageCollection?.OrderBy(x => Math.Abs(num - x.PageNumber)).First()?.PageNumber ?? 0;
            var nearestDocRef = PageCollection?.FirstOrDefault(x => x.PageNumber == nearest)?.DocRef;
            // The nearest match returns only the doc ref, without a fragment, or an empty string
            // when nothing resolves.
            return (nearestDocRef == null) ?  string.Empty : nearestDocRef;
		}

		public bool IsEmpty()
		{
			// True both for a null page list and for an empty one.
			return !(PageCollection?.Any() ?? false);
		}
	}
}
