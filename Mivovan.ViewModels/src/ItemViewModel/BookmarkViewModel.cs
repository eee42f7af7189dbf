/*
 * Keeps the reader's bookmark list and the current page's bookmark flag in step with the bookmark
 * service, and offers commands to add, remove and jump to bookmarks. Subscribe attaches two
 * service events and Unsubscribe detaches them, so the two calls must be paired. Adding takes two
 * steps over the event bus: AddHandler subscribes to CFICreatedMessage and asks for a CFI for the
 * current page. MessageReceived then passes the reply to GetCfiAction, which saves the bookmark
 * and drops the subscription. Each incoming list is labelled from the table of contents, sorted,
 * and published on the main thread as a new collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Book;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Bookmarks;
using Mivovan.Core.Services.Helper;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;

namespace Mivovan.ViewModels.ItemViewModel
{
    public class BookmarkViewModel : BaseViewModel, IEventBusSubscriber
    {
        #region private fields

        private readonly IEventBusManager _eventBus;
        private readonly IBookmarkService _bookmarkService;
        private readonly IThreadService _threadService;
        /// <summary>
        /// Read only when a bookmark list arrives; assigning a new table does not relabel Items
        /// already shown, and the labels change on the next BookmarksListChanged.
        /// </summary>
        private List<TableOfContent> _tableOfContents = new List<TableOfContent>();
        private ActionCommand<BookmarkLocal> _deleteCommand;
        private ActionCommand<BookmarkLocal> _addCommand;
        /// <summary>
        /// Mirrors the service's PageHaveBookmark event and decides whether AddCommand adds or
        /// removes a bookmark.
        /// </summary>
        private bool _containsBookmark;
        private ActionCommand<BookmarkLocal> _goCommand;
        private ActionCommand<int> _goToPage;
        private ObservableCollection<BookmarkLocal> _items = new ObservableCollection<BookmarkLocal>();
        #endregion
        #region constructor
        public BookmarkViewModel(IEventBusManager eventBus, IBookmarkService bookmarkService, IThreadService threadService)
        {
            _eventBus = eventBus;
            _bookmarkService = bookmarkService;
            _threadService = threadService;
            DeleteCommand = new ActionCommand<BookmarkLocal>(DeleteBookmarkHandler);
            GoCommand = new ActionCommand<BookmarkLocal>(GoHandler);
            AddCommand = new ActionCommand<BookmarkLocal>(AddHandler);
        }

        #endregion
        #region API properties

        public List<TableOfContent> TableOfContents
        {
            get { return _tableOfContents; }
            set
            {
                // List does not override Equals, so this compares references: reassigning the same
                // list instance raises nothing even if its contents changed.
                if (Equals(_tableOfContents, value))
                {
                    return;
                }
                _tableOfContents = value;
                OnPropertyChanged(nameof(TableOfContents));
            }
        }


        public ActionCommand<BookmarkLocal> DeleteCommand
        {
            get { return _deleteCommand; }
            private set
            {
                if (Equals(_deleteCommand, value))
                {
                    return;
                }
                _deleteCommand = value;
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        public ActionCommand<BookmarkLocal> AddCommand
        {
            get { return _addCommand; }
            private set
            {
                if (Equals(_addCommand, value))
                {
                    return;
                }

                _addCommand = value;
                OnPropertyChanged(nameof(AddCommand));
            }
        }

        public bool ContainsBookmark
        {
            get { return _containsBookmark; }
            set
            {
                if (_containsBookmark == value)
                {
                    return;
                }
                _containsBookmark = value;
                OnPropertyChanged(nameof(ContainsBookmark));
            }
        }

        public ActionCommand<BookmarkLocal> GoCommand
        {
            get { return _goCommand; }
            set
            {
                if (Equals(_goCommand, value))
                {
                    return;
                }
                _goCommand = value;
                OnPropertyChanged(nameof(GoCommand));
            }
        }

        public ActionCommand<int> GoToPage
        {
            get { return _goToPage; }
            set
            {
                if (Equals(_goToPage, value))
                {
                    return;
                }
                _goToPage = value;
                OnPropertyChanged(nameof(GoToPage));
            }
        }

        #endregion
        #region API methods

        public void Subscribe()
        {
            _bookmarkService.BookmarksListChanged += BookmarkServiceOnBookmarksListChanged;
            _bookmarkService.PageHaveBookmark += BookmarkServiceOnPageHaveBookmark;
        }

        public ObservableCollection<BookmarkLocal> Items
        {
            get { return _items; }
            set
            {
                if (Equals(_items, value))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public void Unsubscribe()
        {
            _bookmarkService.BookmarksListChanged -= BookmarkServiceOnBookmarksListChanged;
            _bookmarkService.PageHaveBookmark -= BookmarkServiceOnPageHaveBookmark;
        }

        /// <summary>
        /// Only CFICreatedMessage is handled; this class subscribes to it only inside AddHandler,
        /// and GetCfiAction drops that subscription after one reply.
        /// </summary>
        public void MessageReceived(object message)
        {
            if (message is CFICreatedMessage)
            {
                GetCfiAction(message as CFICreatedMessage);
            }
        }

        #endregion
        #region events

        private void GoHandler(BookmarkLocal obj)
        {
            // Tells the service the page first, then asks the page view to scroll with a script;
            // for PageNumber 12 the script text is scrollToPrintPage(12).
            _bookmarkService.GoToBookmark(obj.PageNumber);
            _eventBus.Send(new PostScriptMessage
            {
                PostScript = $"scrollToPrintPage({obj.PageNumber})"
            });
        }
      
        private void BookmarkServiceOnBookmarksListChanged(object sender, List<BookmarkLocal> bookmarks)
        {
            // Labels are assigned only when a table of contents exists; with a null or empty table
            // each bookmark keeps the Text it arrived with.
            if (TableOfContents != null && TableOfContents.Count > 0)
            {
                foreach (var bookmark in bookmarks)
                {
                    // Matches on the document reference taken from both hrefs, and the first
                    // matching entry wins. A table entry with an empty DocRef, or a bookmark with
                    // an empty ChapterHref, never matches, so that bookmark gets the fixed default
                    // label.
                    var tocItem = TableOfContents.FirstOrDefault(x =>
                        UriHelper.GetDocRef(x.DocRef) == UriHelper.GetDocRef(bookmark.ChapterHref)
                        && !string.IsNullOrEmpty(x.DocRef)
                        && !string.IsNullOrEmpty(bookmark.ChapterHref));
                    if (tocItem != null)
                    {
                        // A matched entry with no text also falls back to the default label.
                        bookmark.Text = string.IsNullOrEmpty(tocItem.Text) ? "Закладка" : tocItem.Text;
                    }
                    else
                    {
                        bookmark.Text = "Закладка";
                    }
                }
            }

            // Sorts the service's own list in place by ascending page; pages 30, 5, 12 become 5,
            // 12, 30.
            bookmarks?.Sort((a, b) => a.PageNumber.CompareTo(b.PageNumber));

            // Items is replaced rather than edited, and only on the main thread, so bound views
            // get a single Items change on the thread they run on.
            _threadService.InvokeOnMainThread(() =>
            {
                Items = new ObservableCollection<BookmarkLocal>(bookmarks);
            });

        }

        private void AddHandler(BookmarkLocal obj)
        {
            // ContainsBookmark makes this a toggle. With no bookmark on the page it starts
            // creation; otherwise it removes the bookmark passed as the command parameter.
            if (!ContainsBookmark)
            {
                // Subscribes before sending so the reply to this request can reach
                // MessageReceived.
                _eventBus.Subscribe<CFICreatedMessage>(this);
                _eventBus.Send(new CreateCFIMessage
                {
                    PageNumber = _bookmarkService.PageNumber
                });
            }
            else
            {
                DeleteBookmarkHandler(obj);
            }
        }

        private void BookmarkServiceOnPageHaveBookmark(object sender, bool b)
        {
            // Moves the flag onto the main thread because ContainsBookmark raises a bound property
            // change.
            _threadService.InvokeOnMainThread(() => { ContainsBookmark = b; });
        }

        #endregion
        #region private methods
        private void GetCfiAction(CFICreatedMessage message)
        {
            // Saves the bookmark at the CFI from the reply, then unsubscribes so later
            // CFICreatedMessage replies add nothing until AddHandler asks again.
            _bookmarkService.AddBookmark(message.CFI);
            _eventBus.Unsubscribe<CFICreatedMessage>(this);
        }
        private void DeleteBookmarkHandler(BookmarkLocal obj)
        {
            // Items is not edited here; it changes only when BookmarksListChanged delivers a new
            // list.
            _bookmarkService.RemoveBookmark(obj);
        }

        #endregion
    }
}
