using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Mivovan.Core.Services;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Модель представления страницы оповещений
    /// </summary>
    public class NotificationPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Название страницы
        /// </summary>
        public override string PageName { get; } = "Внимание";

        /// <summary>
        /// Message bus
        /// </summary>
        private readonly IEventBusManager _messagingCenter;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="messagingCenter">Message bus</param>
        /// <param name="navigationService">Navigation service</param>
        /// <param name="analytics">Analytics</param>
        public NotificationPageViewModel(IEventBusManager messagingCenter, INavigationService navigationService, IAnalytics analytics) 
            : base(navigationService, analytics)
        {
            _messagingCenter = messagingCenter;
            // The command is created once, so the view always binds the same instance.
            CancelCommand = new ActionCommand(Cancel);
        }

        /// <summary>
        /// Команда закрытия страницы оповещений
        /// </summary>
        public ActionCommand CancelCommand { get; }

        /// <summary>
        /// Закрытие страницы оповещений
        /// </summary>
        private void Cancel()
        {
            // The page does not close itself. It asks whoever handles CloseModalWindowMessage to
            // close the modal window.
            _messagingCenter.Send(new CloseModalWindowMessage());
        }
    }
}
