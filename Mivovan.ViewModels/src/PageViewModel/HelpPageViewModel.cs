/*
 * Shows the help content in a web view. Each navigation to the page resets the URLs, turns the
 * toolbar into a titled bar with a back button, and then does one of two things. With a network
 * connection, it points the web view model at the help address. Without one, it goes back and
 * posts a notification over the event bus. In both cases the base OnNavigateTo runs last, yielding
 * and then telling the navigation service that navigation is finished. This page also replaces the
 * default navigation panel behaviour with a hidden one.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Helper;
using Mivovan.ViewModels.PageView;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Модель представления страницы помощи
    /// </summary>
    public class HelpPageViewModel: BasePageViewModel
    {
        /// <summary>
        /// Ссылка на FAQ
        /// </summary>
        private const string FAQLink = "https://help.example/user/";

        /// <summary>
        /// Константа приложения
        /// </summary>
        private readonly IAppConst _appConst;
        
        /// <summary>
        /// Сервис подключения к сети
        /// </summary>
        private readonly INetworkConnection _networkConnection;
        
        /// <summary>
        /// Шина сообщений
        /// </summary>
        private readonly IEventBusManager _eventBus;

        /// <summary>
        /// Модель webview
        /// </summary>
        private WebViewModel _webViewModel = new WebViewModel();
        
        /// <summary>
        /// Ссылка 
        /// </summary>
        private string _url;
        
        /// <summary>
        /// Название страницы
        /// </summary>
        public override string PageName { get; } = "Помощь";

        /// <summary>
        /// Флаг доступности спинера
        /// </summary>
        private bool _waiterEnable;

        /// <summary>
        /// Backs ContentNotLoaded, which is reset to false whenever the help address is loaded.
        /// </summary>
        private bool _contentNotLoaded;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="appConst">Константы приложения</param>
        /// <param name="networkConnection">Сервис подлючения к сети</param>
        /// <param name="eventBus">Шина сообщений</param>
        /// <param name="navigationService">Сервис навигации</param>
        /// <param name="analytics">Analytics</param>
        public HelpPageViewModel(IAppConst appConst, INetworkConnection networkConnection, IEventBusManager eventBus, 
            INavigationService navigationService, IAnalytics analytics) : base(navigationService, analytics)
        {
            // The navigation service and analytics are stored by the base class.
            _networkConnection = networkConnection;
            _appConst = appConst;
            _eventBus = eventBus;
        }

        /// <summary>
        /// Ссылка 
        /// </summary>
        public string Url
        {
            get => _url;
            set
            {
                // The string comparison prevents repeated notifications when the same address is
                // set again.
                if (string.Equals(_url, value)) return;
                _url = value;
                OnPropertyChanged(nameof(Url));
            }
        }
        
        /// <summary>
        /// Флаг доступности спинера
        /// </summary>
        public bool WaiterEnable
        {
            get => _waiterEnable;
            set
            {
                if (_waiterEnable == value) return;
                _waiterEnable = value;
                OnPropertyChanged(nameof(WaiterEnable));
            }
        }

        /// <summary>
        /// Контент не был загружен
        /// </summary>
        public bool ContentNotLoaded
        {
            get => _contentNotLoaded;
            set
            {
                if (_contentNotLoaded == value) return;
                _contentNotLoaded = value;
                OnPropertyChanged(nameof(ContentNotLoaded));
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
                // The web view model can be replaced as a whole; bindings are notified only when
                // it is a different object.
                if (Equals(_webViewModel, value))
                    return;

                _webViewModel = value;
                OnPropertyChanged(nameof(WebViewModel));
            }
        }

        /// <summary>
        /// Левая панель
        /// </summary>
        public override IPanelBehavior NavigationPanelPanelBehavior => new PanelBehavior(
            true, true, NavigationPanelState.Hide, NavigationPanelState.Default
        );

        /// <summary>
        /// Переход на страницу
        /// </summary>
        /// <param name="objParam">Параметры</param>
        /// <returns></returns>
        public override async Task OnNavigateTo(object objParam = null)
        {
            // The analytics event is logged on every visit, even when the page then goes back for
            // lack of a connection.
            _analytics.LogEvent("open_help");
            
            // The spinner is turned on before the connection check, so it is raised on both
            // branches.
            WaiterEnable = true;
            
            // The toolbar is set up before any loading, so the title and back icon show even when
            // the page leaves at once.
            InitToolbar();
            Url = null;
            // Both addresses are cleared first, so the previous visit's page is not left in the
            // web view.
            WebViewModel.Url = null;
            
            // The connection is checked once, at navigation time.
            if (_networkConnection.CheckNetworkConnection())
            {
                // The help link and the app's base URL go through UriHelper.ImplementUrl, and the
                // result becomes the web view's address.
                WebViewModel.Url = UriHelper.ImplementUrl(FAQLink, _appConst.BaseUrl);
                // Lets the web view follow any link inside the help content.
                WebViewModel.AcceptAllNavigations = true;
                ContentNotLoaded = false;
            }
            else
            {
                // Going back happens before the base call, so FinishNavigation still runs after
                // this back navigation.
                _navigationService.GoBack();
                _eventBus.Send(new ShowNotificationMessage { NotificationMessage = "Отсутствует подключение к интернету" });
            }

            // The navigation parameter is passed on unchanged.
            await base.OnNavigateTo(objParam);
        }

        /// <summary>
        /// Событие происходящее при уходе со страницы
        /// </summary>
        public override async Task OnNavigateFrom()
        {
            // Adds nothing to the base behaviour, which only yields.
            await base.OnNavigateFrom();
        }

        /// <summary>
        /// Инициализация тулбара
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
            // The toolbar is drawn over the page content and authorisation is turned off for this
            // page.
            ShowToolbarControlOverContent = true;
            IsAuthorizationAvailable = false;
        }
    }
}
