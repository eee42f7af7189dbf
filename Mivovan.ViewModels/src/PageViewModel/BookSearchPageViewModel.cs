/*
 * Searches the server for books by a number the user types and shows the result in the shared demo
 * item list. SearchNumCommand trims the text, turns the waiter on, and runs the service's
 * LoadBookSearchItems on a thread-pool task, passing ShowSearchItems as the callback. Each
 * callback replaces the demo collection and works out the list visibility and the title from the
 * number of book items it holds. Connection and response errors are turned into notifications on
 * the event bus, and any other error is only logged. SearchClearCommand resets the text, the
 * collection and all display flags.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Exceptions;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Finds books by their number (nomenklatura) on the server and lists them the way the demo
    /// page lists demo books.
    /// </summary>
    public class BookSearchPageViewModel : BasePageViewModel
    {
        private readonly ISchoolBagService _schoolBagService;
        private readonly IAuthService _authService;
        private readonly ILogger _logger;
        private readonly IEventBusManager _eventBusManager;
        private readonly IDemoItemsViewModel _demoItemsViewModel;

        private string _searchText;
        private bool _isAutorized;
        private bool _waiterEnable;
        private string _titleState;
        private bool _bookListVisible;
        private bool _bookEmpyListVisible;

        public BookSearchPageViewModel(INavigationService navigationService, ISchoolBagService schoolBagService,
            IAuthService authService, ILogger logger, IEventBusManager eventBusManager,
            IDemoItemsViewModel demoItemsViewModel, IAnalytics analytics) : base(navigationService, analytics)
        {
            _schoolBagService = schoolBagService;
            _authService = authService;
            _logger = logger;
            _eventBusManager = eventBusManager;
            _demoItemsViewModel = demoItemsViewModel;

            // SearchNum is async void, so the command returns at once and the search finishes in
            // the background.
            SearchNumCommand = new ActionCommand(SearchNum);
            SearchClearCommand = new ActionCommand(SearchClear);
        }

        /// <summary>
        /// Also used as the toolbar title by InitToolbar.
        /// </summary>
        public override string PageName => "Поиск учебника";

        public IDemoItemsViewModel DemoItemsViewModel => _demoItemsViewModel;

        public ActionCommand SearchNumCommand { get; }
        public ActionCommand SearchClearCommand { get; }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // The comparison is ordinal, so text that differs only in case still counts as a
                // change.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;

                _searchText = value;
                OnPropertyChanged();
            }
        }

        public bool IsAutorized
        {
            get { return _isAutorized; }
            set
            {
                if (_isAutorized == value)
                    return;

                _isAutorized = value;
                OnPropertyChanged();
            }
        }

        public bool WaiterEnable
        {
            get { return _waiterEnable; }
            set
            {
                if (_waiterEnable == value)
                    return;

                _waiterEnable = value;
                OnPropertyChanged();
            }
        }

        public string TitleState
        {
            get { return _titleState; }
            set
            {
                // Unlike SearchText, the title ignores case, so a new title that differs only in
                // case raises no change.
                if (string.Equals(_titleState, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _titleState = value;
                OnPropertyChanged();
            }
        }

        public bool BookListVisible
        {
            get { return _bookListVisible; }
            set
            {
                if (_bookListVisible == value)
                    return;

                _bookListVisible = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        public override async Task OnNavigateTo(object objParam = null)
        {
            // Authorization is read again on each navigation, not watched while the page is shown.
            IsAutorized = _authService.IsAuthorize;
            InitToolbar();

            await base.OnNavigateTo(objParam);
        }

        /// <summary>
        /// Reached from the debug settings, so the toolbar offers the way back.
        /// </summary>
        private void InitToolbar()
        {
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

        private async void SearchNum()
        {
            // Empty or whitespace-only text starts no search, and the waiter stays off.
            if (string.IsNullOrWhiteSpace(SearchText))
                return;

            WaiterEnable = true;
            // Surrounding spaces are dropped, for example "  123 " is sent as "123".
            var nomenklatura = SearchText.Trim();

            // Loaded off the UI thread like the demo shelf; failures become notifications.
            await Task.Run(async () =>
            {
                try
                {
                    // ShowSearchItems may be called more than once per search: first with the
                    // stored shelf, then with the server result.
                    await _schoolBagService.LoadBookSearchItems(ShowSearchItems, nomenklatura);
                }
                catch (LoseConnectionException ex)
                {
                    // The exception's message is shown to the user as is.
                    SendNotificationMessage(ex.Message);
                }
                catch (BagCollectionResponseException ex)
                {
                    SendNotificationMessage(ex.Message);
                }
                catch (Exception ex)
                {
                    // Any other failure is only logged at debug level, so the user sees the waiter
                    // stop and no message.
                    _logger.Debug(ex);
                }
            });

            // Every exception inside the task is caught, so the waiter is always turned off once
            // the search ends.
            WaiterEnable = false;
        }

        private void SearchClear()
        {
            SearchText = "";
            // An empty list clears the shared demo collection, so the results of the last search
            // are removed from view.
            _demoItemsViewModel.UpdateCollection(new System.Collections.Generic.List<Core.Services.DataBase.@interface.IEntity>());
            TitleState = string.Empty;
            BookListVisible = false;
            BookEmpyListVisible = false;
        }

        /// <summary>
        /// Callback of the search: first with the stored shelf, then with the server's result.
        /// </summary>
        private void ShowSearchItems(LoadSchoolBagItemsCallbackModel callback)
        {
            // Each callback replaces the whole collection rather than adding to it.
            _demoItemsViewModel.UpdateCollection(callback.SchoolBagItems);

            // Only BookItemViewModel entries are counted, so items of any other kind change
            // neither the title nor the visibility; for example, 3 books give a title ending in
            // "(3)".
            var count = DemoItemsViewModel.DemoItemViewModels.OfType<BookItemViewModel>().Count();
            BookListVisible = count > 0;
            TitleState = count > 0 ? $"Учебники ({count})" : string.Empty;

            // The empty-result notice is set only from the server's answer, so an empty stored
            // shelf in the first callback does not show it. If the server call fails, the notice
            // keeps its earlier value.
            if (callback.fromServer)
                BookEmpyListVisible = count == 0;
        }

        private void SendNotificationMessage(string message)
        {
            // Notifications reach the user through the event bus, not through this page.
            _eventBusManager.Send(new ShowNotificationMessage
            {
                NotificationMessage = message
            });
        }
    }
}
