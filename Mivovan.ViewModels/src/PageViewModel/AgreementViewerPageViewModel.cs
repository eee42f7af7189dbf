/*
 * View model for the user agreement page. On navigation it logs the analytics event and sets the
 * toolbar up as a titled page with a back button. It then points its web view model at the path
 * given by the platform's agreement source; on Android that is an asset URL.
 */
using System.Threading.Tasks;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Settings;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Shows the user agreement from the location the platform's agreement source gives.
    /// </summary>
    public class AgreementViewerPageViewModel : BasePageViewModel
    {
        private readonly IAgreementSource _agreementSource;

        /// <summary>
        /// Starts with an empty model, so the bound web view has an object to bind to before
        /// navigation sets its Url.
        /// </summary>
        private WebViewModel _webViewModel = new WebViewModel();

        public AgreementViewerPageViewModel(INavigationService navigationService, IAgreementSource agreementSource,
            IAnalytics analytics) : base(navigationService, analytics)
        {
            _agreementSource = agreementSource;
        }

        public override string PageName { get; } = "Пользовательское соглашение";

        public WebViewModel WebViewModel
        {
            get { return _webViewModel; }
            set
            {
                // Setting the same instance again raises no change notification.
                if (Equals(_webViewModel, value))
                    return;

                _webViewModel = value;
                OnPropertyChanged();
            }
        }

        public override async Task OnNavigateTo(object objParam = null)
        {
            _analytics.LogEvent(AnalyticEvents.OpenUserAgreement);

            InitToolbar();
            // Url is set on the current model, not through the WebViewModel setter, so no
            // WebViewModel change is raised here.
            WebViewModel.Url = _agreementSource.SourcePath();

            // The base is called last, after the toolbar and the Url are ready.
            await base.OnNavigateTo(objParam);
        }

        /// <summary>
        /// Reached from the settings, so the toolbar offers the way back.
        /// </summary>
        private void InitToolbar()
        {
            // The left items are cleared before the back button state is set.
            ToolbarViewModel.Clear(ToolbarItems.ToolbarItemPosition.Left);
            ToolbarViewModel.IsAutorizationViewViewVisible = false;
            ToolbarViewModel.IsLogoVisible = false;
            ToolbarViewModel.IsTitleVisible = true;
            ToolbarViewModel.IsDeviderVisible = false;
            ToolbarViewModel.NavigationButtonState = NavigationIconState.BackIcon;
            ToolbarViewModel.Title = PageName;
            // The toolbar is drawn over the page content, and sign-in is turned off for this page.
            ShowToolbarControlOverContent = true;
            IsAuthorizationAvailable = false;
        }
    }
}
