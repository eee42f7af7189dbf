/*
 * Drives a page that lists demo school-bag items. On arrival it sets up the toolbar, turns on a
 * busy indicator and loads items on a background task, then turns the outcome into four visibility
 * flags plus title and load-state text. Loading goes through LoadDemoBag, which hands
 * ShowDemoItems to the school-bag service as a callback. The list and flags can therefore be set
 * first by the callback, whenever the service invokes it, and then again by LoadDemoBag once the
 * service call returns. Connection and bag-response failures become notifications on the event
 * bus. Leaving the page resets the flags and texts, so the next visit starts from a visible list
 * with no error.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Exceptions;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.DataBase.@interface;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.ViewModels.PageViewModel.PageViewModelAttributes;
using Mivovan.ViewModels.PageViewModel.ToolbarItems;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using System.Linq;
using Mivovan.Core.Services.Helper;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Only the presence of OwnNavigationStackAttribute matters, since the attribute class declares
    /// no members.
    /// </summary>
    [OwnNavigationStack]
    public class DemoPageViewModel : UserActionBaseViewModel, IEventBusSubscriber
    {
        private readonly ISchoolBagService _schoolBagService;
        private readonly IDownloadService _downloadService;
        private readonly ILogger _logger;
        private readonly IEventBusManager _eventBusManager;
        private readonly INetworkConnection _networkConnection;
        private readonly INetworkService _networkService;
        private readonly IAppSettings _appSettings;
        private readonly IDemoItemsViewModel _demoItemsViewModel;

        public bool WaiterEnable
        {
            get { return _waiterEnable; }
            set
            {
                if (_waiterEnable == value)
                    return;
             
                _waiterEnable = value;
                OnPropertyChanged(nameof(WaiterEnable));
            }
        }

        public IDemoItemsViewModel DemoItemsViewModel => _demoItemsViewModel;

        /// <summary>
        /// _waiterEnable backs WaiterEnable. It is raised when navigation starts and dropped either
        /// inside ShowDemoItems or at the end of LoadDemoBag.
        /// </summary>
        private bool _waiterEnable;
        /// <summary>
        /// _demoItemsLoaded is cleared on each OnNavigateTo and set only when ShowDemoItems
        /// receives a callback marked fromServer.
        /// </summary>
        private bool _demoItemsLoaded;
        private bool _bookListVisible;
        private bool _bookEmpyListVisible;
        private bool _isErrorViewVisible;
        private string _titleState;
        private string _loadState;

        public bool BookListVisible
        {
            get { return _bookListVisible; }
            set
            {
                if (_bookListVisible == value)
                    return;

                _bookListVisible = value;
                OnPropertyChanged(nameof(BookListVisible));
            }
        }
        public bool BookEmpyListVisible
        {
            get { return _bookEmpyListVisible; }
            set
            {
                if (_bookEmpyListVisible == value)
                    return;

                _bookEmpyListVisible = value;
                OnPropertyChanged(nameof(BookEmpyListVisible));
            }
        }
        public bool IsErrorViewVisible
        {
            get { return _isErrorViewVisible; }
            set
            {
                if (_isErrorViewVisible == value)
                    return;

                _isErrorViewVisible = value;
                OnPropertyChanged(nameof(IsErrorViewVisible));
            }
        }

        public string TitleState
        {
            get { return _titleState; }
            set
            {
                // The comparison ignores case, so a new title that differs only in letter case
                // keeps the old text and raises no notification; LoadState behaves the same way.
                if (string.Equals(_titleState, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _titleState = value;
                OnPropertyChanged(nameof(TitleState));
            }
        }

        public string LoadState
        {
            get { return _loadState; }
            set
            {
                if (string.Equals(_loadState, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _loadState = value;
                OnPropertyChanged(nameof(LoadState));
            }
        }

        public DemoPageViewModel(INavigationService navigationService, ISchoolBagService schoolBagService, IDownloadService downloadService,
            ILogger logger, INetworkConnection networkConnection, INetworkService networkService, IAuthService authService,
            IAppConst appConst, IEventBusManager eventBusManager, IDemoItemsViewModel demoItemsViewModel, 
            IAppSettings appSettings, IAnalytics analytics) : base(navigationService, authService, appConst, analytics)
        {
            _demoItemsViewModel = demoItemsViewModel;
            _schoolBagService = schoolBagService;
            _downloadService = downloadService;
            _logger = logger;
            _eventBusManager = eventBusManager;
            _networkConnection = networkConnection;
            _networkService = networkService;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Analytics is logged before the try block, so the visit is recorded even when toolbar
        /// setup or navigation throws. Any exception raised inside the block is logged and not
        /// rethrown.
        /// </summary>
        public override async Task OnNavigateTo(object objParam = null)
        {
            _analytics.LogEvent("open_demo", null);

            WaiterEnable = true;
            try
            {
                InitToolbar();

                await base.OnNavigateTo(objParam);

                // Reset before loading, so the flag reflects only callbacks from this visit.
                _demoItemsLoaded = false;

                // UpdateBagItems catches its own exceptions, so this await normally completes even
                // when loading fails.
                await UpdateBagItems();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// The visibility reset runs only after the base call succeeds. If base.OnNavigateFrom
        /// throws, the flags and texts keep their current values and only the error is logged.
        /// </summary>
        public override async Task OnNavigateFrom()
        {
            try
            {
                await base.OnNavigateFrom();

                BookListVisible = true;
                BookEmpyListVisible = false;
                IsErrorViewVisible = false;
                TitleState = string.Empty;
                LoadState = string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Shows the error view in place of the empty-list view and leaves BookListVisible to the
        /// caller.
        /// </summary>
        private void ShowConnectionFaildError()
        {
            IsErrorViewVisible = true;
            BookEmpyListVisible = false;
        }

        /// <summary>
        /// Satisfies IEventBusSubscriber; any message delivered here is ignored.
        /// </summary>
        public void MessageReceived(object message)
        {
        }

        public override string PageName => "Демоверсии";

        /// <summary>
        /// Configures the shared toolbar on each navigation to this page. Left items are removed,
        /// the logo and title are shown with PageName as the title, and the authorization and
        /// centre views are hidden. The navigation icon becomes the menu icon, the divider appears
        /// only on displays that are not small, and authorization is switched off for this page.
        /// </summary>
        private void InitToolbar()
        {
            ToolbarViewModel.Clear(ToolbarItemPosition.Left);
            ToolbarViewModel.IsLogoVisible = true;
            ToolbarViewModel.IsAutorizationViewViewVisible = false;
            ToolbarViewModel.NavigationButtonState = NavigationIconState.Menu;
            ToolbarViewModel.IsTitleVisible = true;
            ToolbarViewModel.Title = PageName;
            ToolbarViewModel.IsCenterViewVisible = false;
            ToolbarViewModel.IsDeviderVisible = !DisplayMetric.IsSmallDisplay;

            IsAuthorizationAvailable = false;
        }

        /// <summary>
        /// Awaits the service load with ShowDemoItems as the callback, then settles the final view
        /// state from whatever DemoItemViewModels holds at that point. Only LoseConnectionException
        /// and BagCollectionResponseException are caught here and shown as notifications. Any other
        /// exception skips the state logic and the WaiterEnable reset and propagates to
        /// UpdateBagItems.
        /// </summary>
        private async Task LoadDemoBag()
        {
            try
            {
                await _schoolBagService.LoadDemoItems(ShowDemoItems);
            }
            catch (LoseConnectionException ex)
            {             
                SendNotificationMessage(ex.Message);
            }
            catch (BagCollectionResponseException ex)
            {               
                SendNotificationMessage(ex.Message);
            }

            if (DemoItemsViewModel.DemoItemViewModels != null)
            {
                // Counts only BookItemViewModel entries. With three books and one other item the
                // title becomes Учебники (3), and LoadState copies it.
                var count = DemoItemsViewModel.DemoItemViewModels.OfType<BookItemViewModel>().Count();

                if (DemoItemsViewModel.DemoItemViewModels.Any() &&
                    count > 0)
                {
                    TitleState = $"Учебники ({count})";
                    LoadState = TitleState;
                    BookListVisible = true;
                    IsErrorViewVisible = false;
                    BookEmpyListVisible = false;
                }
                else
                {
                    // Reached when the collection is empty or holds no BookItemViewModel. An empty
                    // collection while offline shows only the error view, and an empty collection
                    // while online shows the empty-list view. A non-empty collection without books
                    // keeps the list visible, hides both other views and blanks the titles.
                    var isEmpty = !DemoItemsViewModel.DemoItemViewModels.Any();
                    var noConnection = isEmpty && !_networkConnection.CheckNetworkConnection();
                    IsErrorViewVisible = noConnection;
                    BookEmpyListVisible = isEmpty && !noConnection;
                    BookListVisible = !isEmpty;
                    TitleState = string.Empty;
                    LoadState = string.Empty;
                }
            }
            else
            {
                // This branch runs only when DemoItemViewModels is null, so it is treated as an
                // empty collection.
                TitleState = "Учебники";
                LoadState = string.Empty;

                if (DemoItemsViewModel.DemoItemViewModels?.Any() == true)
                {
                    BookListVisible = true;
                    BookEmpyListVisible = false;
                    IsErrorViewVisible = false;
                }
                else
                {
                    if (!_networkConnection.CheckNetworkConnection())
                    {
                        ShowConnectionFaildError();
                    }

                    BookEmpyListVisible = true;
                    BookListVisible = false;
                }
            }

            // Cleared whether items were found or not, which also stops a busy indicator that
            // ShowDemoItems left running.
            WaiterEnable = false;
        }

        /// <summary>
        /// Callback passed to LoadDemoItems. It replaces the item collection with
        /// callback.SchoolBagItems, then shows the list when anything is present and the error view
        /// otherwise.
        /// </summary>
        public void ShowDemoItems(LoadSchoolBagItemsCallbackModel callback)
        {
            var entities = callback.SchoolBagItems;
            
            if (callback.fromServer)
            {
                _demoItemsLoaded = true;
            }

            _demoItemsViewModel.UpdateCollection(entities);

            // Read after UpdateCollection, so this reflects the view models just built from the
            // entities.
            bool result = DemoItemsViewModel.DemoItemViewModels.Any();

            BookListVisible = result;
            IsErrorViewVisible = !result;

            // With no items while offline, the waiter stops and the connection error shows.
            // Online, only a server result stops the waiter and sets the empty-list view, to true
            // because fromServer is true on that branch. A non-server empty result leaves the
            // waiter running until LoadDemoBag finishes.
            if (!result)
            {
                if (!_networkConnection.CheckNetworkConnection())
                {
                    WaiterEnable = false;
                    ShowConnectionFaildError();
                }
                else
                {
                    if (callback.fromServer)
                    {
                        WaiterEnable = false;
                        BookEmpyListVisible = callback.fromServer;
                    }
                }
            }
            else
            {
                WaiterEnable = false;
            }
        }
        
        /// <summary>
        /// Routes the text through the event bus as a ShowNotificationMessage; this class does not
        /// display it itself.
        /// </summary>
        private void SendNotificationMessage(string message)
        {
            _eventBusManager.Send(new ShowNotificationMessage
            {
                NotificationMessage = message
            });
        }

        /// <summary>
        /// Runs LoadDemoBag on a thread-pool task, so the state setters and the callback run off
        /// the caller's thread. A WebException or any other exception is only logged at debug level
        /// and never reaches OnNavigateTo.
        /// </summary>
        private async Task UpdateBagItems()
        {
            await Task.Run(async() =>
            {
                try
                {
                    await LoadDemoBag();
                }
                catch (System.Net.WebException w)
                {
                    _logger.Debug(w);
                }
                catch (Exception exception)
                {
                    _logger.Debug(exception);
                }
            });

            
        }
        
    }
}
