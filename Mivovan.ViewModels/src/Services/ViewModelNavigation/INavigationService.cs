/*
 * Navigation contract keyed by BasePageViewModel types that adds GoBack with CanGoBack,
 * FinishNavigation, and an OnNavigationChanged event carrying a Type. Unlike the Task-returning
 * calls in IViewResolveService, its modal and context-menu methods return void.
 */
using System;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;

namespace Mivovan.ViewModels.Services.ViewModelNavigation
{
    public interface INavigationService
    {
        event EventHandler<Type> OnNavigationChanged;
        bool CanGoBack { get; }
        void Navigate<T>(object param = null) where T : BasePageViewModel;
        void GoBack();
        void FinishNavigation();
        void NavigateModal<T>(object param = null) where T : BasePageViewModel;
        void NavigateMobileModal<T>(object param = null) where T : BasePageViewModel;

        void NavigateContextMenu<T>(Rectangle hostRectangle, Point position, object param = null)
            where T : BasePageViewModel;
    }
}
