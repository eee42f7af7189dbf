/*
 * Drives the schoolbag page: it lists the user's bag items, filters them by search text, offers
 * bulk download confirmation and shows the certificate count. OnNavigateTo attaches handlers for
 * auth changes, the error view's reload button, school bag service download and low-space events,
 * and three event-bus message types, then starts a load. OnNavigateFrom detaches the same handlers
 * and resets the page flags. Loading goes UpdateSchoolBagItems → SearchBookLocal →
 * ISchoolBagService.LoadSchoolBagItems, which calls back into ShowSchoolBagItems to fill the
 * shared items view model. _schoolBagItemsLoaded and _searchText are shared state read by these
 * steps to choose a refresh and a filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Tools;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Exceptions;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.DataBase.@interface;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.ViewModels.PageViewModel.PageViewModelAttributes;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Mivovan.Core.Services.DownloadService;

namespace Mivovan.ViewModels.PageViewModel
{
    [OwnNavigationStack]
    public class SchoolbagPageViewModel : UserActionBaseViewModel, IEventBusSubscriber
    {
        /// <summary>
        /// Services injected once through the constructor; _appConst is also handed to the base
        /// class, which supplies _navigationService, _authService and _analytics.
        /// </summary>
        private readonly ISchoolBagService _schoolBagService;
        private readonly IDownloadService _downloadService;
        private readonly ILogger _logger;
        private readonly IEventBusManager _eventBusManager;
        private readonly INetworkConnection _networkConnection;
        private readonly INetworkService _networkService;
        private readonly IAppSettings _appSettings;
        private readonly IAppConst _appConst;
        private readonly ISchoolBagItemsViewModel _schoolBagItemsViewModel;

        /// <summary>
        /// Current filter passed to LoadSchoolBagItems; null or empty means the whole bag. Any
        /// non-empty value also keeps both download-all buttons hidden and skips the download
        /// status check in ShowSchoolBagItems.
        /// </summary>
        private string _searchText;
        /// <summary>
        /// Set to true when a callback reports fromServer; UpdateSchoolBagItems passes its negation
        /// as the refresh flag, so while it is false the next load asks for a refresh. Cleared on
        /// navigation-to and on auth change; a SchoolBagToUpdateMessage sets it to the inverse of
        /// IsRefresh.
        /// </summary>
        private bool _schoolBagItemsLoaded;
        private ErrorViewControlViewModel _errorViewControlViewModel;
        /// <summary>
        /// Cancelled and replaced at the start of every SearchBookLocal call, so a load still
        /// running from an earlier request sees cancellation and only the newest one keeps its
        /// token; the initial instance gives the first Cancel call something to act on.
        /// </summary>
        private CancellationTokenSource _searchTaskToken = new CancellationTokenSource();

        /// <summary>
        /// Raised only through OnSchoolBagItemsChanged.
        /// </summary>
        public event EventHandler<IList<IEntity>> SchoolBagItemsChanged;

        /// <summary>
        /// Also used as the toolbar title in InitToolbar.
        /// </summary>
        public override string PageName { get; } = "Портфель";

        #region privates
        private bool _allDownloadButtonVisible;
        private bool _stopAllDownloadButtonVisible;
        private ActionCommand _downloadAllCommand;
        private ActionCommand _stopDownloadAllCommand;
        private ActionCommand _resetButtonCommand;
        private ActionCommand _goShowcaseCommand;
        private ActionCommand _searchNumCommand;
        private ActionCommand _searchClearCommand;
        private bool _bookListVisible;
        private bool _bookEmpyListVisible;
        private bool _isErrorViewVisible;
        private bool _isAutorized;
        private string _titleState = "";
        private string _loadState = "";
        private int _certCount;
        private bool _isListViewVertical;
        private bool _searchBlockVisible;
        private bool _waiterEnable;
        private bool _emptySearchVisibility;
        #endregion privates

        public SchoolbagPageViewModel(INavigationService navigationService,
                                      ISchoolBagService schoolBagService,
                                      IDownloadService downloadService,
                                      ILogger logger,
                                      INetworkConnection networkConnection,
                                      INetworkService networkService,
                                      IAuthService authService,
                                      IAppConst appConst,
                                      IEventBusManager eventBusManager,
                                      ISchoolBagItemsViewModel schoolBagItemsViewModel,
                                      IAppSettings appSettings,
                                      IAnalytics analytics) : base(navigationService, authService, appConst, analytics)
        {
            _schoolBagItemsViewModel = schoolBagItemsViewModel;
            _schoolBagService = schoolBagService;
            _downloadService = downloadService;
            _logger = logger;
            _eventBusManager = eventBusManager;
            _networkConnection = networkConnection;
            _networkService = networkService;
            _appSettings = appSettings;
            _appConst = appConst;
            _errorViewControlViewModel = new ErrorViewControlViewModel();

            // Each command wraps a method of this class; the command setters below raise a change
            // notification only when a different instance is assigned.
            DownloadAllCommand = new ActionCommand(DownloadAll);
            StopDownloadAllCommand = new ActionCommand(StopDownloadAll);
            ResetButtonCommand = new ActionCommand(Reset);
            GoShowcaseCommand = new ActionCommand(GoShowcase);
            SearchNumCommand = new ActionCommand(SearchNum);
            SearchClearCommand = new ActionCommand(SearchClear);
        }

        /// <summary>
        /// Both buttons are hidden first, then Stop-all is shown only when the list has items and
        /// no search text is active, so a filtered view never shows either button.
        /// </summary>
        private void SchoolBagServiceOnStartDownloading(object sender, EventArgs eventArgs)
        {
            AllDownloadButtonVisible = false;
            StopAllDownloadButtonVisible = false;

            if (SchoolBagItemsViewModel.SchoolBagItemViewModels.Any() && string.IsNullOrEmpty(_searchText))
            {
                StopAllDownloadButtonVisible = true;
            }
        }

        /// <summary>
        /// Mirror of the start handler: Download-all returns only for a non-empty, unfiltered list.
        /// </summary>
        private void SchoolBagServiceOnStopDownloading(object sender, EventArgs eventArgs)
        {
            AllDownloadButtonVisible = false;
            StopAllDownloadButtonVisible = false;
            
            if (SchoolBagItemsViewModel.SchoolBagItemViewModels.Any() && string.IsNullOrEmpty(_searchText))
            {
                AllDownloadButtonVisible = true;
            }
        }

        /// <summary>
        /// Bound by the error view shown when the bag cannot be loaded.
        /// </summary>
        public ErrorViewControlViewModel ErrorViewControlViewModel => _errorViewControlViewModel;

        /// <summary>
        /// Like the other flag setters in this class, it raises PropertyChanged only when the value
        /// actually changes, so the repeated assignments in the load paths cause no extra UI
        /// updates.
        /// </summary>
        public bool AllDownloadButtonVisible
        {
            get { return _allDownloadButtonVisible; }
            set
            {
                if (_allDownloadButtonVisible == value) return;

                _allDownloadButtonVisible = value;
                OnPropertyChanged("AllDownloadButtonVisible");
            }
        }

        public bool StopAllDownloadButtonVisible
        {
            get { return _stopAllDownloadButtonVisible; }
            set
            {
                if (_stopAllDownloadButtonVisible == value) return;

                _stopAllDownloadButtonVisible = value;
                OnPropertyChanged("StopAllDownloadButtonVisible");
            }
        }
        public ActionCommand DownloadAllCommand
        {
            get { return _downloadAllCommand; }
            set
            {
                if (Equals(_downloadAllCommand, value))
                {
                    return;
                }
                _downloadAllCommand = value;
                OnPropertyChanged("DownloadAllCommand");
            }
        }

        public ActionCommand StopDownloadAllCommand
        {
            get { return _stopDownloadAllCommand; }
            set
            {
                if (Equals(_stopDownloadAllCommand, value))
                {
                    return;
                }
                _stopDownloadAllCommand = value;
                OnPropertyChanged("StopDownloadAllCommand");
            }
        }

        public ActionCommand ResetButtonCommand
        {
            get { return _resetButtonCommand; }
            set
            {
                if (Equals(_resetButtonCommand, value))
                {
                    return;
                }
                _resetButtonCommand = value;
                OnPropertyChanged("ResetButtonCommand");
            }
        }

        public ActionCommand GoShowcaseCommand
        {
            get { return _goShowcaseCommand; }
            set
            {
                if (Equals(_goShowcaseCommand, value))
                {
                    return;
                }

                _goShowcaseCommand = value;
                OnPropertyChanged("GoShowcaseCommand");
            }
        }

        public ActionCommand SearchNumCommand
        {
            get { return _searchNumCommand; }
            set
            {
                if (Equals(_searchNumCommand, value))
                {
                    return;
                }

                _searchNumCommand = value;
                OnPropertyChanged("SearchNumCommand");
            }
        }

        public ActionCommand SearchClearCommand
        {
            get { return _searchClearCommand; }
            set
            {
                if (Equals(_searchClearCommand, value))
                {
                    return;
                }

                _searchClearCommand = value;
                OnPropertyChanged("SearchClearCommand");
            }
        }

        /// <summary>
        /// Fixed at false; there is no setter and no change notification for it.
        /// </summary>
        public bool GoToShopEnabled
        {
            get { return false; }
        }

        public bool BookListVisible
        {
            get { return _bookListVisible; }
            set
            {
                if (_bookListVisible == value) return;
                _bookListVisible = value;
                OnPropertyChanged("BookListVisible");
            }
        }

        public bool BookEmpyListVisible
        {
            get { return _bookEmpyListVisible; }
            set
            {
                if (_bookEmpyListVisible == value) return;
                _bookEmpyListVisible = value;
                OnPropertyChanged("BookEmpyListVisible");
            }
        }

        public bool IsErrorViewVisible
        {
            get { return _isErrorViewVisible; }
            set
            {
                if (_isErrorViewVisible == value) return;
                _isErrorViewVisible = value;
                OnPropertyChanged("IsErrorViewVisible");
            }
        }

        /// <summary>
        /// Also notifies CertificatesVisibility, whose getter depends on this flag.
        /// </summary>
        public bool IsAutorized
        {
            get { return _isAutorized; }
            set
            {
                if (_isAutorized == value) return;
                _isAutorized = value;
                OnPropertyChanged("CertificatesVisibility");
                OnPropertyChanged("IsAutorized");
            }
        }

        public string RegTitle { get { return BookUtilities.RegTitle; } }
        public string RegText { get { return BookUtilities.RegText; } }

        public string TitleState
        {
            get { return _titleState; }
            set
            {
                if (_titleState != value)
                {
                    _titleState = value;
                    OnPropertyChanged("TitleState");
                }
            }
        }

        public string LoadState
        {
            get { return _loadState; }
            set
            {
                // Ordinal comparison, so only an exact character match suppresses the
                // notification.
                if (String.Equals(_loadState, value, StringComparison.Ordinal)) return;

                _loadState = value;
                OnPropertyChanged("LoadState");
            }
        }

        /// <summary>
        /// Computed with no backing field; IsAutorized and CertCount raise its notification.
        /// Example: authorized with CertCount 0 gives false, authorized with 2 gives true.
        /// </summary>
        public bool CertificatesVisibility
        {
            get { return IsAutorized && CertCount > 0; }
        }

        /// <summary>
        /// Raises notifications for the two computed properties that read it, so their bindings
        /// refresh together with the count.
        /// </summary>
        public int CertCount
        {
            get { return _certCount; }
            set
            {
                if (_certCount == value) return;

                _certCount = value;
                OnPropertyChanged("CertificatesVisibility");
                OnPropertyChanged("CertificatesText");
                OnPropertyChanged("CertCount");
            }
        }

        public string CertificatesText
        {
            // Prefix plus a count phrase whose word form PluralisationHelper chooses for
            // CertCount; recomputed on every CertCount change because that setter notifies this
            // name.
            get { return ("Доступно: ") + PluralisationHelper.GetPluralisationPhrase(CertCount, PluralisationWordsBase.BookCounts); }
        }

        public bool IsListViewVertical
        {
            get { return _isListViewVertical; }
            set
            {
                if (_isListViewVertical == value) return;

                _isListViewVertical = value;
                OnPropertyChanged("IsListViewVertical");
            }
        }

        public bool SearchBlockVisible
        {
            get { return _searchBlockVisible; }
            set
            {
                if (_searchBlockVisible == value) return;

                _searchBlockVisible = value;
                OnPropertyChanged("SearchBlockVisible");
            }
        }

        /// <summary>
        /// Assigning here notifies bindings; OnNavigateTo writes the field directly, so the reset
        /// there raises no SearchText notification.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (String.Equals(_searchText, value, StringComparison.Ordinal)) return;
                if (SearchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged("SearchText");
                }
            }
        }

        public bool WaiterEnable
        {
            get { return _waiterEnable; }
            set
            {
                if (_waiterEnable == value) return;
                _waiterEnable = value;
                OnPropertyChanged("WaiterEnable");
            }
        }

        public bool EmptySearchVisibility
        {
            get { return _emptySearchVisibility; }
            set
            {
                if (_emptySearchVisibility == value) return;
                _emptySearchVisibility = value;
                OnPropertyChanged("EmptySearchVisibility");
            }
        }

        public ISchoolBagItemsViewModel SchoolBagItemsViewModel
        {
            get { return _schoolBagItemsViewModel; }
        }

        /// <summary>
        /// Runs on every visit to the page; together with OnNavigateFrom it brackets the lifetime
        /// of all subscriptions.
        /// </summary>
        public override async Task OnNavigateTo(object objParam = null)
        {
            _analytics.LogEvent("open_schoolbag");

            // Must be set before GetCertificates, which returns immediately when not authorized;
            // GetCertificates is started without awaiting, so the count can arrive while items are
            // still loading.
            IsAutorized = _authService.IsAuthorize;
            GetCertificates();

            // Shows the loading indicator; the load paths clear it when a result, an empty state
            // or an error is decided.
            WaiterEnable = true;
            
            try
            {
                InitToolbar();
                _searchText = "";
                // Every subscription made here has a matching removal in OnNavigateFrom; adding
                // one here without removing it there would leave the handler attached after
                // leaving the page and doubled on the next visit.
                _eventBusManager.Subscribe<SchoolBagToUpdateMessage>(this);
                _eventBusManager.Subscribe<BookSelectedMessage>(this);
                _eventBusManager.Subscribe<UpdateShowcaseCertCountMessage>(this);
                _authService.OnAutorizeChange += AuthService_OnAutorizeChange;
                _errorViewControlViewModel.ErrorViewButtonPressed += ReloadButtonPressed;
                _schoolBagService.StartDownloading += SchoolBagServiceOnStartDownloading;
                _schoolBagService.StopDownloading += SchoolBagServiceOnStopDownloading;

                _schoolBagService.LowAvailableSpace += SchoolBagServiceOnLowAvailableSpace;

                await base.OnNavigateTo(objParam);

                // Reset after the base call so the first load of each visit passes refresh = true.
                _schoolBagItemsLoaded = false;

                // On small displays the saved list orientation is applied and broadcast so other
                // listeners of ChangeListModeMessage switch layout too.
                if (DisplayMetric.IsSmallDisplay)
                {
                    IsListViewVertical = _appSettings.Settings.IsListViewVertical;
                    _eventBusManager.Send(new ChangeListModeMessage { IsListViewVertical = IsListViewVertical });
                }

                // Exceptions from setup or loading are logged and not rethrown;
                // UpdateSchoolBagItems already handles its own errors.
                await UpdateSchoolBagItems();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Turns the service's low-space event into a user notification through the event bus.
        /// </summary>
        private void SchoolBagServiceOnLowAvailableSpace(object sender, EventArgs e)
        {
            _eventBusManager.Send(new ShowNotificationMessage
            {
                NotificationMessage = "Недостаточно места для загрузки учебника в память устройства."
            });
        }

        /// <summary>
        /// Detaches everything OnNavigateTo attached, then restores the default visibility and
        /// empty titles so the next visit starts from the list state.
        /// </summary>
        public override async Task OnNavigateFrom()
        {
            try
            {
                _authService.OnAutorizeChange -= AuthService_OnAutorizeChange;
                _errorViewControlViewModel.ErrorViewButtonPressed -= ReloadButtonPressed;
                _schoolBagService.StartDownloading -= SchoolBagServiceOnStartDownloading;
                _schoolBagService.StopDownloading -= SchoolBagServiceOnStopDownloading;
                _schoolBagService.LowAvailableSpace -= SchoolBagServiceOnLowAvailableSpace;
                _eventBusManager.Unsubscribe<SchoolBagToUpdateMessage>(this);
                _eventBusManager.Unsubscribe<BookSelectedMessage>(this);
                _eventBusManager.Unsubscribe<UpdateShowcaseCertCountMessage>(this);
                await base.OnNavigateFrom();

                BookListVisible = true;
                BookEmpyListVisible = false;
                IsErrorViewVisible = false;
                TitleState = "";
                LoadState = "";
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Leaves CertCount at its previous value when not authorized; otherwise awaits the count
        /// from the network service, and assigning it updates the certificate text and visibility.
        /// </summary>
        public async Task GetCertificates()
        {
            if (!IsAutorized) return;
            CertCount = await _networkService.GetCertificates();
        }

        /// <summary>
        /// Builds a confirmation text from items that are BookItemViewModel and not in Pause state,
        /// then opens the modal dialog; no download is started in this method.
        /// </summary>
        public void DownloadAll()
        {
            var bookItems = _schoolBagItemsViewModel.SchoolBagItemViewModels;

            var count = 0;
            var sizeSummary = 0;
            foreach (var item in bookItems)
            {
                if (item is BookItemViewModel && ((BookItemViewModel)item).State != BookStatus.Pause)
                {
                    try
                    {
                        // Size is expected as a whole number followed by the unit suffix, e.g.
                        // "120 Мб" → 120. A value that fails to parse (a fraction, or a null Size)
                        // is caught and skipped, so it adds to neither the size nor the count.
                        sizeSummary += Convert.ToInt32(((BookItemViewModel)item).Size.Replace(" Мб", ""));
                        count++;
                    }
                    catch
                    {
                    }
                }
            }

            // Declension picks one of the three word forms from count, e.g. 1, 3 and 5 books each
            // get their own form.
            var title = count + " " + Declension.GetDeclension(count, "учебник", "учебника", "учебников");

            string size;
            // Totals up to 1000 are shown in megabytes as-is, e.g. 800 → "800 Мб". Larger totals
            // are divided by 1024 and rounded to two places, e.g. 1536 → 1.5 → "1.5 Гб", with the
            // decimal separator following the current culture.
            if (sizeSummary <= 1000)
            {
                size = sizeSummary + " Мб";
            }
            else
            {
                var gb = Math.Round(sizeSummary / 1024.0, 2);
                size = gb + " Гб";
            }

            var dialogModalMessage = new DialogModalMessage
            {
                Message = $"Сейчас начнется загрузка {title} ({size}) на ваше устройство. Продолжить?",
                Type = DialogModalType.DownloadAll
            };

            // The Type value travels with the message to DialogModalPageViewModel; what happens on
            // confirmation is decided by that page.
            _navigationService.NavigateModal<DialogModalPageViewModel>(dialogModalMessage);
        }

        public void StopDownloadAll()
        {
            // Same pattern as DownloadAll: only a confirmation dialog is opened here.
            var dialogModalMessage = new DialogModalMessage
            {
                Message = "Отменить скачивание всех учебников?",
                Type = DialogModalType.StopDownloadAll
            };
            _navigationService.NavigateModal<DialogModalPageViewModel>(dialogModalMessage);
        }

        /// <summary>
        /// Clears the search and reloads, same as SearchClear.
        /// </summary>
        public void Reset()
        {
            SearchClear();
        }

        public void GoShowcase()
        {
            _navigationService.Navigate<ShowcasePageViewModel>();
        }

        /// <summary>
        /// Dispatches by runtime type over the three message types subscribed in OnNavigateTo; any
        /// other message is ignored.
        /// </summary>
        public void MessageReceived(object message)
        {
            if (message is SchoolBagToUpdateMessage)
            {
                UpdateSchoolBagHandled(message as SchoolBagToUpdateMessage);
            }
            else if (message is BookSelectedMessage)
            {
                var anySelected = _schoolBagItemsViewModel.SchoolBagItemViewModels.Any(x => ((x as BookItemViewModel)?.IsSelected ?? false));
            }
            else if (message is UpdateShowcaseCertCountMessage)
            {
                GetCertificates();
            }
        }

        /// <summary>
        /// Null-conditional invoke, so raising with no subscribers does nothing; virtual so a
        /// subclass can add behaviour.
        /// </summary>
        protected virtual void OnSchoolBagItemsChanged(IList<Core.Services.DataBase.@interface.IEntity> e)
        {
            SchoolBagItemsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Passed to LoadSchoolBagItems as the result callback; it updates the shared collection
        /// first and derives every visibility flag from that collection afterwards.
        /// </summary>
        public void ShowSchoolBagItems(LoadSchoolBagItemsCallbackModel callback)
        {
            var schoolBagItems = callback.SchoolBagItems;

            // Only server-sourced results mark the bag as loaded, so later loads stop requesting a
            // refresh; other results leave the flag unchanged.
            if (callback.fromServer)
                _schoolBagItemsLoaded = true;

            _schoolBagItemsViewModel.UpdateCollection(schoolBagItems);

            // Emptiness is read from the items view model after UpdateCollection, not from the raw
            // callback list.
            var anyBookItem = SchoolBagItemsViewModel.SchoolBagItemViewModels.Any();

            BookListVisible = anyBookItem;
            IsErrorViewVisible = !anyBookItem;

            // With no items the cases are checked in order: no network → error view; active search
            // or filtered result → empty-search view; empty server result → empty-list view. Any
            // other empty result leaves WaiterEnable unchanged.
            if (!anyBookItem)
            {
                if (!_networkConnection.CheckNetworkConnection())
                {
                    WaiterEnable = false;
                    ShowConnectionFaildError();
                }
                else if (!string.IsNullOrEmpty(_searchText ?? "") || callback.IsFiltered)
                {
                    WaiterEnable = false;
                    EmptySearchVisibility = true;
                }
                else if (callback.fromServer)
                {
                    WaiterEnable = false;
                    BookEmpyListVisible = (callback.fromServer);
                }
            }
            else
            {
                WaiterEnable = false;
            }

            // Both buttons are hidden here and come back only through the StartDownloading and
            // StopDownloading handlers.
            AllDownloadButtonVisible = false;
            StopAllDownloadButtonVisible = false;

            // The download status check runs only for a non-empty, unfiltered list.
            if (anyBookItem && ((_searchText ?? "") == ""))
            {
                _downloadService.CheckDownloadStatus();
            }
        }

        /// <summary>
        /// Configures the shared toolbar for this page; the divider is hidden on small displays.
        /// </summary>
        private void InitToolbar()
        {
            ToolbarViewModel.Clear(ToolbarItems.ToolbarItemPosition.Left);

            ToolbarViewModel.IsLogoVisible = true;
            ToolbarViewModel.IsAutorizationViewViewVisible = true;

            ToolbarViewModel.NavigationButtonState = NavigationIconState.Menu;
            ToolbarViewModel.IsTitleVisible = true;
            ToolbarViewModel.Title = PageName;
            ToolbarViewModel.IsCenterViewVisible = false;
            ToolbarViewModel.IsDeviderVisible = !DisplayMetric.IsSmallDisplay;
            IsAuthorizationAvailable = true;
        }

        private void SendNotificationMessage(string message)
        {
            _eventBusManager.Send(new ShowNotificationMessage
            {
                NotificationMessage = message
            });
        }

        /// <summary>
        /// Loads items for the current search text, then sets titles and visibility from the
        /// collection the callback filled. The refresh argument comes from UpdateSchoolBagItems.
        /// </summary>
        private async Task SearchBookLocal(bool refresh = false)
        {
            BookEmpyListVisible = false;
            EmptySearchVisibility = false;
            // The old source is cancelled before it is replaced, so a slower earlier load cannot
            // keep running with a live token.
            _searchTaskToken.Cancel();
            _searchTaskToken = new CancellationTokenSource();

            TitleState = "Загрузка...";
            LoadState = "";

            WaiterEnable = true;
            try
            {
                // ShowSchoolBagItems is the callback. Connection and bag-response exceptions
                // become notifications and the title logic below still runs on whatever the
                // collection holds; any other exception, such as cancellation, leaves this method
                // and is handled in UpdateSchoolBagItems.
                await _schoolBagService.LoadSchoolBagItems(
                    ShowSchoolBagItems,
                    refresh,
                    _searchText,
                    _searchTaskToken.Token);
            }
            catch (LoseConnectionException loseConnectionException)
            {
                SendNotificationMessage(loseConnectionException.Message);
            }
            catch (BagCollectionResponseException e)
            {
                SendNotificationMessage(e.Message);
            }

            // With search text the title counts only BookItemViewModel entries; e.g. 3 books and 1
            // other item give a phrase for 3, while 0 books shows the not-found text quoting the
            // query.
            if (!string.IsNullOrEmpty(_searchText ?? "") && SchoolBagItemsViewModel.SchoolBagItemViewModels != null)
            {
                var itemsCount = SchoolBagItemsViewModel.SchoolBagItemViewModels.OfType<BookItemViewModel>().Count();

                if (SchoolBagItemsViewModel.SchoolBagItemViewModels.Any() && itemsCount > 0)
                {
                    TitleState = PluralisationHelper.GetPluralisationPhraseWithoutCount(itemsCount, PluralisationWordsBase.SchoolBagSearchFound) + " " +
                                 PluralisationHelper.GetPluralisationPhrase(itemsCount, PluralisationWordsBase.SchoolBagSearchCounts);
                    LoadState = TitleState;
                    BookListVisible = true;
                    IsErrorViewVisible = false;
                    BookEmpyListVisible = false;
                }
                else
                {
                    EmptySearchVisibility = true;
                    IsErrorViewVisible = false;
                    BookEmpyListVisible = false;
                    TitleState = "";
                    LoadState = $"По запросу \"{_searchText}\" ничего не найдено";
                }
            }
            else
            {
                // Without search text the title counts all items, e.g. 3 items → "Учебники (3)";
                // an empty list gets the fixed zero title.
                LoadState = "";

                var anyBookItem = SchoolBagItemsViewModel.SchoolBagItemViewModels.Any();

                TitleState = anyBookItem
                    ? $"Учебники ({SchoolBagItemsViewModel.SchoolBagItemViewModels.Count().ToString()})"
                    : "Учебники(0)";
                if (anyBookItem)
                {
                    BookListVisible = true;
                    BookEmpyListVisible = false;
                    IsErrorViewVisible = false;
                }
                else
                {
                    // An empty list with no network also shows the connection error view before
                    // the empty-list flags are set.
                    if (!_networkConnection.CheckNetworkConnection())
                    {
                        ShowConnectionFaildError();
                    }
                    BookEmpyListVisible = true;
                    BookListVisible = false;
                }
            }
            // Reached after both branches, so the indicator is cleared unless an exception has
            // left the method.
            WaiterEnable = false;
        }

        /// <summary>
        /// Fills the shared error view with the connection error text and a reload label; pressing
        /// its button triggers ReloadButtonPressed through the handler attached in OnNavigateTo.
        /// </summary>
        private void ShowConnectionFaildError()
        {
            IsErrorViewVisible = true;
            BookEmpyListVisible = false;

            _errorViewControlViewModel.ErrorText = ErrorPhrasesBase.ErrorPhraseText[ErrorPhrases.InternetConnectionError];
            _errorViewControlViewModel.ResetText = "Обновить";
        }

        /// <summary>
        /// The reload runs with cleared search and refresh requested before IsAutorized takes the
        /// new value, so during that reload the flag still holds the old state. Logging out then
        /// opens the login page.
        /// </summary>
        private async void AuthService_OnAutorizeChange(object sender, bool e)
        {
            _schoolBagItemsLoaded = false;
            SearchText = string.Empty;
            await UpdateSchoolBagItems();

            IsAutorized = e;
            GetCertificates();

            if (!IsAutorized)
            {
                _eventBusManager.Send(new OpenLoginPageMessage());
            }
        }

        private async void ReloadButtonPressed(object sender, EventArgs e)
        {
            await UpdateSchoolBagItems();
        }

        /// <summary>
        /// IsRefresh true leaves _schoolBagItemsLoaded false, so the following load passes refresh
        /// = true; IsRefresh false requests no refresh.
        /// </summary>
        private async void UpdateSchoolBagHandled(SchoolBagToUpdateMessage message)
        {
            if (message == null) return;

            _schoolBagItemsLoaded = !message.IsRefresh;
            await UpdateSchoolBagItems();
        }

        /// <summary>
        /// Runs SearchBookLocal on a thread-pool task, so its property updates are raised from that
        /// thread. Web and cancellation exceptions are only logged, since a newer search cancels an
        /// older one; any other exception also clears the waiter and shows its message.
        /// </summary>
        private async Task UpdateSchoolBagItems()
        {
            await Task.Run(async () =>
            {
                try
                {
                    await SearchBookLocal(!_schoolBagItemsLoaded);
                }
                catch (System.Net.WebException wsEx)
                {
                    _logger.Debug(wsEx);
                }
                catch (OperationCanceledException oce)
                {
                    _logger.Debug(oce);
                }
                catch (Exception e)
                {
                    _logger.Debug(e);
                    WaiterEnable = false;
                    SendNotificationMessage(e.Message);
                }
            });
        }

        /// <summary>
        /// Reloads with the current SearchText; whether a refresh is requested follows
        /// _schoolBagItemsLoaded.
        /// </summary>
        private async void SearchNum()
        {
            await UpdateSchoolBagItems();
        }

        /// <summary>
        /// Clears the filter through the property so the bound text box updates, then reloads the
        /// full list.
        /// </summary>
        private async void SearchClear()
        {
            SearchText = "";
            await UpdateSchoolBagItems();
        }
    }
}
