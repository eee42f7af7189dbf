using System;
using System.Collections.Generic;
using System.Reflection;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.PageViewModel.PageViewModelAttributes;
using Xamarin.Forms;

namespace Mivovan.ViewModels.Services.ViewModelNavigation
{
    /// <summary>
    /// Keeps the page history and hands the showing of pages, modals and context menus to the
    /// view layer (IViewResolveService).
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly IViewResolveService _viewResolveService;

        /// <summary>
        /// Pages left behind, newest on top. Each entry shows its page again with the parameter it
        /// was opened with.
        /// </summary>
        private readonly Stack<(Type Page, Action Show)> _history = new Stack<(Type Page, Action Show)>();

        /// <summary>
        /// The page shown now; Page is null before the first navigation.
        /// </summary>
        private (Type Page, Action Show) _current;

        public event EventHandler<Type> OnNavigationChanged;

        public NavigationService(IViewResolveService viewResolveService)
        {
            _viewResolveService = viewResolveService;
        }

        public bool CanGoBack => _history.Count > 0;

        public void Navigate<T>(object param = null) where T : BasePageViewModel
        {
            // A page with its own navigation stack starts a new history: back from it does not
            // return to the section it was opened from.
            if (typeof(T).GetTypeInfo().GetCustomAttribute<OwnNavigationStackAttribute>() != null)
            {
                _history.Clear();
            }
            else if (_current.Page != null)
            {
                _history.Push(_current);
            }

            _current = (typeof(T), () => _viewResolveService.Navigate<T>(param));
            _current.Show();
            OnNavigationChanged?.Invoke(this, typeof(T));
        }

        public void GoBack()
        {
            if (!CanGoBack)
            {
                return;
            }

            _current = _history.Pop();
            _current.Show();
            OnNavigationChanged?.Invoke(this, _current.Page);
        }

        public void FinishNavigation()
        {
            // History and the change notice are settled when the navigation is handed on, since
            // not every page reports back here; nothing is left to do.
        }

        /// <summary>
        /// Modals and context menus open over the current page and stay out of the history; they
        /// are closed through CloseModalWindowMessage.
        /// </summary>
        public void NavigateModal<T>(object param = null) where T : BasePageViewModel
        {
            _viewResolveService.NavigateModal<T>(param);
            OnNavigationChanged?.Invoke(this, typeof(T));
        }

        public void NavigateMobileModal<T>(object param = null) where T : BasePageViewModel
        {
            _viewResolveService.NavigateMobileModal<T>(param);
            OnNavigationChanged?.Invoke(this, typeof(T));
        }

        public void NavigateContextMenu<T>(Rectangle hostRectangle, Point position, object param = null)
            where T : BasePageViewModel
        {
            _viewResolveService.NavigateContextMenu<T>(hostRectangle, position, param);
            OnNavigationChanged?.Invoke(this, typeof(T));
        }
    }
}
