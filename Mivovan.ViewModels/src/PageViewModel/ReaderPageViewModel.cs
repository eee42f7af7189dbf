/*
 * Drives the book reader screen: it opens a book through the reader core, mirrors the core's
 * events (page number, page count, URL, load, error, can-go-next/back) into bindable properties,
 * and forwards user commands back to the core or onto the event bus. OnNavigateTo has to run
 * first; it takes an OpenBookInfo or a plain path, sets static BookUtilities state, and subscribes
 * to the bus, the core and, for an OpenBookInfo, the bookmark, note and search services. InitBook
 * then loads the book on a background task, and OnNavigateFrom removes those subscriptions group
 * by group, stops audio and the local server and closes the book off the calling thread. A second
 * strand handles the book's audio tracks: the mobile index fills EpubTracks, the download service
 * reports per-file status, and the audio service plays, with CurrentTrack and its status flags
 * shared between them. A third strand sends zoom and page commands for the Calnorex content over
 * the bus and reads page changes back from it.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Models.Book;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Bookmarks;
using Mivovan.Core.Services.Content;
using Mivovan.Core.Services.Content.EpubModels;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.Core.Services.Notes;
using Mivovan.Core.Services.Reader;
using Mivovan.Forms.Core.Services;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.ViewModels.PageView;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Implements IWebViewActions so the page slider can run page and navigation calls against it
    /// through SendActionEvent; bus messages arrive in MessageReceived for the five types
    /// subscribed in OnNavigateTo.
    /// </summary>
    public class ReaderPageViewModel : BasePageViewModel, IEventBusSubscriber, IWebViewActions
    {
        #region Properties

        /// <summary>
        /// A new PanelBehavior is built on each read, with the same fixed flags and states each
        /// time.
        /// </summary>
        public override IPanelBehavior NavigationPanelPanelBehavior => new PanelBehavior(true, true, NavigationPanelState.Hide, NavigationPanelState.Default);

        /// <summary>
        /// Started in ReaderCoreOnBookInfoChanged for local content and stopped in OnNavigateFrom
        /// when BookUtilities still reports a local book.
        /// </summary>
        private readonly ILocalServerManager _localServerManager;
        private IReaderCore _readerCore;
        private IEventBusManager _busManager;
        private IBookmarkService _bookmarkService;
        private IBookSearchService _bookSearchService;
        private INotesService _notesService;
        private IThreadService _threadService;
        private IAppSettings _appSettings;
        private ILogger _logger;
        private IOrientationHandler _orientation;
        /// <summary>
        /// Book location passed to the reader core in InitBook; taken from OpenBookInfo.Path or
        /// from a plain string parameter.
        /// </summary>
        private string _path;
        private INetworkConnection _networkConnection;
        private IDownloadService _downloadService;
        private IFileManager _fileManager;
        private IAudioService _audioService;  
        private IAppConst _appConst;
        /// <summary>
        /// Starts true; StartNavigation sets it false on each URL change and errors set it false
        /// too, and UpdateUIHandler ignores page reports while it is false.
        /// </summary>
        private bool _isContentLoaded = true;
        private bool _isMultiPageModeEnabled = false;

        /// <summary>
        /// Only stores services and builds command objects; MoveNext and MovePrev are created
        /// later, in OnNavigateTo, and set to null in OnNavigateFrom, so they are null outside a
        /// visit to the page.
        /// </summary>
        public ReaderPageViewModel(IReaderCore readerCore, IEventBusManager busManager, INavigationService navigationService, IBookmarkService bookmarkService, IBookSearchService bookSearchService, INotesService notesService, IThreadService threadService, ILocalServerManager localServerManager, IAppSettings appSettings, INetworkConnection networkConnection, ILogger logger, IDownloadService downloadService, IFileManager fileManager, IAudioService audioService, IOrientationHandler orientation, IAppConst appConst, IAnalytics analytics)
            : base(navigationService, analytics)
        {
            _threadService = threadService;
            _readerCore = readerCore;
            _logger = logger;
            _localServerManager = localServerManager;
            _orientation = orientation;
            _downloadService = downloadService;
            _fileManager = fileManager;
            _audioService = audioService;
            _appConst = appConst;

            ToolbarTableOfContentsCommand = new ActionCommand(ToolbarTableOfContentsHandler);
            ToolbarCalculatorCommand = new ActionCommand(ToolbarCalculatorHandler);
            ToolbarBookmarksCommand = new ActionCommand(ToolbarBookmarksHandler);
            ToolbarNotesCommand = new ActionCommand(ToolbarNotesHandler);
            ToolbarSearchCommand = new ActionCommand(ToolbarSearchHandler);
            ToolbarSettingsCommand = new ActionCommand(ToolbarSettingsHandler);
            GoToPaperPageCommand = new ActionCommand<int>(GoToPaperPageHandler);
            UpdateUICommand = new ActionCommand<int>(page => UpdateUIHandler(page));
            OpenMobileBookInfoCommand = new ActionCommand(OpenMobileBookInfoHandler);
            OpenBookSettingsCommand = new ActionCommand(OpenBookSettings);
            OpenBookSearchCommand = new ActionCommand(OpenBookSearch);
            OpenTrackInfoCommand = new ActionCommand(OpenTrackInfo);
            HideTrackInfoCommand = new ActionCommand(HideTrackInfo);
            PlayTrackCommand = new ActionCommand(Play);
            StopTrackCommand = new ActionCommand(Pause);
            PrevTrackCommand = new ActionCommand(PrevTrack);
            NextTrackCommand = new ActionCommand(NextTrack);
            LoadTrackCommand = new ActionCommand<EpubAudioTrack>(LoadTrack);
            LoadCurrentTrackCommand = new ActionCommand(LoadCurrentTrack);
            ShowAudioDeleteCommand = new ActionCommand(ShowAudioDelete);
            AudioDeleteCommand = new ActionCommand(AudioDelete);
            AudioDeleteBackCommand = new ActionCommand(AudioDeleteBack);
            CalnorexZoomInCommand = new ActionCommand(CalnorexZoomIn);
            CalnorexZoomOutCommand = new ActionCommand(CalnorexZoomOut);
            CalnorexGoToPageCommand = new ActionCommand(CalnorexGoToPage);
            CalnorexPageNextCommand = new ActionCommand(CalnorexPageNext);
            CalnorexPagePrevCommand = new ActionCommand(CalnorexPagePrev);
            CalnorexPageOrigSizeCommand = new ActionCommand(CalnorexPageOrigSize);
            CalnorexPageFitCommand = new ActionCommand(CalnorexPageFit);

            _busManager = busManager;
            _bookmarkService = bookmarkService;
            _bookSearchService = bookSearchService;
            _notesService = notesService;
            _appSettings = appSettings;
            _networkConnection = networkConnection;
        }

        public override string PageName { get; } = "Название книги";
        private string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                if (string.Equals(_url, value, StringComparison.Ordinal))
                    return;
                _url = value;
                OnPropertyChanged();
            }
        }

        private int _paperPageNumber;
        /// <summary>
        /// Accepts only 0 to TotalPagesCount inclusive and silently drops anything else: with 300
        /// pages, 301 or -1 leaves the page unchanged, and while TotalPagesCount is 0 only 0 is
        /// accepted, so a nonzero page can be stored only after the count is known.
        /// </summary>
        public int PaperPageNumber
        {
            get { return _paperPageNumber; }
            set {
                if (_paperPageNumber == value)
                    return;
                if (value < 0 || value > TotalPagesCount)
                    return;

                if (_paperPageNumber != value)
                {
                    _paperPageNumber = value;
                    // The two page texts are derived from this value, so they are re-announced
                    // with it.
                    OnPropertyChanged(nameof(CurrentPageText));
                    OnPropertyChanged(nameof(LeftPagesText));
                    OnPropertyChanged(nameof(PaperPageNumber));
                }
            }
        }

        private int _totalPagesCount;
        public int TotalPagesCount
        {
            get
            {
                return _totalPagesCount;
            }
            set
            {
                if (_totalPagesCount == value)
                    return;

                _totalPagesCount = value;

                // Besides the two page texts, the bottom bar, full-screen button and switch-mode
                // state all read TotalPagesCount and report false while it is 0, so each is
                // re-announced here.
                OnPropertyChanged(nameof(CurrentPageText));
                OnPropertyChanged(nameof(LeftPagesText));
                OnPropertyChanged(nameof(IsBottomBarVisible));
                OnPropertyChanged(nameof(IsFullScreenButtonVisible));
                OnPropertyChanged(nameof(IsSwitchScreenModeButtonPressed));
                OnPropertyChanged(nameof(TotalPagesCount));
            }
        }

        private string _bookName;
        public string BookName
        {
            get { return _bookName; }
            set
            {
                if (string.Equals(_bookName, value, StringComparison.Ordinal))
                    return;
                _bookName = value;
                OnPropertyChanged();
            }
        }

        private string _chapterName;
        public string ChapterName
        {
            get { return _chapterName; }
            set
            {
                if (string.Equals(_chapterName, value, StringComparison.Ordinal))
                    return;
                _chapterName = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// For page 45 of 300 this yields "45 из 300".
        /// </summary>
        public string CurrentPageText
        {
            get
            {
                return $"{PaperPageNumber.ToString()} из {TotalPagesCount.ToString()}";
            }
        }
        /// <summary>
        /// Pages still to read: with 300 pages and page 45 it shows 255; the PaperPageNumber range
        /// check keeps the difference from going negative.
        /// </summary>
        public string LeftPagesText
        {
            get
            {
                return $"Осталось {(TotalPagesCount - PaperPageNumber).ToString()} стр.";
            }
        }



        private ActionCommand _toolbarTableOfContentsCommand;
        public ActionCommand ToolbarTableOfContentsCommand
        {
            get => _toolbarTableOfContentsCommand;
            set
            {
                if (Equals(_toolbarTableOfContentsCommand, value))
                    return;
                _toolbarTableOfContentsCommand = value;
                OnPropertyChanged(nameof(ToolbarTableOfContentsCommand));
            }
        }

        private ActionCommand _toolbarCalculatorCommand;
        public ActionCommand ToolbarCalculatorCommand
        {
            get => _toolbarCalculatorCommand;
            set
            {
                if (Equals(_toolbarCalculatorCommand, value))
                    return;
                _toolbarCalculatorCommand = value;
                OnPropertyChanged(nameof(ToolbarCalculatorCommand));
            }
        }

        private ActionCommand _toolbarBookmarksCommand;
        public ActionCommand ToolbarBookmarksCommand
        {
            get => _toolbarBookmarksCommand;
            set
            {
                if (Equals(_toolbarBookmarksCommand, value))
                    return;
                _toolbarBookmarksCommand = value;
                OnPropertyChanged(nameof(ToolbarBookmarksCommand));
            }
        }
        private ActionCommand _toolbarNotesCommand;
        public ActionCommand ToolbarNotesCommand
        {
            get => _toolbarNotesCommand;
            set
            {
                if (Equals(_toolbarNotesCommand, value))
                    return;
                _toolbarNotesCommand = value;
                OnPropertyChanged(nameof(ToolbarNotesCommand));
            }
        }

        private ActionCommand _toolbarSearchCommand;
        public ActionCommand ToolbarSearchCommand
        {
            get => _toolbarSearchCommand;
            set
            {
                if (Equals(_toolbarSearchCommand, value))
                    return;
                _toolbarSearchCommand = value;
                OnPropertyChanged(nameof(ToolbarSearchCommand));
            }
        }

        private ActionCommand _toolbarSettingsCommand;
        public ActionCommand ToolbarSettingsCommand
        {
            get => _toolbarSettingsCommand;
            set
            {
                if (Equals(_toolbarSettingsCommand, value))
                    return;
                _toolbarSettingsCommand = value;
                OnPropertyChanged(nameof(ToolbarSettingsCommand));
            }
        }


        private ActionCommand _openMobileBookInfoCommand;
        public ActionCommand OpenMobileBookInfoCommand
        {
            get => _openMobileBookInfoCommand;
            set
            {
                if (Equals(_openMobileBookInfoCommand, value))
                    return;
                _openMobileBookInfoCommand = value;
                OnPropertyChanged(nameof(OpenMobileBookInfoCommand));
            }
        }

        private ActionCommand _moveNext;
        /// <summary>
        /// Assigned in OnNavigateTo to call the core's LoadNextDocRef without looking at
        /// MoveNextIsVisible; TryGoNext is the checked path.
        /// </summary>
        public ActionCommand MoveNext
        {
            get { return _moveNext; }
            set
            {
                if (Equals(_moveNext, value))
                    return;
                _moveNext = value;
                OnPropertyChanged();
            }
        }

        private bool _moveNextIsVisible = true;
        /// <summary>
        /// Set from the core's CanGoNext event on the main thread; TryGoNext does nothing while it
        /// is false.
        /// </summary>
        public bool MoveNextIsVisible
        {
            get { return _moveNextIsVisible; }
            set
            {
                if (_moveNextIsVisible == value)
                    return;
                _moveNextIsVisible = value;
                OnPropertyChanged();
            }
        }

        private ActionCommand _movePrev;
        /// <summary>
        /// Assigned in OnNavigateTo to call LoadPrevDocRef unchecked; TryGoPrev consults
        /// MovePrevIsVisible first.
        /// </summary>
        public ActionCommand MovePrev
        {
            get { return _movePrev; }
            set
            {
                if (Equals(_movePrev, value))
                    return;
                _movePrev = value;
                OnPropertyChanged();
            }
        }

        private bool _movePrevIsVisible = true;
        public bool MovePrevIsVisible
        {
            get { return _movePrevIsVisible; }
            set
            {
                if (_movePrevIsVisible == value)
                    return;
                _movePrevIsVisible = value;
                OnPropertyChanged();
            }
        }




        private ActionCommand<int> _goToPaperPageCommand;
        public ActionCommand<int> GoToPaperPageCommand
        {
            get { return _goToPaperPageCommand; }
            set
            {
                if (Equals(_goToPaperPageCommand, value))
                    return;
                _goToPaperPageCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand<int> _updateUICommand;
        /// <summary>
        /// Page reports sent through this command keep fromWebView false, so they do not push the
        /// page back to the reader core.
        /// </summary>
        public ActionCommand<int> UpdateUICommand
        {
            get { return _updateUICommand; }
            set
            {
                if (Equals(_updateUICommand, value))
                    return;
                _updateUICommand = value;
                OnPropertyChanged();
            }
        }


        public Action ShowDevToolsAction;




        private ActionCommand _openBookSettingsCommand;
        public ActionCommand OpenBookSettingsCommand
        {
            get { return _openBookSettingsCommand; }
            set
            {
                if (Equals(_openBookSettingsCommand, value))
                    return;
                _openBookSettingsCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand _openBookSearchCommand;
        public ActionCommand OpenBookSearchCommand
        {
            get { return _openBookSearchCommand; }
            set
            {
                if (Equals(_openBookSearchCommand, value))
                    return;
                _openBookSearchCommand = value;
                OnPropertyChanged();
            }
        }

        private ActionCommand _openTrackInfoCommand;
        public ActionCommand OpenTrackInfoCommand
        {
            get { return _openTrackInfoCommand; }
            set
            {
                if (Equals(_openTrackInfoCommand, value))
                    return;
                _openTrackInfoCommand = value;
                OnPropertyChanged();
            }
        }



        private ActionCommand _hideTrackInfoCommand;
        public ActionCommand HideTrackInfoCommand
        {
            get { return _hideTrackInfoCommand; }
            set
            {
                if (Equals(_hideTrackInfoCommand, value))
                    return;
                _hideTrackInfoCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand _playTrackCommand;
        public ActionCommand PlayTrackCommand
        {
            get { return _playTrackCommand; }
            set
            {
                if (Equals(_playTrackCommand, value))
                    return;
                _playTrackCommand = value;
                OnPropertyChanged();
            }
        }

        private ActionCommand _stopTrackCommand;
        public ActionCommand StopTrackCommand
        {
            get { return _stopTrackCommand; }
            set
            {
                if (Equals(_stopTrackCommand, value))
                    return;
                _stopTrackCommand = value;
                OnPropertyChanged();
            }
        }

        private ActionCommand _prevTrackCommand;
        public ActionCommand PrevTrackCommand
        {
            get { return _prevTrackCommand; }
            set
            {
                if (Equals(_prevTrackCommand, value))
                    return;
                _prevTrackCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand _nextTrackCommand;
        public ActionCommand NextTrackCommand
        {
            get { return _nextTrackCommand; }
            set
            {
                if (Equals(_nextTrackCommand, value))
                    return;
                _nextTrackCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand<EpubAudioTrack> _loadTrackCommand;
        public ActionCommand<EpubAudioTrack> LoadTrackCommand
        {
            get { return _loadTrackCommand; }
            set
            {
                if (Equals(_loadTrackCommand, value))
                    return;
                _loadTrackCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand _loadCurrentTrackCommand;
        public ActionCommand LoadCurrentTrackCommand
        {
            get { return _loadCurrentTrackCommand; }
            set
            {
                if (Equals(_loadCurrentTrackCommand, value))
                    return;
                _loadCurrentTrackCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand _showAudioDeleteCommand;
        public ActionCommand ShowAudioDeleteCommand
        {
            get { return _showAudioDeleteCommand; }
            set
            {
                if (Equals(_showAudioDeleteCommand, value))
                    return;
                _showAudioDeleteCommand = value;
                OnPropertyChanged();
            }
        }



        private ActionCommand _audioDeleteCommand;
        public ActionCommand AudioDeleteCommand
        {
            get { return _audioDeleteCommand; }
            set
            {
                if (Equals(_audioDeleteCommand, value))
                    return;
                _audioDeleteCommand = value;
                OnPropertyChanged();
            }
        }

        private ActionCommand _audioDeleteBackCommand;
        public ActionCommand AudioDeleteBackCommand
        {
            get { return _audioDeleteBackCommand; }
            set
            {
                if (Equals(_audioDeleteBackCommand, value))
                    return;
                _audioDeleteBackCommand = value;
                OnPropertyChanged();
            }
        }



        private ActionCommand _calnorexZoomInCommand;
        public ActionCommand CalnorexZoomInCommand
        {
            get { return _calnorexZoomInCommand; }
            set
            {
                if (Equals(_calnorexZoomInCommand, value))
                    return;
                _calnorexZoomInCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand _calnorexZoomOutCommand;
        public ActionCommand CalnorexZoomOutCommand
        {
            get { return _calnorexZoomOutCommand; }
            set
            {
                if (Equals(_calnorexZoomOutCommand, value))
                    return;
                _calnorexZoomOutCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand _calnorexPagePrevCommand;
        public ActionCommand CalnorexPagePrevCommand
        {
            get { return _calnorexPagePrevCommand; }
            set
            {
                if (Equals(_calnorexPagePrevCommand, value))
                    return;
                _calnorexPagePrevCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand _calnorexGoToPageCommand;
        public ActionCommand CalnorexGoToPageCommand
        {
            get { return _calnorexGoToPageCommand; }
            set
            {
                if (Equals(_calnorexGoToPageCommand, value))
                    return;
                _calnorexGoToPageCommand = value;
                OnPropertyChanged();
            }
        }


        private ActionCommand _calnorexPageNextCommand;
        public ActionCommand CalnorexPageNextCommand
        {
            get { return _calnorexPageNextCommand; }
            set
            {
                if (Equals(_calnorexPageNextCommand, value))
                    return;
                _calnorexPageNextCommand = value;
                OnPropertyChanged();
            }
        }

        private ActionCommand _calnorexPageOrigSizeCommand;
        public ActionCommand CalnorexPageOrigSizeCommand
        {
            get { return _calnorexPageOrigSizeCommand; }
            set
            {
                if (Equals(_calnorexPageOrigSizeCommand, value))
                    return;
                _calnorexPageOrigSizeCommand = value;
                OnPropertyChanged();
            }
        }



        private ActionCommand _calnorexPageFitCommand;
        public ActionCommand CalnorexPageFitCommand
        {
            get { return _calnorexPageFitCommand; }
            set
            {
                if (Equals(_calnorexPageFitCommand, value))
                    return;
                _calnorexPageFitCommand = value;
                OnPropertyChanged();
            }
        }



        private bool _calnorexPageControlBlockVisible = false;
        public bool CalnorexPageControlBlockVisible
        {
            get { return _calnorexPageControlBlockVisible; }
            set
            {
                if (_calnorexPageControlBlockVisible == value)
                    return;
                _calnorexPageControlBlockVisible = value;
                OnPropertyChanged();
            }
        }



        private string _calnorexPageNumString = "1";
        /// <summary>
        /// Text of the Calnorex page box, one-based; GetCalnorexPageNum rewrites it after parsing
        /// and MessageReceived sets it from PageChange messages.
        /// </summary>
        public string CalnorexPageNumString
        {
            get { return _calnorexPageNumString; }
            set
            {
                if (string.Equals(_calnorexPageNumString, value, StringComparison.Ordinal))
                    return;
                _calnorexPageNumString = value;
                OnPropertyChanged();
            }
        }



        private double _calnorexPageZoom = 1;
        /// <summary>
        /// Zoom factor sent with each Zoom message; 1 is the value CalnorexPageOrigSize restores
        /// and ClearViewModelValues does not reset it.
        /// </summary>
        public double CalnorexPageZoom
        {
            get { return _calnorexPageZoom; }
            set
            {
                if (_calnorexPageZoom == value)
                    return;
                _calnorexPageZoom = value;
                OnPropertyChanged();
            }
        }


        private bool _isAnyBottomBarButtonPressed = false;
        /// <summary>
        /// Set from DisplayMetric.IsSmallDisplay on each OnNavigateTo.
        /// </summary>
        public bool IsAnyBottomBarButtonPressed
        {
            get => _isAnyBottomBarButtonPressed;
            set
            {
                if (_isAnyBottomBarButtonPressed == value)
                    return;

                _isAnyBottomBarButtonPressed = value;

                OnPropertyChanged();
            }
        }

        private bool _isLoading = false;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;

                _isLoading = value;

                OnPropertyChanged();
            }
        }

        private bool _isOpenning = true;
        /// <summary>
        /// Starts true and is cleared only in ReaderCoreOnLoadComplete.
        /// </summary>
        public bool IsOpenning
        {
            get => _isOpenning;
            set
            {
                if (_isOpenning == value)
                    return;

                _isOpenning = value;

                OnPropertyChanged();
            }
        }


        private bool _isDemo = false;
        public bool IsDemo
        {
            get => _isDemo;
            set
            {
                if (_isDemo == value)
                    return;

                _isDemo = value;

                OnPropertyChanged();
            }
        }


        private bool _isBottomBarAsMobile = DisplayMetric.IsSmallDisplay;
        /// <summary>
        /// Initial value comes from the display size at construction.
        /// </summary>
        public bool IsBottomBarAsMobile
        {
            get => _isBottomBarAsMobile;
            set
            {
                if (_isBottomBarAsMobile == value)
                    return;

                _isBottomBarAsMobile = value;

                OnPropertyChanged();
            }
        }


        private bool _isMobileSettingsVisible = false;
        public bool IsMobileSettingsVisible
        {
            get => _isMobileSettingsVisible;
            set
            {
                if (_isMobileSettingsVisible == value)
                    return;

                _isMobileSettingsVisible = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False from a URL change until FinishNavigation, and after an error; while false,
        /// UpdateUIHandler drops page reports.
        /// </summary>
        public bool IsContentLoaded
        {
            get => _isContentLoaded;
            set
            {
                if (_isContentLoaded == value)
                    return;
                _logger?.Debug($"IsContentLoaded: {value}");
                _isContentLoaded = value;

                OnPropertyChanged();
            }
        }


        private BookmarkViewModel _bookmarks;
        /// <summary>
        /// Created in SubscribeBookmarksAndNotes only for an OpenBookInfo and set back to null in
        /// UnsubscribeBookmarksAndNotes, so it is null when the page was opened with a plain path;
        /// the same holds for Notes and Search.
        /// </summary>
        public BookmarkViewModel Bookmarks
        {
            get => _bookmarks;
            set
            {
                if (Equals(_bookmarks, value))
                    return;

                _bookmarks = value;

                OnPropertyChanged();
            }
        }

        private NotesViewModel _notes;
        public NotesViewModel Notes
        {
            get => _notes;
            set
            {
                if (Equals(_notes, value))
                    return;

                _notes = value;

                OnPropertyChanged();
            }
        }

        private SearchViewModel _search;
        public SearchViewModel Search
        {
            get => _search;
            set
            {
                if (Equals(_search, value))
                    return;

                _search = value;

                OnPropertyChanged();
            }
        }

        private ReaderPageSliderViewModel _readerPageSliderViewModel;
        public ReaderPageSliderViewModel ReaderPageSliderViewModel
        {
            get => _readerPageSliderViewModel;
            set
            {
                if (Equals(_readerPageSliderViewModel, value))
                    return;

                _readerPageSliderViewModel = value;
                OnPropertyChanged();
            }
        }

        public override async Task OnNavigateTo(object objParam = null)
        {
            // The toolbar is reset first; SubscribeBookmarksAndNotes later hands the new Bookmarks
            // to it and the OpenBookInfo branch replaces its title.
            InitToolbar();
            // These five types are the ones MessageReceived handles; OnNavigateFrom unsubscribes
            // the same five.
            _busManager.Subscribe<ScreenModeChangedMessage>(this);
            _busManager.Subscribe<TrackChangeMessage>(this);
            _busManager.Subscribe<TrackPlayStatusMessage>(this);
            _busManager.Subscribe<CalnorexContentActionMessage>(this);
            _busManager.Subscribe<BookmarksOrNotesMessage>(this);


            // Stops any audio still playing and clears TrackIsPlaying before the new book is set
            // up.
            Stop();

            if (objParam != null)
            {
                // BookUtilities is static, so BookType and AcceptAllNavigations set here apply
                // beyond this page until OnNavigateFrom resets them; the download status handler
                // is attached only in this branch.
                if (objParam is OpenBookInfo)
                {
                    _downloadService.TrackSatusChanged += OnTrackSatusChanged;
                    _book = (OpenBookInfo)objParam;
                    _path = _book.Path;
                    this.ToolbarViewModel.Title = _book.Title;
                    this.BookName = _book.Title;
                    BookUtilities.BookType = BookUtilities.GetBookType(_book.Slug);
                    BookUtilities.AcceptAllNavigations = _book.AcceptAllNavigations;
                    this.ToolbarViewModel.IsTitleVisible = true;
                }
                else
                    _path = (string)objParam;
            }

            // Order matters: the bookmark, note and search setup and IsDemo read _book, which is
            // assigned only in the branch above.
            InitAndSubscribeReaderPageSlide();
            SubscribetoReaderCore();
            SubscribeBookmarksAndNotes();
            // Without an OpenBookInfo, _book is null and IsDemo falls back to false.
            IsDemo = _book?.IsDemo ?? false;

            this.MoveNext = new ActionCommand(GoToRightHandler);
            this.MovePrev = new ActionCommand(GoToLeftHandler);

            // On small displays the bottom bar starts in its pressed state and the full-screen
            // button is hidden.
            this.IsAnyBottomBarButtonPressed = DisplayMetric.IsSmallDisplay;
            this.IsFullScreenButtonVisible = !DisplayMetric.IsSmallDisplay;
            await base.OnNavigateTo(objParam);
        }

        public override Task OnNavigateFrom()
        {
            // Detaches the download status handler from OnNavigateTo, then rewinds and stops
            // playback before the bus subscriptions are removed.
            _downloadService.TrackSatusChanged -= OnTrackSatusChanged;
            _audioService.SetPosition(0, false);
            _audioService.StopAudio();
            _busManager.Unsubscribe<ScreenModeChangedMessage>(this);
            _busManager.Unsubscribe<TrackChangeMessage>(this);
            _busManager.Unsubscribe<TrackPlayStatusMessage>(this);
            _busManager.Unsubscribe<CalnorexContentActionMessage>(this);
            _busManager.Unsubscribe<BookmarksOrNotesMessage>(this);

            // Other bus subscribers hear of the closing before the reader state is torn down.
            _busManager.Send(new BookClosingMessage());

            // This check must happen before the background task below resets BookLocation,
            // otherwise the local server started in ReaderCoreOnBookInfoChanged would not be
            // stopped.
            if (BookUtilities.BookLocation == BookLocation.Local)
                _localServerManager.TryToStop();

            ClearEpubTracks();
            // BookType is reset at once; the remaining BookUtilities fields are reset inside the
            // background task together with closing the book.
            BookUtilities.BookType = BookType.Other;
            try
            {
                this.MoveNext = null;
                this.MovePrev = null;
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }

            // Closing and clearing the reader core run on a pool thread; exceptions there are only
            // logged and OnNavigateFrom does not wait for the task.
            Task.Run(() =>
            {
                try
                {
                    BookUtilities.ContentType = BookContentType.Other;
                    BookUtilities.BookLocation = BookLocation.Other;
                    BookUtilities.AcceptAllNavigations = false;
                    _readerCore.CloseBook();
                    _readerCore.ClearValues();
                }
                catch (Exception e)
                {
                    _logger.Debug(e);
                }
            });

            // The slider is detached before the page values are cleared.
            DestroyAndUnSubscribeReaderPageSlide();

            // ClearViewModelValues sets TotalPagesCount to 0 before PaperPageNumber to 0, and 0
            // lies within the range check, so the page reset is accepted.
            ClearViewModelValues();
            UnsubscribeReaderCore();
            // Must run before _book is cleared, because it tears down Search, Bookmarks and Notes
            // only when _book is non-null.
            UnsubscribeBookmarksAndNotes();

            _book = null;
            return base.OnNavigateFrom();
        }

        /// <summary>
        /// Replaces the collection instead of clearing it, so the list object given to the audio
        /// service earlier is left untouched; HideTrackInfo sets height 149, which is then
        /// overridden with 0.
        /// </summary>
        private void ClearEpubTracks()
        {
            EpubTracks = new System.Collections.ObjectModel.ObservableCollection<EpubAudioTrack>();
            EpubTracksEnable = false;
            HideTrackInfo();
            TrackInfoHeight = 0;
            TrackIsPlaying = false;
        }

        /// <summary>
        /// Marks loading, switches to full-screen through the IsSwitchScreenModeButtonPressed
        /// setter's broadcast, and loads the book on a pool thread. ReaderCoreOnLoadComplete clears
        /// these flags; an exception thrown out of LoadBook is only logged here.
        /// </summary>
        public void InitBook()
        {
            IsLoading = true;
            IsSwitchScreenModeButtonPressed = true;
            Task.Run(() =>
            {
                try
                {
                    _readerCore.LoadBook(_path, _book);
                }
                catch (Exception e)
                {
                    _logger.Debug(e);
                }
            });
        }

        /// <summary>
        /// Hands the URL to the reader core as its new current document reference.
        /// </summary>
        public void NavigationToUrl(string url)
        {
            _readerCore.ChangeCurrentDocRef(url);
        }

        /// <summary>
        /// A new slider view model is built on each visit with the shared core, thread, navigation
        /// and bus services.
        /// </summary>
        private void InitAndSubscribeReaderPageSlide()
        {
            ReaderPageSliderViewModel = new ReaderPageSliderViewModel(_readerCore, _threadService, _navigationService, _appConst, _busManager);
            ReaderPageSliderViewModel.Init();
            ReaderPageSliderViewModel.Subscribe();
            ReaderPageSliderViewModel.SendActionEvent += ReaderPageSliderViewModel_SendActionEvent;
        }

        /// <summary>
        /// The slider supplies an action that is run at once, on the raising thread, with this view
        /// model as the IWebViewActions target.
        /// </summary>
        private void ReaderPageSliderViewModel_SendActionEvent(object sender, Action<IWebViewActions> e)
        {
            e(this);
        }

        /// <summary>
        /// Detaches the handler and the slider's own subscriptions; the object stays in
        /// ReaderPageSliderViewModel until the next OnNavigateTo replaces it.
        /// </summary>
        private void DestroyAndUnSubscribeReaderPageSlide()
        {
            ReaderPageSliderViewModel.SendActionEvent -= ReaderPageSliderViewModel_SendActionEvent;
            ReaderPageSliderViewModel.Unubscribe();
        }
        /// <summary>
        /// With no OpenBookInfo only search page jumps are wired. Otherwise search gets the catalog
        /// id and bookmarks and notes get the book's Udid before loading, and each service's
        /// GotToPaperPage is routed through OnGotToPaperPage.
        /// </summary>
        private void SubscribeBookmarksAndNotes()
        {
            if (_book == null)
            {
                _bookSearchService.GotToPaperPage += OnGotToPaperPage;
                return;
            }

            _bookSearchService.SetCatalogId(_book.CatalogId);
            _bookSearchService.GotToPaperPage += OnGotToPaperPage;

            Search = new SearchViewModel(_busManager, _bookSearchService, _threadService);
            Search.Subscribe();

            Bookmarks = new BookmarkViewModel(_busManager, _bookmarkService, _threadService);
            // The toolbar shares this same BookmarkViewModel instance.
            ToolbarViewModel.Bookmarks = Bookmarks;
            Bookmarks.Subscribe();

            _bookmarkService.CurrentBookUdid = _book.Udid;
            _bookmarkService.LoadBookMarks();
            _bookmarkService.GotToPaperPage += OnGotToPaperPage;

            Notes = new NotesViewModel(_busManager, _notesService, _navigationService, _threadService);
            Notes.Subscribe();

            _notesService.CurrentBookUdid = _book.Udid;
            _notesService.LoadNotes();
            _notesService.GotToPaperPage += OnGotToPaperPage;
        }

        /// <summary>
        /// Jumps requested by search, bookmarks or notes take the same route as
        /// GoToPaperPageCommand.
        /// </summary>
        private void OnGotToPaperPage(object sender, int i)
        {
            GoToPaperPageHandler(i);
        }

        /// <summary>
        /// Each handler attached here is removed one for one in UnsubscribeReaderCore; the two
        /// lists have to stay in step.
        /// </summary>
        private void SubscribetoReaderCore()
        {
            _readerCore.PageNumber += ReaderCorePageNumber;
            _readerCore.GotoPaperPage += ReaderCoreGotoPaperPage;

            _readerCore.CloseComplete += ReaderCoreOnCloseComplete;
            _readerCore.LoadComplete += ReaderCoreOnLoadComplete;

            _readerCore.BookInfoChanged += ReaderCoreOnBookInfoChanged;
            _readerCore.MobileIndexChanged += ReaderCoreOnMobileIndexChanged;
            _readerCore.SearchIndexesLoaded += ReaderCoreOnSearchIndexesLoaded;
            _readerCore.OnError += ReaderCoreOnError;

            _readerCore.CanGoNext += ReaderCoreOnCanGoNext;
            _readerCore.CanGoBack += ReaderCoreOnCanGoBack;

            _readerCore.UrlChanged += ReaderCoreOnUrlChanged;
        }
        /// <summary>
        /// Does nothing when _book is null, matching SubscribeBookmarksAndNotes, which builds these
        /// view models only for an OpenBookInfo.
        /// </summary>
        private void UnsubscribeBookmarksAndNotes()
        {
            if (_book != null)
            {
                _bookSearchService.GotToPaperPage -= OnGotToPaperPage;

                Search.UnSubscribe();
                Search = null;

                Bookmarks.Unsubscribe();
                Bookmarks = null;
                _bookmarkService.GotToPaperPage -= OnGotToPaperPage;

                Notes.Unsubscribe();
                Notes = null;
                _notesService.GotToPaperPage -= OnGotToPaperPage;
            }
        }
        private void UnsubscribeReaderCore()
        {
            _readerCore.PageNumber -= ReaderCorePageNumber;
            _readerCore.GotoPaperPage -= ReaderCoreGotoPaperPage;

            _readerCore.CloseComplete -= ReaderCoreOnCloseComplete;
            _readerCore.LoadComplete -= ReaderCoreOnLoadComplete;

            _readerCore.BookInfoChanged -= ReaderCoreOnBookInfoChanged;
            _readerCore.MobileIndexChanged -= ReaderCoreOnMobileIndexChanged;
            _readerCore.SearchIndexesLoaded -= ReaderCoreOnSearchIndexesLoaded;
            _readerCore.OnError -= ReaderCoreOnError;

            _readerCore.CanGoNext -= ReaderCoreOnCanGoNext;
            _readerCore.CanGoBack -= ReaderCoreOnCanGoBack;

            _readerCore.UrlChanged -= ReaderCoreOnUrlChanged;
        }
        private void ClearViewModelValues()
        {
            // Returns page state to its starting values; FinishNavigation restores IsContentLoaded
            // to true, its initial value, so the next book starts out accepting page reports.
            this.CalnorexPageNumString = "1";
            this.TotalPagesCount = 0;
            this.PaperPageNumber = 0;
            this.ToolbarViewModel.IsReadingMode = false;
            this.IsMobileSettingsVisible = false;
            FinishNavigation();
        }

        private void GoToRightHandler()
        {
            _readerCore.LoadNextDocRef();
        }

        private void GoToLeftHandler()
        {
            _readerCore.LoadPrevDocRef();
        }

        /// <summary>
        /// Drops reports while content is loading or when the page is unchanged: with
        /// PaperPageNumber 10, a report of 10 returns at once while 11 updates the page. Web-view
        /// reports are also pushed to the core with flag true, unlike GoToPaperPageHandler's false.
        /// Bookmarks and notes get obj even if the setter refused it as out of range.
        /// </summary>
        private void UpdateUIHandler(int obj, bool fromWebView = false)
        {
            if (!IsContentLoaded || PaperPageNumber == obj)
                return;
            PaperPageNumber = obj;
            if (fromWebView)
                _readerCore.ChangeCurrentPageNumber(obj, true);
            _bookmarkService.ChangePageNumber(obj);
            _notesService.ChangePageNumber(obj);
        }

        /// <summary>
        /// Passes false to ChangeCurrentPageNumber, in contrast to web-view page reports; the
        /// scroll script itself is sent from ReaderCoreGotoPaperPage, the handler for the core's
        /// GotoPaperPage event.
        /// </summary>
        private void GoToPaperPageHandler(int obj)
        {
            _readerCore.ChangeCurrentPageNumber(obj, false);
        }


        /// <summary>
        /// Each URL change marks content as not loaded. Book references update the bookmark chapter
        /// and stay not loaded until FinishNavigation is called; external references finish at
        /// once; a null argument falls to the default case.
        /// </summary>
        private void ReaderCoreOnUrlChanged(object sender, UrlInfo e)
        {
            StartNavigation();

            // Reads _bookInfo, which is set only by ReaderCoreOnBookInfoChanged, so that event has
            // to come before the first URL change; for web content a missing connection raises a
            // notification but navigation goes on.
            if (_bookInfo.ContentType == ContentTypeByPath.Web)
            {
                if (!_networkConnection.CheckNetworkConnection())
                {
                    _busManager.Send(new ShowNotificationMessage() { NotificationMessage = "Отсутствует подключение к интернету" });
                }
            }

            switch (e?.Type)
            {
                case RefType.Book:

                    SetChapterHref(_readerCore.CurrentDocRef);

                    // Books of type Other show no chapter name.
                    if (BookUtilities.BookType == BookType.Other)
                    {
                        ChapterName = "";
                    }

                    break;
                case RefType.External:
                    FinishNavigation();
                    break;
                default:
                    break;
            }


        }

        /// <summary>
        /// The error text is optional; in both cases content is marked not loaded, the loading
        /// indicator stops and the toolbar controls are shown, all on the main thread.
        /// </summary>
        private void ReaderCoreOnError(object sender, string e)
        {
            if (e != null)
            {
                _busManager.Send(new ShowNotificationMessage() { NotificationMessage = e });
            }

            _threadService.InvokeOnMainThread(() =>
            {
                IsContentLoaded = false;
                IsLoading = false;
                this.ToolbarViewModel.IsToolbarControlVisible = true;
            });
        }

        /// <summary>
        /// A null index list leaves the search service's base as it was.
        /// </summary>
        private void ReaderCoreOnSearchIndexesLoaded(object sender, List<SearchIndexItem> e)
        {
            if (e != null)
                _bookSearchService.SetSearchBase(e);
        }

        /// <summary>
        /// Last BookInfo reported by the core; null until the first BookInfoChanged.
        /// </summary>
        private BookInfo _bookInfo;
        /// <summary>
        /// Null info is ignored. PagePerContainer follows settings only without font zoom, and
        /// drops to 1 when the orientation mode is Both and settings ask for more: a setting of 2
        /// gives 1 under Both and 2 otherwise; with font zoom it is always 1.
        /// </summary>
        private void ReaderCoreOnBookInfoChanged(object sender, BookInfo e)
        {
            if (e == null)
                return;
            _bookInfo = e;

            if (_bookInfo.ContentType == ContentTypeByPath.Local)
            {
                _localServerManager.TryToStart();
            }

            BookUtilities.IsPdf = e.SupportedFeatures.IsPdf;

            if (!e.SupportedFeatures.ZoomFont)
            {
                if (UIHelper.ScreenOrientationMode == UIHelper.ScreenOrientation.Both && _appSettings.Settings.PagePerContainer > 1)
                    _readerCore.PagePerContainer = 1;
                else
                    _readerCore.PagePerContainer = _appSettings.Settings.PagePerContainer;
            }
            else
                _readerCore.PagePerContainer = 1;
            // A zero page count leaves the previous TotalPagesCount in place; the update goes to
            // the main thread because bound properties change.
            if (e.PagesCount != 0)

                _threadService.InvokeOnMainThread(() =>
                {
                    this.TotalPagesCount = e.PagesCount;
                });
        }

        /// <summary>
        /// Tracks are numbered from 1 in list order and reset to stopped and not loaded; a track
        /// whose file is already on disk is marked loaded, and a source GetTrackFilePath rejects
        /// keeps NotLoad and no File. EpubTracks becomes the index's own collection object, and
        /// _book.Title is read, so an OpenBookInfo is needed.
        /// </summary>
        private void ReaderCoreOnMobileIndexChanged(object sender, EpubMobileIndex e)
        {
            this.EpubTracksEnable = e.Tracks.Count > 0;
            if (EpubTracksEnable)
            {
                EpubTracks = e.Tracks;

                int num = 1;

                foreach (var track in EpubTracks)
                {
                    track.Num = num++;

                    string folder = GetTrackFilePath(track.Src);
                    track.BookName = _book.Title;
                    track.PlayingStatus = EpubTrackPlayingStatus.Stopped;
                    track.Status = EpubTrackStatus.NotLoad;
                    if (folder == null)
                        continue;
                    string filePath = Path.Combine(folder);
                    track.File = filePath;
                    // Blocks on the existence check for each track in turn.
                    if (_fileManager.Exists(filePath).Result == true)
                    {
                        track.Status = EpubTrackStatus.Loaded;
                    }
                }

                _audioService.SetTrackList(EpubTracks);
                // The first track becomes current; First throws on an empty list, which the Count
                // check above rules out.
                SetTrack(EpubTracks.First());

                // Position is compared with Duration parsed as an integer, in the unit
                // CurrentTrackPlayingDuration formats as seconds; a Duration that is not an
                // integer string makes int.Parse throw in this handler. Reaching the end only
                // clears TrackIsPlaying.
                _audioService.TrackPositionChanged += (object s, int pos) =>
                {
                    this.CurrentTrackPlaying = pos;
                    if (pos >= int.Parse(this.CurrentTrack.Duration))
                    {
                        this.TrackIsPlaying = false;
                    }
                };
            }
        }


        /// <summary>
        /// Backing field of CurrentTrackStatus; writing it directly skips the flag updates in the
        /// property setter.
        /// </summary>
        public EpubTrackStatus _currentTrackStatus = EpubTrackStatus.NotLoad;

        /// <summary>
        /// Status events are matched by suffix: FileName is the source without "audio/" (see
        /// ConvertToTrackInfo), so "audio/ch1.mp3" matches "ch1.mp3", and the first match wins. The
        /// track always takes the new status; CurrentTrackStatus changes only for the current
        /// track.
        /// </summary>
        private void OnTrackSatusChanged(object sender, TrackInfo e)
        {
            if (EpubTracks == null || EpubTracks?.Count < 1)
                return;

            if (e == null)
                return;

            var track = EpubTracks.FirstOrDefault(x => x.Src.EndsWith(e.FileName));

            if (track == null)
                return;


            track.Status = e.Status;

            switch (e.Status)
            {
                case EpubTrackStatus.NotLoad:
                    {
                        if (track.Src == CurrentTrack.Src)
                            CurrentTrackStatus = EpubTrackStatus.NotLoad;
                        break;
                    }
                case EpubTrackStatus.Loaded:
                    {
                        if (track.Src == CurrentTrack.Src)
                            CurrentTrackStatus = EpubTrackStatus.Loaded;
                        // The rewind happens for any track reported loaded; StartTrack is set by
                        // Play when it had to start a download, so the second Play now finds the
                        // file and calls the audio service.
                        _audioService.SetPosition(0, false);
                        if (e.StartTrack == true)
                            Play();
                        break;
                    }
                case EpubTrackStatus.Loading:
                    {
                        if (track.Src == CurrentTrack.Src)
                            CurrentTrackStatus = EpubTrackStatus.Loading;
                        break;
                    }
                default:
                    break;
            }
        }
        #endregion

        #region Audio Controls




        /// <summary>
        /// Opens the track panel at height 149 if it is closed, makes the track with this exact
        /// source current, then stops, rewinds and plays; First throws when no track has that
        /// source, and nothing in the method is awaited.
        /// </summary>
        public async Task PlayTrack(string src)
        {
            if (TrackInfoHeight <= 0)
                TrackInfoHeight = 149;

            var track = EpubTracks.First(x => x.Src == src);
            SetTrack(track);

            Stop();
            _audioService.SetPosition(0, false);
            Play();
        }
        /// <summary>
        /// TrackIsPlaying is cleared before CurrentTrack changes, so the Stopped status lands on
        /// the previous track's entry; display strings and status then come from the new track.
        /// </summary>
        public void SetTrack(EpubAudioTrack track)
        {
            TrackIsPlaying = false;

            CurrentTrack = track;
            CurrentTrackDuration = track.DurationString;
            CurrentTrackPlaying = 0;
            CurrentTrackTitle = CurrentTrack.NumberAndName;
            CurrentTrackInfoTitle = CurrentTrack.DurationAndSize;
            CurrentTrackStatus = track.Status;
        }

        public void SetTrackPosition(int position)
        {
            CurrentTrackPlaying = position;
            // The audio service gets the position together with whether playback is running.
            _audioService.SetPosition(position, TrackIsPlaying);
        }




        private ObservableCollection<EpubAudioTrack> _epubTracks = new ObservableCollection<EpubAudioTrack>();
        public ObservableCollection<EpubAudioTrack> EpubTracks
        {
            get => _epubTracks;
            set
            {
                if (Equals(_epubTracks, value))
                    return;

                _epubTracks = value;

                OnPropertyChanged();
            }
        }


        private bool _epubTracksEnable = false;
        public bool EpubTracksEnable
        {
            get => _epubTracksEnable;
            set
            {
                if (_epubTracksEnable == value)
                    return;

                _epubTracksEnable = value;

                OnPropertyChanged();
            }
        }




        private EpubAudioTrack _currentTrack;
        public EpubAudioTrack CurrentTrack
        {
            get => _currentTrack;
            set
            {
                if (Equals(_currentTrack, value))
                    return;

                _currentTrack = value;

                OnPropertyChanged();
            }
        }



        /// <summary>
        /// Keeps three bound flags in step: for NotLoad, Loading and Loaded exactly one of
        /// CurrentTrackNotLoad, CurrentTrackIsLoading and CurrentTrackIsLoaded is true; any other
        /// status leaves them unchanged.
        /// </summary>
        public EpubTrackStatus CurrentTrackStatus
        {
            get { return _currentTrackStatus; }
            set
            {
                if (value == _currentTrackStatus) return;
                _currentTrackStatus = value;
                OnPropertyChanged();
                switch (value)
                {
                    case EpubTrackStatus.NotLoad:
                        {
                            CurrentTrackIsLoaded = false;
                            CurrentTrackIsLoading = false;
                            CurrentTrackNotLoad = true;
                            break;
                        }
                    case EpubTrackStatus.Loading:
                        {
                            CurrentTrackIsLoaded = false;
                            CurrentTrackIsLoading = true;
                            CurrentTrackNotLoad = false;
                            break;
                        }
                    case EpubTrackStatus.Loaded:
                        {
                            CurrentTrackIsLoaded = true;
                            CurrentTrackIsLoading = false;
                            CurrentTrackNotLoad = false;
                            break;
                        }
                    default:
                        break;
                }
            }
        }



        private bool _currentTrackIsLoaded = false;
        public bool CurrentTrackIsLoaded
        {
            get => _currentTrackIsLoaded;
            set
            {
                if (_currentTrackIsLoaded == value)
                    return;

                _currentTrackIsLoaded = value;

                OnPropertyChanged();
            }
        }


        private bool _currentTrackIsLoading = false;
        public bool CurrentTrackIsLoading
        {
            get => _currentTrackIsLoading;
            set
            {
                if (_currentTrackIsLoading == value)
                    return;

                _currentTrackIsLoading = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true to match the initial NotLoad status in _currentTrackStatus.
        /// </summary>
        private bool _currentTrackNotLoad = true;
        public bool CurrentTrackNotLoad
        {
            get => _currentTrackNotLoad;
            set
            {
                if (_currentTrackNotLoad == value)
                    return;

                _currentTrackNotLoad = value;

                OnPropertyChanged();
            }
        }


        private int _currentTrackPlaying = 0;
        /// <summary>
        /// Playback position; the formatted CurrentTrackPlayingDuration is re-announced with it.
        /// </summary>
        public int CurrentTrackPlaying
        {
            get => _currentTrackPlaying;
            set
            {
                if (_currentTrackPlaying == value)
                    return;

                _currentTrackPlaying = value;

                OnPropertyChanged(nameof(CurrentTrackPlayingDuration));
                OnPropertyChanged();
            }
        }



        private string _currentTrackDuration;
        public string CurrentTrackDuration
        {
            get => _currentTrackDuration;
            set
            {
                if (string.Equals(_currentTrackDuration, value, StringComparison.Ordinal))
                    return;
                _currentTrackDuration = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Formats the position as seconds: 3725 gives "01:02:05". The hh specifier shows only the
        /// hour within a day, so 90000 (25 hours) shows "01:00:00".
        /// </summary>
        public string CurrentTrackPlayingDuration
        {
            get
            {
                if (CurrentTrackPlaying != 0)
                {
                    return TimeSpan.FromSeconds(CurrentTrackPlaying).ToString(@"hh\:mm\:ss");
                }
                else
                    return "00:00:00";
            }

        }


        private string _currentTrackTitle;
        public string CurrentTrackTitle
        {
            get => _currentTrackTitle;
            set
            {
                if (string.Equals(_currentTrackTitle, value, StringComparison.Ordinal))
                    return;
                _currentTrackTitle = value;
                OnPropertyChanged();
            }
        }


        private string _currentTrackInfoTitle;
        public string CurrentTrackInfoTitle
        {
            get => _currentTrackInfoTitle;
            set
            {
                if (string.Equals(_currentTrackInfoTitle, value, StringComparison.Ordinal))
                    return;
                _currentTrackInfoTitle = value;
                OnPropertyChanged();
            }
        }

        private bool _trackInfoVisible;
        public bool TrackInfoVisible
        {
            get => _trackInfoVisible;
            set
            {
                if (_trackInfoVisible == value)
                    return;

                _trackInfoVisible = value;

                OnPropertyChanged();
            }
        }

        private double _trackInfoHeight;
        public double TrackInfoHeight
        {
            get => _trackInfoHeight;
            set
            {
                if (_trackInfoHeight == value)
                    return;

                _trackInfoHeight = value;

                OnPropertyChanged();
            }
        }

        public bool _trackIsPlaying = false;
        /// <summary>
        /// Mirrors the flag onto the entry in EpubTracks equal to CurrentTrack as Playing or
        /// Stopped; when no entry matches, only the flag changes.
        /// </summary>
        public bool TrackIsPlaying
        {
            get => _trackIsPlaying;
            set
            {
                if (value == _trackIsPlaying) return;
                _trackIsPlaying = value;
                OnPropertyChanged();
                var track = EpubTracks.FirstOrDefault(x => x == CurrentTrack);
                if (track != null)
                {
                    track.PlayingStatus = value ? EpubTrackPlayingStatus.Playing : EpubTrackPlayingStatus.Stopped;
                }
            }
        }

        private bool _showAudioDelete = false;
        public bool CurrentTrackDeleteVisible
        {
            get => _showAudioDelete;
            set
            {
                if (_showAudioDelete == value)
                    return;

                _showAudioDelete = value;

                OnPropertyChanged();
            }
        }





        /// <summary>
        /// Track panel heights used here: 232 with details open, 149 with them hidden, 0 after
        /// ClearEpubTracks and DeleteCurrentTrack, from which PlayTrack restores 149.
        /// </summary>
        private void OpenTrackInfo()
        {
            TrackInfoVisible = true;
            TrackInfoHeight = 232.0;
        }

        private void HideTrackInfo()
        {
            TrackInfoVisible = false;
            TrackInfoHeight = 149.0;
        }

        /// <summary>
        /// The playing flag is set before the file is known to exist. When the download service
        /// reports it present, the audio service plays it; otherwise a download starts with
        /// StartTrack set, and OnTrackSatusChanged calls Play again on Loaded. The existence check
        /// blocks on its result.
        /// </summary>
        private void Play()
        {
            TrackIsPlaying = true;

            var trackInfo = ConvertToTrackInfo(CurrentTrack);
            if (_downloadService.TrackExist(trackInfo).Result == true)
            {
                _audioService.PlayAudio(CurrentTrack);
            }
            else
            {
                trackInfo.StartTrack = true;
                TrackLoadStart(trackInfo);
            }

        }

        /// <summary>
        /// Stop goes to StopAudio, while Pause below keeps the audio service's paused state; both
        /// clear the flag first.
        /// </summary>
        private void Stop()
        {
            TrackIsPlaying = false;

            _audioService.StopAudio();
        }

        private void Pause()
        {
            TrackIsPlaying = false;

            _audioService.Pause();
        }

        private void NextTrack()
        {
            _audioService.NextTrack();
        }

        private void PrevTrack()
        {
            _audioService.PrevTrack();
        }

        /// <summary>
        /// Requests are ignored once the track's status is Loading or Loaded; StartTrack stays
        /// unset, so the track is not played when the download finishes.
        /// </summary>
        private void LoadTrack(EpubAudioTrack track)
        {
            if (track.Status == EpubTrackStatus.Loading || track.Status == EpubTrackStatus.Loaded)
                return;
            var trackInfo = ConvertToTrackInfo(track);
            TrackLoadStart(trackInfo);
        }

        private void LoadCurrentTrack()
        {
            LoadTrack(CurrentTrack);
        }

        private void TrackLoadStart(TrackInfo trackInfo)
        {
                _downloadService.DownloadTrack(trackInfo);
        }

        /// <summary>
        /// HideTrackInfo hides the panel and sets height 149, then the panel is shown again with
        /// the delete prompt at that height.
        /// </summary>
        private void ShowAudioDelete()
        {
            HideTrackInfo();
            TrackInfoVisible = true;
            CurrentTrackDeleteVisible = true;
        }
        /// <summary>
        /// Playback stops before the file is deleted; the task from DeleteCurrentTrack is not
        /// awaited, so this returns before the deletion finishes.
        /// </summary>
        private void AudioDelete()
        {
            Stop();
            DeleteCurrentTrack();
        }

        /// <summary>
        /// File deletion and the status reset run in a background task this method does not wait
        /// for; the prompt closes and the panel height goes to 0 after a fixed 200 ms delay.
        /// CurrentTrack is read when the task runs.
        /// </summary>
        private async Task DeleteCurrentTrack()
        {
            Task.Run(async () =>
            {
                string folder = GetTrackFilePath(CurrentTrack.Src);
                if (folder != null)
                {
                    var filePath = Path.Combine(folder);

                    await
                        _fileManager.DeleteFile(filePath);
                }
                CurrentTrackStatus = EpubTrackStatus.NotLoad;


                var track = EpubTracks.FirstOrDefault(x => x == CurrentTrack);
                if (track != null)
                {
                    track.Status = CurrentTrackStatus;
                }
            }
            );
            await Task.Delay(200);
            CurrentTrackDeleteVisible = false;
            HideTrackInfo();
            TrackInfoHeight = 0.0;
        }
        /// <summary>
        /// Leaving the delete prompt goes back to the expanded details at height 232.
        /// </summary>
        private void AudioDeleteBack()
        {
            CurrentTrackDeleteVisible = false;
            OpenTrackInfo();
        }


        #endregion

        /// <summary>
        /// Maps a source to a file under the book's bundle folder. Every "audio/" is removed, then
        /// names starting with a slash or backslash, containing a colon or having a ".." segment
        /// give null. "audio/ch1.mp3" gives BundlesStoragePath/Udid/ch1.mp3; "audio/../x.mp3" gives
        /// null. Reads _book.Udid.
        /// </summary>
        private string GetTrackFilePath(string src)
        {
            if (src == null)
                return null;
            var fileName = src.Replace("audio/", "");
            if (fileName.StartsWith("/") || fileName.StartsWith("\\") || fileName.Contains(":"))
                return null;
            if (fileName.Split('/', '\\').Any(segment => segment == ".."))
                return null;
            return $"{PathHelper.BundlesStoragePath}/{_book.Udid}/{fileName}";
        }

        /// <summary>
        /// The URL is OnlinePath with "/read/" turned into "/sources/", then "/data/" and the full
        /// source: a path ending /read/b1 with source audio/ch1.mp3 gives
        /// .../sources/b1/data/audio/ch1.mp3. FileName drops "audio/", which OnTrackSatusChanged
        /// matches back by suffix.
        /// </summary>
        private TrackInfo ConvertToTrackInfo(EpubAudioTrack track)
        {
            return new TrackInfo()
            {
                BookUdid = _book.Udid,
                DownloadUrl = _book.OnlinePath.Replace("/read/", "/sources/") + "/data/" + track.Src,
                FileName = track.Src.Replace("audio/", ""),
            };
        }



        /// <summary>
        /// Takes the first digit run in the box, so "p. 12" gives "12"; with no digits the target
        /// index is 0. The message carries a zero-based index, and a digit run beyond the int range
        /// makes int.Parse throw.
        /// </summary>
        private void CalnorexGoToPage()
        {
            var digits = Regex.Match(CalnorexPageNumString, @"\d+").Value;

            _busManager.Send(new CalnorexContentActionMessage()
            {
                Type = ContentActionType.ToPage,
                Value = GetCalnorexPageNum(digits).ToString()
            });
        }

        /// <summary>
        /// Converts one-based text to a zero-based index and rewrites the box with the normalised
        /// number: "12" gives 11 and "12", "0" gives 0 and "1", "007" gives 6 and "7". Empty input
        /// returns 0 and leaves the text as it was.
        /// </summary>
        private int GetCalnorexPageNum(string pageNum)
        {
            var result = 0;
            if (String.IsNullOrEmpty(pageNum)) return result;

            int num = int.Parse(pageNum);

            if (num < 1)
                result = 0;
            else
                result = num - 1;

            CalnorexPageNumString = (result + 1).ToString();

            return result;
        }

        private void CalnorexPageNext()
        {
            _busManager.Send(new CalnorexContentActionMessage()
            {
                Type = ContentActionType.NextPage
            });
        }

        private void CalnorexPagePrev()
        {
            _busManager.Send(new CalnorexContentActionMessage()
            {
                Type = ContentActionType.PrevPage
            });
        }

        /// <summary>
        /// Zoom and page commands are sent as CalnorexContentActionMessage to the page view, which
        /// applies them.
        /// </summary>
        private void CalnorexZoomIn()
        {
            // Each step adds 0.2, so 1 becomes 1.2 and then 1.4; ToString formats the factor with
            // the current culture's decimal separator.
            this.CalnorexPageZoom += 0.2;
            _busManager.Send(new CalnorexContentActionMessage()
            {
                Type = ContentActionType.Zoom,
                Value = CalnorexPageZoom.ToString()
            });
        }

        private void CalnorexZoomOut()
        {
            // Subtracts the same 0.2 step from the current factor before sending it.
            this.CalnorexPageZoom -= 0.2;
            _busManager.Send(new CalnorexContentActionMessage()
            {
                Type = ContentActionType.Zoom,
                Value = CalnorexPageZoom.ToString()
            });
        }

        private void CalnorexPageOrigSize()
        {
            this.CalnorexPageZoom = 1;
            _busManager.Send(new CalnorexContentActionMessage()
            {
                Type = ContentActionType.Zoom,
                Value = CalnorexPageZoom.ToString()
            });
        }

        private void CalnorexPageFit()
        {
            _busManager.Send(new CalnorexContentActionMessage()
            {
                Type = ContentActionType.Fit,
            });
        }

        /// <summary>
        /// Runs on the main thread because these flags are bound; clearing
        /// IsSwitchScreenModeButtonPressed broadcasts Normal mode, undoing the full-screen switch
        /// made in InitBook.
        /// </summary>
        private void ReaderCoreOnLoadComplete(object sender, EventArgs e)
        {
            _threadService.InvokeOnMainThread(() =>
            {
                IsOpenning = false;
                IsLoading = false;
                IsSwitchScreenModeButtonPressed = false;
            });
        }
        private void ReaderCoreOnCloseComplete(object sender, EventArgs eventArgs)
        {

        }


        /// <summary>
        /// The bound page is set on the main thread and only if the range check allows it, but
        /// bookmarks and notes are told right away on the thread that raised the event.
        /// </summary>
        private void ReaderCorePageNumber(object sender, int i)
        {
            _threadService.InvokeOnMainThread(() =>
            {
                this.PaperPageNumber = i;
            });
            _bookmarkService.ChangePageNumber(i);
            _notesService.ChangePageNumber(i);
        }


        /// <summary>
        /// The bookmark title defaults to "Закладка" and takes the table of contents text only when
        /// an entry's normalised DocRef equals the current one and that text is not empty. An empty
        /// reference also clears ChapterHref; without Bookmarks the default title is used.
        /// </summary>
        private void SetChapterHref(string currentDocref)
        {
            if (string.IsNullOrEmpty(currentDocref))
            {
                _bookmarkService.ChapterHref = null;
                _bookmarkService.Text = "Закладка";
                return;
            }

            _bookmarkService.ChapterHref = UriHelper.GetDocRef(currentDocref);
            var tov = Bookmarks?.TableOfContents?.FirstOrDefault(x => UriHelper.GetDocRef(x.DocRef) == UriHelper.GetDocRef(currentDocref) && !string.IsNullOrEmpty(x.DocRef) && !string.IsNullOrEmpty(currentDocref));
            if (tov != null)
            {
                _bookmarkService.Text = string.IsNullOrEmpty(tov.Text) ? "Закладка" : tov.Text;
            }
            else
            {
                _bookmarkService.Text = "Закладка";
            }
        }

        /// <summary>
        /// For page 42 the page view receives the script scrollToPrintPage(42); the navigation
        /// state then ends so page reports are accepted again.
        /// </summary>
        private void ReaderCoreGotoPaperPage(object sender, int i)
        {
            _busManager.Send(new PostScriptMessage
            {
                PostScript = string.Format($"scrollToPrintPage({i})")
            });
            FinishNavigation();
        }

        private void ReaderCoreOnCanGoBack(object sender, bool b)
        {
            // Runs on the main thread because the flag drives bound visibility;
            // ReaderCoreOnCanGoNext does the same for the other flag.
            _threadService.InvokeOnMainThread(() =>
            {
                this.MovePrevIsVisible = b;
            });
        }

        private void ReaderCoreOnCanGoNext(object sender, bool b)
        {
            _threadService.InvokeOnMainThread(() =>
            {
                this.MoveNextIsVisible = b;
            });
        }

        /// <summary>
        /// Hands three page commands to the toolbar so its buttons call into this view model; the
        /// fixed title stays until OnNavigateTo replaces it with the book title.
        /// </summary>
        private void InitToolbar()
        {
            ToolbarViewModel.Clear(ToolbarItems.ToolbarItemPosition.Left);
            this.ToolbarViewModel.IsReadingMode = false;

            this.ToolbarViewModel.IsAutorizationViewViewVisible = false;
            this.ToolbarViewModel.IsLogoVisible = false;
            this.ToolbarViewModel.IsTitleVisible = !DisplayMetric.IsSmallDisplay;
            ToolbarViewModel.IsDeviderVisible = false;
            ToolbarViewModel.NavigationButtonState = NavigationIconState.BackIcon;
            ToolbarViewModel.Title = "Портфель";

            ShowToolbarControlOverContent = true;

            IsAuthorizationAvailable = false;

            this.ToolbarViewModel.OpenMobileBookInfoCommand = OpenMobileBookInfoCommand;
            this.ToolbarViewModel.OpenBookSettingsCommand = OpenBookSettingsCommand;
            this.ToolbarViewModel.OpenBookSearchCommand = OpenBookSearchCommand;
        }

        public void MessageReceived(object message)
        {
            if (message is ScreenModeChangedMessage)
            {
                // Normal mode shows the toolbar controls and bottom bar and any other mode hides
                // both; this class itself sends this message from the
                // IsSwitchScreenModeButtonPressed setter.
                if ((message as ScreenModeChangedMessage).Mode == ScreenMode.Normal)
                {
                    this.ToolbarViewModel.IsToolbarControlVisible = true;
                    IsBottomBarVisible = true;
                }
                else
                {
                    ToolbarViewModel.IsToolbarControlVisible = false;
                    IsBottomBarVisible = false;
                }
                return;
            }

            if (message is TrackChangeMessage)
            {
                var msg = (message as TrackChangeMessage);

                // Tracks are matched by source; an unknown track is ignored, a known one becomes
                // current and plays.
                var track = EpubTracks.FirstOrDefault(x => x.Src == msg.Track.Src);

                if (track != null)
                {
                    SetTrack(track);
                    Play();
                }
            }
            else if (message is TrackPlayStatusMessage)
            {
                var msg = (message as TrackPlayStatusMessage);

                // Paused and Stopped clear the flag; any other status sets it.
                if (msg.Status == PlayStatus.Paused || msg.Status == PlayStatus.Stopped)
                {
                    TrackIsPlaying = false;
                }
                else
                {
                    TrackIsPlaying = true;
                }
            }
            else if (message is CalnorexContentActionMessage)
            {
                var msg = (message as CalnorexContentActionMessage);

                // PageChange carries a zero-based index shown one-based, so "4" becomes "5"; other
                // action types, including those this class sends, are ignored here.
                if (msg.Type == ContentActionType.PageChange)
                {

                    var current = int.Parse(msg.Value);
                    CalnorexPageNumString = (current + 1).ToString();

                }
            }
            else if (message is BookmarksOrNotesMessage)
            {
                var msg = (message as BookmarksOrNotesMessage);
                // Open replays stored bookmarks and notes back to the page. Empty stored values
                // are not sent.
                if (msg.Method == BookmarksOrNotesMethod.Open)
                {
                    // Open replays the stored text back as Set messages, one per type that is not
                    // empty.
                    var set = _appSettings.Settings;
                    if (set != null)
                    {
                        if (!string.IsNullOrEmpty(set.Bookmarks))
                        {
                            _busManager.Send(new BookmarksOrNotesMessage() { Type = BookmarksOrNotesType.Bookmarks, Method = BookmarksOrNotesMethod.Set, Message = set.Bookmarks });
                        }

                        if (!string.IsNullOrEmpty(set.Notes))
                        {
                            _busManager.Send(new BookmarksOrNotesMessage() { Type = BookmarksOrNotesType.Notes, Method = BookmarksOrNotesMethod.Set, Message = set.Notes });
                        }
                    }

                }
                else if (msg.Method == BookmarksOrNotesMethod.Save)
                {
                    // Save keeps the latest text per type in app settings and writes the settings
                    // at once.
                    if (msg.Type == BookmarksOrNotesType.Bookmarks)
                    {
                        _appSettings.Settings.Bookmarks = msg.Message;
                        _appSettings.SaveSettings();
                    }
                    else if (msg.Type == BookmarksOrNotesType.Notes)
                    {
                        _appSettings.Settings.Notes = msg.Message;
                        _appSettings.SaveSettings();
                    }
                }
            }
        }

        public void UpdatePageInUI(int page, bool fromWebView = false)
        {
            // fromWebView defaults to false, matching UpdateUICommand; web-view callers pass true
            // to update the core as well.
            UpdateUIHandler(page, fromWebView);
        }

        public void TryNavigateToUrl(string url)
        {
            NavigationToUrl(url);
        }

        public void GoToPage(int page)
        {
            GoToPaperPageHandler(page);
        }

        private void StartNavigation()
        {
            IsContentLoaded = false;
        }

        /// <summary>
        /// Called from ClearViewModelValues, ReaderCoreGotoPaperPage and for external links in
        /// ReaderCoreOnUrlChanged to end the not-loaded state.
        /// </summary>
        public void FinishNavigation()
        {
            IsContentLoaded = true;
        }


        /// <summary>
        /// Set from the OpenBookInfo in OnNavigateTo and cleared at the end of OnNavigateFrom; null
        /// when the page was opened with a path.
        /// </summary>
        private OpenBookInfo _book;
        private bool _isBottomBarVisible = true;
        private bool _isFullScreenButtonVisible = true;
        private bool _isSwitchScreenModeButtonPressed;

        /// <summary>
        /// Shown only when pages are known and the stored flag is set; with a book open, its
        /// ToolbarDisabled hides it too. ToolbarDisabled is a bool, so the null check is true
        /// exactly when _book is set. The setter announces the stored flag, while TotalPagesCount
        /// re-announces the computed value.
        /// </summary>
        public bool IsBottomBarVisible
        {
            get
            {
                if (_book?.ToolbarDisabled != null)
                    return TotalPagesCount != 0 && _isBottomBarVisible && !_book.ToolbarDisabled;
                return TotalPagesCount != 0 && _isBottomBarVisible;
            }
            set
            {
                if (_isBottomBarVisible == value)
                    return;
                _isBottomBarVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Follows the same rules as IsBottomBarVisible, with its own stored flag.
        /// </summary>
        public bool IsFullScreenButtonVisible
        {
            get
            {
                if (_book?.ToolbarDisabled != null)
                    return TotalPagesCount != 0 && _isFullScreenButtonVisible && !_book.ToolbarDisabled;
                return TotalPagesCount != 0 && _isFullScreenButtonVisible;
            }
            set
            {
                if (_isFullScreenButtonVisible == value)
                    return;
                _isFullScreenButtonVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsSwitchScreenModeButtonPressed
        {
            // Reads false while TotalPagesCount is 0 even when the stored flag is true; each real
            // change broadcasts ScreenModeChangedMessage, true as FullScreen and false as Normal.
            get { return TotalPagesCount != 0 && _isSwitchScreenModeButtonPressed; }
            set
            {
                if (_isSwitchScreenModeButtonPressed == value)
                    return;
                _isSwitchScreenModeButtonPressed = value;
                OnPropertyChanged();
                _busManager.Send(new ScreenModeChangedMessage() { Mode = (value == true) ? ScreenMode.FullScreen : ScreenMode.Normal });
            }
        }

        public bool IsMultiPageModeEnabled
        {
            get { return _isMultiPageModeEnabled; }
            set
            {
                if (_isMultiPageModeEnabled == value)
                    return;
                _isMultiPageModeEnabled = value;
                OnPropertyChanged();
            }
        }

        private void ToolbarSettingsHandler()
        {
        }

        private void ToolbarSearchHandler()
        {
        }

        private void ToolbarNotesHandler()
        {
        }

        private void ToolbarBookmarksHandler()
        {
        }

        private void ToolbarCalculatorHandler()
        {
        }

        private void ToolbarTableOfContentsHandler()
        {
        }

        private void OpenMobileBookInfoHandler()
        {
            ExtendedPageInfo info = new ExtendedPageInfo();
            info.BookmarkItems = Bookmarks.Items;
            info.NoteItems = Notes.Items;
            info.PageName = _book.Title;
            info.ReaderPageViewModel = this;
        }
        private void OpenBookSettings()
        {
            // Toggles the settings panel; ClearViewModelValues closes it when the page is left.
            IsMobileSettingsVisible = !IsMobileSettingsVisible;
        }
        private void OpenBookSearch()
        {
            ExtendedPageInfo info = new ExtendedPageInfo();
            info.PageName = "";
            info.ReaderPageViewModel = this;
        }
        public void TryGoPrev()
        {
            // Guarded by the visibility the core last reported through CanGoBack; TryGoNext below
            // uses CanGoNext the same way.
            if (MovePrevIsVisible)
                _readerCore.LoadPrevDocRef();
        }
        public void TryGoNext()
        {
            if (MoveNextIsVisible)
                _readerCore.LoadNextDocRef();
        }
    }
}
