/*
 * Connects a search box to IBookSearchService and to the script side of the book view. Commands
 * built in the constructor start a search, jump to a result, clear, or re-run the latest hit text;
 * jumps and clears also send PostScriptMessage scripts over the event bus. Subscribe attaches
 * handlers to the service's events and UnSubscribe detaches the same set, so the two calls are
 * paired. Each handler passes its update to IThreadService's main thread before setting bound
 * properties.
 */
using System;
using System.Collections.Generic;
using Mivovan.Core.Models.Book;
using Mivovan.Core.Services;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Xamarin.Forms;

namespace Mivovan.ViewModels.ItemViewModel
{
    public class SearchViewModel:BaseViewModel
    {
        private readonly IEventBusManager _eventBus;
        private readonly IBookSearchService _bookSearchService;

        private string _reader = "";
        private readonly IThreadService _threadService;
        private string _searchText;
        private List<SearchIndexItem> _items = new List<SearchIndexItem>();

        /// <summary>
        /// Latest hit text from the service; HitHandler consumes it once and then clears it.
        /// </summary>
        private string HitText;
        /// <summary>
        /// Set to true when a hit arrives; nothing in this class sets it back to false.
        /// </summary>
        public bool IsHitEnable;
        private bool _isSearching;
        private FormattedString _searchStatus;
        private int _currentPaperPageNumber;
        private ActionCommand<SearchIndexItem> _goCommand;
        private ActionCommand _hitCommand;
        private ActionCommand<string> _searchCommand;
        private ActionCommand _clearCommand;
        private ActionCommand<int> _goToPage;

        /// <summary>
        /// Commands are created once here; their setters run OnPropertyChanged only if a different
        /// instance is assigned later.
        /// </summary>
        public SearchViewModel(IEventBusManager eventBus, IBookSearchService bookSearchService,IThreadService threadService)
        {
            _threadService = threadService;
            _eventBus = eventBus;
            _bookSearchService = bookSearchService;
            SearchCommand = new ActionCommand<string>(SearchHandler);
            GoCommand = new ActionCommand<SearchIndexItem>(GoHandler);
            ClearCommand = new ActionCommand(ClearHandler);
            HitCommand = new ActionCommand(HitHandler);
        }


        /// <summary>
        /// Moves the search service to the result's paper page, then asks the script side to scroll
        /// to the first match of the word on that page.
        /// </summary>
        private void GoHandler(SearchIndexItem obj)
        {


            _bookSearchService.GoToPage(obj.PaperPageNumber);
            // Escapes the word so it fits in a single-quoted script literal: O'Neil becomes
            // O\'Neil and a\b becomes a\\b, and a null word becomes an empty string. Backslashes
            // must be escaped before quotes, or the backslash added for each quote would be
            // doubled.
            var word = (obj.Word ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            // Example: the word cat on page 12 gives
            // scrollToFirstSearchedResultByPaperPage('cat',12);
            _eventBus.Send(new PostScriptMessage { PostScript = $"scrollToFirstSearchedResultByPaperPage('{word}',{obj.PaperPageNumber});" });
        }


        /// <summary>
        /// Must be paired with UnSubscribe, which removes exactly these five handlers.
        /// </summary>
        public void Subscribe()
        {
            _bookSearchService.OnSearchResult += _bookSearchService_OnSearchResult;
            _bookSearchService.IsSearchingChanged += _bookSearchService_IsSearchingChanged;
            _bookSearchService.OnHitChanged += _bookSearchService_OnHitChanged;
            _bookSearchService.OnSearchComplete += _bookSearchService_OnSearchComplete;
            _bookSearchService.OnSearchStatusChanged += _bookSearchService_OnSearchStatusChanged;
        }

        void _bookSearchService_OnSearchStatusChanged(object sender, FormattedString e)
        {
            // Like the other handlers, defers the assignment to InvokeOnMainThread so bound
            // properties change on the main thread.
            _threadService.InvokeOnMainThread(() => { SearchStatus = e; });

        }

        void _bookSearchService_OnSearchComplete(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Stores the hit and enables it on the main thread, where HitHandler later reads HitText.
        /// </summary>
        void _bookSearchService_OnHitChanged(object sender, string e)
        {
            _threadService.InvokeOnMainThread(() =>
            {
                HitText = e;
                IsHitEnable = true;
            });

        }

        void _bookSearchService_IsSearchingChanged(object sender, bool e)
        {
            _threadService.InvokeOnMainThread(() => { IsSearching = e; });
        }

        /// <summary>
        /// Replaces Items with the service's list instance; the Items setter compares by reference,
        /// so the same list passed again raises no notification.
        /// </summary>
        void _bookSearchService_OnSearchResult(object sender, List<SearchIndexItem> e)
        {
            _threadService.InvokeOnMainThread(() => { Items = e; });
        }

        public void UnSubscribe()
        {
            _bookSearchService.OnSearchResult -= _bookSearchService_OnSearchResult;
            _bookSearchService.IsSearchingChanged -= _bookSearchService_IsSearchingChanged;
            _bookSearchService.OnHitChanged -= _bookSearchService_OnHitChanged;
            _bookSearchService.OnSearchComplete -= _bookSearchService_OnSearchComplete;
            _bookSearchService.OnSearchStatusChanged -= _bookSearchService_OnSearchStatusChanged;
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Ordinal comparison: text that differs only in case still counts as a change.
                if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// Both the search command and HitHandler route here; the service performs the search.
        /// </summary>
        private void SearchHandler(string obj)
        {
            _bookSearchService.SearchText(obj);
        }

        /// <summary>
        /// A null or empty HitText makes the command a no-op. Otherwise the hit is shown in the
        /// box, searched, and cleared, so a second press does nothing.
        /// </summary>
        private void HitHandler()
        {
            if (!string.IsNullOrEmpty(HitText))
            {
                SearchText = HitText;
                SearchHandler(HitText);
                HitText = "";
            }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            set
            {
                if (_isSearching == value) return;
                _isSearching = value;
                OnPropertyChanged("IsSearching");
            }
        }

        public FormattedString SearchStatus
        {
            get { return _searchStatus; }
            set
            {
                if (Equals(_searchStatus, value)) return;
                _searchStatus = value;
                OnPropertyChanged("SearchStatus");
            }
        }

        public int CurrentPaperPageNumber
        {
            get { return _currentPaperPageNumber; }
            set
            {
                if (_currentPaperPageNumber == value) return;
                _currentPaperPageNumber = value;
                OnPropertyChanged("CurrentPaperPageNumber");
            }
        }

        /// <summary>
        /// Clears the box and the service's results, then tells the script side to remove all
        /// highlights.
        /// </summary>
        private void ClearHandler()
        {
            SearchText = string.Empty;
            _bookSearchService.Clear();
            _eventBus.Send(new PostScriptMessage { PostScript = "removeAllHighlights();\nIridium.clearHighlightedText();" });
        }

        public ActionCommand<SearchIndexItem> GoCommand
        {
            get { return _goCommand; }
            set
            {
                if (Equals(_goCommand, value)) return;
                _goCommand = value;
                OnPropertyChanged("GoCommand");
            }
        }

        /// <summary>
        /// Private setter: the constructor's HitCommand is the only one, while the other command
        /// setters are public.
        /// </summary>
        public ActionCommand HitCommand
        {
            get { return _hitCommand; }
            private set
            {
                if (Equals(_hitCommand, value)) return;
                _hitCommand = value;
                OnPropertyChanged("HitCommand");
            }
        }

        public ActionCommand<string> SearchCommand
        {
            get { return _searchCommand; }
            set
            {
                if (Equals(_searchCommand, value)) return;
                _searchCommand = value;
                OnPropertyChanged("SearchCommand");
            }
        }

        public ActionCommand ClearCommand
        {
            get { return _clearCommand; }
            set
            {
                if (Equals(_clearCommand, value)) return;
                _clearCommand = value;
                OnPropertyChanged("ClearCommand");
            }
        }

        public ActionCommand<int> GoToPage
        {
            get { return _goToPage; }
            set
            {
                if (Equals(_goToPage, value)) return;
                _goToPage = value;
                OnPropertyChanged("GoToPage");
            }
        }

        public List<SearchIndexItem> Items
        {
            get { return _items; }
            set
            {
                if (Equals(_items, value)) return;
                _items = value;
                OnPropertyChanged("Items");
            }
        }
    }
}
