/*
 * Shows one book and offers reading, downloading or deleting it. Each navigation with a BookEntity
 * builds a fresh BookItemViewModel from the injected services, loads the entity into it, and
 * listens to its property changes. Those changes re-raise IsDownloadPossible and IsDeletePossible,
 * so the offered actions follow the item's download state. The two commands hold no state of their
 * own; they forward to whichever item the latest navigation created. The toolbar is set up after
 * Book, so it takes the book's title.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Page about one book: description, cover and authors, with reading or downloading it and
    /// deleting the download. The actions go through a book item, as in the school bag list.
    /// </summary>
    public class BookInfoPageViewModel : BasePageViewModel
    {
        private readonly ISchoolBagService _schoolBagService;
        private readonly IDownloadService _downloadService;
        private readonly IRepository _repository;
        private readonly INetworkConnection _networkConnection;
        private readonly IEventBusManager _eventBusManager;
        private readonly IAppSettings _appSettings;

        private BookEntity _book;
        private BookItemViewModel _bookItem;

        public BookInfoPageViewModel(INavigationService navigationService, ISchoolBagService schoolBagService,
            IDownloadService downloadService, IRepository repository, INetworkConnection networkConnection,
            IEventBusManager eventBusManager, IAppSettings appSettings, IAnalytics analytics)
            : base(navigationService, analytics)
        {
            _schoolBagService = schoolBagService;
            _downloadService = downloadService;
            _repository = repository;
            _networkConnection = networkConnection;
            _eventBusManager = eventBusManager;
            _appSettings = appSettings;

            // Both commands are built once, but they read _bookItem only when run, so they always
            // act on the item made by the latest navigation.
            DownloadOrReadCommand = new ActionCommand(DownloadOrRead);
            DeleteCommand = new ActionCommand(Delete);
        }

        /// <summary>
        /// PageName stays empty until Book is set; InitToolbar copies it into the toolbar title, so
        /// Book has to be assigned before InitToolbar runs.
        /// </summary>
        public override string PageName => Book?.Title ?? "";

        public BookEntity Book
        {
            get { return _book; }
            set
            {
                if (Equals(_book, value))
                    return;

                _book = value;
                OnPropertyChanged();
            }
        }

        public ActionCommand DownloadOrReadCommand { get; }
        public ActionCommand DeleteCommand { get; }

        /// <summary>
        /// A downloaded book can be read; one that is not being downloaded can be fetched if it
        /// offers a download.
        /// </summary>
        public bool IsDownloadPossible => _bookItem != null &&
                                          (_bookItem.IsLoaded || _bookItem.IsNotLoaded && _bookItem.LoadIsVisible);

        /// <summary>
        /// Before the first navigation with a book there is no item, so delete is not offered.
        /// </summary>
        public bool IsDeletePossible => _bookItem != null && _bookItem.IsLoaded;

        /// <summary>
        /// The parameter is the book entity of the item the page was opened from.
        /// </summary>
        public override async Task OnNavigateTo(object objParam = null)
        {
            if (objParam is BookEntity book)
            {
                // Detaching from the old item stops a replaced item from raising this page's flags
                // after the page has moved on to another book.
                if (_bookItem != null)
                    _bookItem.PropertyChanged -= BookItemOnPropertyChanged;

                _bookItem = new BookItemViewModel(_schoolBagService, _downloadService, _repository,
                    _networkConnection, _navigationService, _eventBusManager, _appSettings);
                // The handler is attached only after UpdateBook, so state changes made during
                // UpdateBook are not heard through it.
                _bookItem.UpdateBook(book, Mode.Normal);
                _bookItem.PropertyChanged += BookItemOnPropertyChanged;

                Book = book;
                // The handler ignores both arguments, so passing null is enough to raise both
                // flags once for the state the new item starts in.
                BookItemOnPropertyChanged(this, null);
            }

            // The toolbar is set up on every navigation, even when the parameter is not a
            // BookEntity; in that case it keeps the previous book's title, or an empty one.
            InitToolbar();

            await base.OnNavigateTo(objParam);
        }

        /// <summary>
        /// The download state of the item decides which actions are offered.
        /// </summary>
        private void BookItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsDownloadPossible));
            OnPropertyChanged(nameof(IsDeletePossible));
        }

        private void DownloadOrRead()
        {
            // Nothing happens before a navigation has supplied a book entity.
            if (_bookItem == null)
                return;

            // A loaded item opens, and any other item gets the download command;
            // IsDownloadPossible is not checked here, so that check is left to the download
            // command itself.
            if (_bookItem.IsLoaded)
                _bookItem.OpenBookCommand.Execute(null);
            else
                _bookItem.DownloadBookCommand.Execute(null);
        }

        private void Delete()
        {
            // The null check makes delete do nothing before a book has been supplied.
            _bookItem?.DeleteBookCommand.Execute(null);
        }

        private void InitToolbar()
        {
            // Left-side toolbar items are removed and a back icon is shown in their place, with
            // the book title and no logo or sign-in view.
            ToolbarViewModel.Clear(ToolbarItems.ToolbarItemPosition.Left);
            ToolbarViewModel.IsAutorizationViewViewVisible = false;
            ToolbarViewModel.IsLogoVisible = false;
            ToolbarViewModel.IsTitleVisible = true;
            ToolbarViewModel.IsDeviderVisible = false;
            ToolbarViewModel.NavigationButtonState = NavigationIconState.BackIcon;
            ToolbarViewModel.Title = PageName;
            ShowToolbarControlOverContent = true;
            IsAuthorizationAvailable = false;
        }
    }
}
