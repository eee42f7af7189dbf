/*
 * Shows the user's profile in a web view and signs the user out when the web view reaches a
 * sign-in address. On each navigation the page clears the URLs, re-attaches its single
 * NativeUrlChanged handler, sets up the toolbar and waits one second. It then loads the profile
 * address with the client id as the consumer parameter, or, without a connection, goes back and
 * posts a notification over the event bus. The URL handler ignores the redirect URI. For any other
 * address containing "signin", it logs out and goes back on the main thread through the thread
 * service. Leaving the page requests user info again when the user is still authorised.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Helper;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.PageView;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Модель представления страницы профиля пользователя
    /// </summary>
    public class ProfilePageViewModel: BasePageViewModel
    {
        /// <summary>
        /// Сервис подключения к сети
        /// </summary>
        private readonly INetworkConnection _networkConnection;

        /// <summary>
        /// Сервис сети
        /// </summary>
        private readonly INetworkService _networkService;

        /// <summary>
        /// Тред сервис
        /// </summary>
        private readonly IThreadService _threadService;

        /// <summary>
        /// WebView
        /// </summary>
        private WebViewModel _webViewModel = new WebViewModel
        {
            AcceptAllNavigations = true
        };

        /// <summary>
        /// Ссылка на веб 
        /// </summary>
        private string _url;
        
        /// <summary>
        /// Заголовок WebView
        /// </summary>
        private string _title;

        /// <summary>
        /// Сервис авторизации
        /// </summary>
        private readonly IAuthService _authService;
        
        /// <summary>
        /// Сервис настроек приложения
        /// </summary>
        private readonly IAppSettings _appSettings;
        
        /// <summary>
        /// Сервис констант приложения
        /// </summary>
        private readonly IAppConst _appConst;
        
        /// <summary>
        /// Message bus
        /// </summary>
        private readonly IEventBusManager _busManager;

        /// <summary>
        /// Ссылка 
        /// </summary>
        public string Url
        {
            get => _url;
            set
            {
                // The string comparison keeps bindings from being notified when the same address
                // is assigned again.
                if (string.Equals(_url, value))
                    return;

                _url = value;
                OnPropertyChanged(nameof(Url));
            }
        }

        /// <summary>
        /// Модель webview
        /// </summary>
        public WebViewModel WebViewModel
        {
            get
            {
                return _webViewModel;
            }
            set
            {
                // Replacing the model does not move the NativeUrlChanged subscription; the handler
                // is attached in OnNavigateTo to whatever model is current then.
                if (Equals(_webViewModel, value))
                    return;

                _webViewModel = value;
                OnPropertyChanged(nameof(WebViewModel));
            }
        }

        /// <summary>
        /// Переопределить отображение левой панели
        /// </summary>
        public override IPanelBehavior NavigationPanelPanelBehavior => new PanelBehavior(
            true, true, NavigationPanelState.Hide, NavigationPanelState.Default
        );

        /// <summary>
        /// Заголовок WebView
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (string.Equals(_title, value))
                    return;

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Назначить название страницы
        /// </summary>
        public override string PageName { get; } = "Профиль";

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="navigationService">Сервис навигации</param>
        /// <param name="authService">Сервис авторизации</param>
        /// <param name="appSettings">Сервис настроек приложения</param>
        /// <param name="appConst">Сервис констант приложения</param>
        /// <param name="busManager">Message bus</param>
        /// <param name="networkService">Сервис сети</param>
        /// <param name="networkConnection">Сервис подключения к сети</param>
        /// <param name="threadService">Сервис нативных потоков</param>
        /// <param name="analytics">Analytics</param>
        public ProfilePageViewModel(INavigationService navigationService, IAuthService authService, IAppSettings appSettings, IAppConst appConst,
            IEventBusManager busManager, INetworkService networkService, INetworkConnection networkConnection, 
            IThreadService threadService, IAnalytics analytics)
            : base(navigationService, analytics)
        {
            // The navigation service and analytics are stored by the base class.
            _authService = authService;
            _appSettings = appSettings;
            _appConst = appConst;
            _busManager = busManager;
            _networkService = networkService;
            _networkConnection = networkConnection;
            _threadService = threadService;
        }
        
        /// <summary>
        /// Переход на страницу
        /// </summary>
        /// <param name="param">Параметры</param>
        /// <returns></returns>
        public override async Task OnNavigateTo(object param = null)
        {
            // The analytics event is logged on every visit, before the connection is checked.
            _analytics.LogEvent("open_profile");
            
            Url = null;
            // Both addresses are cleared, so a repeated visit starts from an empty web view before
            // the profile address is set again.
            WebViewModel.Url = null;
            // Removing the handler before adding it keeps exactly one subscription. Without the
            // removal, each visit would add another handler, and a sign-in address would log out
            // and go back several times.
            WebViewModel.NativeUrlChanged -= WebViewModelOnNativeUrlChanged;
            WebViewModel.NativeUrlChanged += WebViewModelOnNativeUrlChanged;

            // The toolbar is set up before the one-second wait.
            InitToolbar();
            
            //Задержка для инициализации тулбара
            await Task.Delay(1000);
            // Connectivity is checked after the delay, so it reflects the state one second after
            // navigation began.
            if (_networkConnection.CheckNetworkConnection())
            {
                var clientId = _appConst.ClientId;
                var profileUrl = _appConst.UrlProfile;
            
                // The address is built by plain concatenation. Example: UrlProfile "P" and
                // ClientId "C" give "P?consumer=C", so UrlProfile must not already carry a query
                // string.
                WebViewModel.Url = profileUrl + "?consumer=" + clientId;
            }
            else
            {
                // Going back happens before the base call, which still finishes navigation
                // afterwards.
                _navigationService.GoBack();
                _busManager.Send(new ShowNotificationMessage { NotificationMessage = "Отсутствует подключение к интернету" });
            }
            
            // The base call gets no argument, so the incoming param is not forwarded.
            await base.OnNavigateTo();
        }

        /// <summary>
        /// Событие происходящее при уходе со страницы
        /// </summary>
        public override async Task OnNavigateFrom()
        {
            // User info is requested only while the auth service reports an authorised user. After
            // a logout from the URL handler, this request is skipped.
            if (_authService.IsAuthorize)
            {
                var userId = _authService.UserId;
                // The request is awaited before the base call. If it throws, the exception
                // propagates from OnNavigateFrom and the base call does not run.
                await _networkService.GetUserInfo(userId);
            }

            // The base call only yields.
            await base.OnNavigateFrom();
        }

        /// <summary>
        /// Слушатель изменения ссылки вебвью
        /// </summary>
        private void WebViewModelOnNativeUrlChanged(object sender, string e)
        {
            // Empty or null addresses are ignored.
            if (string.IsNullOrEmpty(e))
                return;

            // The redirect check comes first, so a redirect address that also contains "signin"
            // never triggers a logout.
            if (e.Contains(_appConst.RedirectUri))
                return;

            // Any other address with "signin" anywhere in it is taken to mean the session ended in
            // the web view.
            if (e.Contains("signin"))
            {
                // Logout and back navigation are both run through the thread service on the main
                // thread, in that order.
                _threadService.InvokeOnMainThread(() =>
                {
                    _authService.Logout();
                    _navigationService.GoBack();
                });
            }
        }

        /// <summary>
        /// Инициализация заголовка тулбара
        /// </summary>
        private void InitToolbar()
        {
            // Left-side toolbar items from the previous page are removed before the back button is
            // shown.
            ToolbarViewModel.Clear(ToolbarItems.ToolbarItemPosition.Left);
            ToolbarViewModel.IsAutorizationViewViewVisible = false;

            ToolbarViewModel.IsLogoVisible = false;
            ToolbarViewModel.IsTitleVisible = true;
            ToolbarViewModel.IsDeviderVisible = false;
            ToolbarViewModel.NavigationButtonState = NavigationIconState.BackIcon;
            ToolbarViewModel.Title = PageName;
            
            // The toolbar is drawn over the page content and authorisation is turned off while the
            // profile is open.
            ShowToolbarControlOverContent = true;
            IsAuthorizationAvailable = false;
        }
    }
}
