/*
 * Navigation contract keyed by view model type, with T deriving from BasePageViewModel except in
 * NavigateToAuth, which takes an IShowContent. Navigate returns void, while the modal, mobile
 * modal and context-menu calls return awaitable Tasks.
 */
using System.Threading.Tasks;
using Mivovan.ViewModels.ControlViewModel;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;

namespace Mivovan.ViewModels.Services
{
    public interface IViewResolveService
    {
        void Navigate<T>(object param = null) where T : BasePageViewModel;
        void NavigateToAuth<T>() where T : IShowContent;
        Task NavigateModal<T>(object param = null) where T : BasePageViewModel;
        Task NavigateMobileModal<T>(object param = null) where T : BasePageViewModel;

        /// Отображение перехода к ViewModel, как контекстное меню.
        Task NavigateContextMenu<T>(object hostRectangle, object position, object param = null)
            where T : BasePageViewModel;
    }
}
