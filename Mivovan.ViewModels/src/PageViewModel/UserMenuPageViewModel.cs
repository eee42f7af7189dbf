/*
 * User menu view model that adds profile, settings and logout commands to the inherited login,
 * activation and shop actions, and tracks whether the user is signed in. IsAuthorized is set from
 * the auth service at construction and then kept current by the service's authorization-change
 * event, so bound views update when the state changes elsewhere. The profile entry is hidden on
 * iOS.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.ViewModels.PageViewModel
{
    public class UserMenuPageViewModel : UserActionBaseViewModel
    {
        private bool _isAuthorized;

        public override string PageName { get; } = "Пользователь не авторизован";


        public UserMenuPageViewModel(INavigationService navigationService, IAuthService authService, IAppConst appConst, IAnalytics analytics) : base(navigationService, authService, appConst, analytics)
        {
            // A separate base instance, exposed through the UserActionBaseViewModel property, so
            // that views can bind to its commands as a nested context as well as to the inherited
            // ones.
            UserActionBaseViewModel = new UserActionBaseViewModel(navigationService, authService, appConst, analytics);
            GoToProfileCommand = new ActionCommand(GoToProfileCommandHadler);
            GoToSettingsCommand = new ActionCommand(GoToSettingsCommandHadler);
            GoToLogoutCommand = new ActionCommand(GoToLogoutCommandHadler);
            IsAuthorized = authService.IsAuthorize;
          
            // The event's flag becomes the new IsAuthorized value. The setter raises a
            // notification only when the value actually changes.
            authService.OnAutorizeChange += (sender, b) =>
            {
                IsAuthorized = b;
            };
        }

        public ActionCommand GoToProfileCommand { get; }
        public ActionCommand GoToSettingsCommand { get; }
        public ActionCommand GoToLogoutCommand { get; }

        private void GoToProfileCommandHadler()
        {
            _navigationService.Navigate<ProfilePageViewModel>(null);
        }

        private void GoToSettingsCommandHadler()
        {
            _navigationService.NavigateModal<SettingsPageViewModel>(null);
        }

        private void GoToLogoutCommandHadler()
        {
            // Nothing in this class changes here; IsAuthorized is updated only through the
            // OnAutorizeChange subscription.
            _authService.Logout();
        }

        public bool IsAuthorized
        {
            get { return _isAuthorized; }
            set
            {
                if (_isAuthorized == value) return;
                _isAuthorized = value;
                OnPropertyChanged(nameof(IsAuthorized));
            }
        }

        public bool IsProfileVisible => Device.OS != TargetPlatform.iOS;
        /// <summary>
        /// Paired with IsProfileVisible: the height is 47 on every platform but iOS and 0 on iOS,
        /// matching the hidden profile row.
        /// </summary>
        public double ProfileHeight
        {
            get
            {
                return Device.OS != TargetPlatform.iOS ? 47 : 0;
            }
        }

        public UserActionBaseViewModel UserActionBaseViewModel { get; }
    }
}
