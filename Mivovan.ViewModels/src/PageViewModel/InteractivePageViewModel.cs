using System.Threading.Tasks;
using Mivovan.Core.Services;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Modal that shows an interactive item of a book. The reader disables its page views when it
    /// opens one, and they are enabled again when this modal closes.
    /// </summary>
    public class InteractivePageViewModel : BasePageViewModel
    {
        private readonly IEventBusManager _eventBus;

        /// <summary>
        /// Book content, loaded like the reader's own page views.
        /// </summary>
        private WebViewModel _webViewModel = new WebViewModel
        {
            IsInteractive = true,
            UseLocalServerAsProxy = true
        };

        public InteractivePageViewModel(INavigationService navigationService, IEventBusManager eventBus,
            IAnalytics analytics) : base(navigationService, analytics)
        {
            _eventBus = eventBus;
        }

        public override string PageName { get; } = "";

        public WebViewModel WebViewModel
        {
            get { return _webViewModel; }
            set
            {
                if (Equals(_webViewModel, value))
                    return;

                _webViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The parameter is the address of the interactive item.
        /// </summary>
        public override async Task OnNavigateTo(object objParam = null)
        {
            _analytics.LogEvent(AnalyticEvents.OpenInteractive);

            WebViewModel.Url = objParam as string;

            await base.OnNavigateTo(objParam);
        }

        /// <summary>
        /// The page calls this when the modal is cleared away.
        /// </summary>
        public override async Task OnNavigateFrom()
        {
            _eventBus.Send(new SetIsEnabledMessage());

            await base.OnNavigateFrom();
        }
    }
}
