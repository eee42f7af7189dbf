using System.Threading.Tasks;
using Mivovan.ViewModels.PageView;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Mivovan.Core.Services;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Базовая модель страницы
    /// </summary>
    public abstract class BasePageViewModel : BaseViewModel, IContentPage
    {
        /// <summary>
        /// Navigation servise
        /// </summary>
        protected readonly INavigationService _navigationService;
        
        /// <summary>
        /// Analytics
        /// </summary>
        protected readonly IAnalytics _analytics;
        
        /// <summary>
        /// Stays null until assigned from outside. Pages that call InitToolbar need it set before
        /// navigation.
        /// </summary>
        private ToolbarViewModel _toolbarViewModel;

        private bool _showToolbarControlOverContent;
        
        private bool _isAuthorizationAvailable;

        /// <summary>
        /// Назначить название страницы
        /// </summary>
        public abstract string PageName { get; }

        /// <summary>
        /// Назначить поведение навигации страницы
        /// </summary>
        public virtual IPanelBehavior NavigationPanelPanelBehavior { get; } = DefaultNavigationPanelBehavior();

        /// <summary>
        /// Назначить поведение макета панели навигации
        /// </summary>
        public virtual IPanelBehavior TopBarPanelPanelBehavior { get; } = DefaultTopPanelBehavior();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="navigationService">Navigation servise</param>
        /// <param name="analytics">Analytics</param>
        public BasePageViewModel(INavigationService navigationService, IAnalytics analytics)
        {
            _navigationService = navigationService;
            _analytics = analytics;
        }

        /// <summary>
        /// Модель тулбара
        /// </summary>
        public ToolbarViewModel ToolbarViewModel
        {
            get { return _toolbarViewModel; }
            set
            {
                if (Equals(_toolbarViewModel, value))
                    return;

                _toolbarViewModel = value;
                OnPropertyChanged(nameof(ToolbarViewModel));
            }
        }

        /// <summary>
        /// Назначить левую панель по умолчанию
        /// </summary>
        protected static PanelBehavior DefaultNavigationPanelBehavior() => new PanelBehavior(
            false, true, NavigationPanelState.Open, NavigationPanelState.Default
        );

        /// <summary>
        /// Назначить верхнюю панель по умолчанию
        /// </summary>
        /// <returns></returns>
        protected static PanelBehavior DefaultTopPanelBehavior() => new PanelBehavior(
            false, false, NavigationPanelState.Open, NavigationPanelState.Open
        );

        /// <summary>
        /// Show Toolbar control over content
        /// </summary>
        public bool ShowToolbarControlOverContent
        {
            get { return _showToolbarControlOverContent; }
            set
            {
                if (_showToolbarControlOverContent == value)
                    return;

                _showToolbarControlOverContent = value;
                OnPropertyChanged("ShowToolbarControlOverContent");
            }
        }
        
        /// <summary>
        /// Событие происходящее при переходе на страницу
        /// </summary>
        /// <param name="objParam">Параметры перехода</param>
        public virtual async Task OnNavigateTo(object objParam = null)
        {
            // Yielding makes the method complete asynchronously, so FinishNavigation runs after
            // the caller has resumed. Overrides must await base, or navigation is never finished.
            await Task.Yield();
            _navigationService.FinishNavigation();
        }

        /// <summary>
        /// Событие происходящее при уходе со страницы
        /// </summary>
        public virtual async Task OnNavigateFrom()
        {
            // Yields only, so overrides can await base uniformly.
            await Task.Yield();
        }

        /// <summary>
        /// Доступность авторизации на данной странице
        /// </summary>
        public virtual bool IsAuthorizationAvailable {
            get => _isAuthorizationAvailable;
            set {
                if (_isAuthorizationAvailable == value)
                    return;
                _isAuthorizationAvailable = value;
                OnPropertyChanged(nameof(IsAuthorizationAvailable));
            }
        }
    }
}
