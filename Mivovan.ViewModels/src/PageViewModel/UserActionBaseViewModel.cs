/*
 * Base page view model that gives derived pages three bindable commands: open the login page, open
 * the activation page as a modal, and open the shop. Each command is created once in the
 * constructor and bound to a private handler that calls the shared navigation service. The auth
 * service and app constants are stored for derived classes and for building the shop link. Where
 * the shop opens depends on the platform the app is running on.
 */
using System;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.ViewModels.PageViewModel
{
    public class UserActionBaseViewModel : BasePageViewModel
    {
        /// <summary>
        /// Protected so that derived view models can use it; the user menu calls its Logout through
        /// this field.
        /// </summary>
        protected readonly IAuthService _authService;
        private readonly IAppConst _appConst;
        private ActionCommand _goToLoginCommand;
        private ActionCommand _goToShopCommand;
        private ActionCommand _goToActivationPage;

        public UserActionBaseViewModel(INavigationService navigationService, IAuthService authService, IAppConst appConst, IAnalytics analytics) : base(navigationService, analytics)
        {
            _authService = authService;
            _appConst = appConst;
            GoToLoginCommand = new ActionCommand(GoToLoginCommandHadler);
            GoToActivationPage = new ActionCommand(GotoActivationPageHandler);
            GoToShopCommand = new ActionCommand(GoToShopHandler);
        }

        public override string PageName { get; }

        public ActionCommand GoToLoginCommand
        {
            get { return _goToLoginCommand; }
            set
            {
                // The equality check skips the change notification when the same command is
                // assigned again. The other two command setters follow the same pattern.
                if (Equals(_goToLoginCommand, value)) return;
                _goToLoginCommand = value;
                OnPropertyChanged(nameof(GoToLoginCommand));
            }
        }

        public ActionCommand GoToShopCommand
        {
            get { return _goToShopCommand; }
            set
            {
                if (Equals(_goToShopCommand, value)) return;
                _goToShopCommand = value;
                OnPropertyChanged(nameof(GoToShopCommand));
            }
        }

        public ActionCommand GoToActivationPage
        {
            get { return _goToActivationPage; }
            set
            {
                if (Equals(_goToActivationPage, value)) return;
                _goToActivationPage = value;
                OnPropertyChanged(nameof(GoToActivationPage));
            }
        }
        private void GoToLoginCommandHadler()
        {
            _navigationService.Navigate<AuthPageViewModel>(null);
        }
        private void GotoActivationPageHandler()
        {
            _navigationService.NavigateModal<ActivationPageViewModel>(null);
        }

        /// <summary>
        /// On Android the shop opens in the external browser at the base URL's shop path, with the
        /// platform name as the source tag. On any platform other than Android and iOS it navigates
        /// to the in-app shop page. On iOS the command does nothing.
        /// </summary>
        private void GoToShopHandler()
        {

            if (Device.OS == TargetPlatform.Android)
            {
                Device.OpenUri(new Uri($"{_appConst.BaseUrl}/shop?utm_source={Device.OS.ToString()}&utm_medium=app&utm_campaign=index"));
            }
            else if (Device.OS != TargetPlatform.iOS)
            {
                _navigationService.Navigate<ShopPageViewModel>(null);
            }
        }
    }
}
