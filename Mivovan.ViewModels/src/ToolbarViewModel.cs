/*
 * Holds the state a toolbar view binds to: visibility flags, title, logo, the navigation icon, the
 * user's name and avatar, and commands that other code sets. It listens to two auth service
 * events. An authorization change sets IsAuthorized, and a user info change fills in the name,
 * avatar and menu title on the main thread. NavigationClickCommand is created once and dispatches
 * to BackClick or MenuClick according to NavigationButtonState, so callers set those commands and
 * that state rather than replacing the navigation command. Every setter skips the notification
 * when the value is equal, and string properties compare case-insensitively under the current
 * culture.
 */
using System;
using System.Collections.ObjectModel;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Helper;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.ViewModels.PageViewModel.ToolbarItems;

namespace Mivovan.ViewModels
{
    public class ToolbarViewModel : BaseViewModel
    {
        private readonly IAuthService _authService;

        private UserInfo _userInfo;
        private ObservableCollection<IToolbarItem> _toolbarItems = new ObservableCollection<IToolbarItem>();

        /// <summary>
        /// The initial values depend on the display size: on a small display the first name starts
        /// hidden and the smaller logo file is chosen.
        /// </summary>
        private bool _firstNameVisible = !DisplayMetric.IsSmallDisplay;
		private bool _isNavigationIconVisible = true;
		private bool _isAuthorized;
        private bool _isToolbarControlVisible = true;
        private bool _isAutorizationViewViewVisible = true;
        private bool _isCenterViewVisible = true;
        private bool _isNavigationViewVisible = true;
        private bool _isDeviderVisible = true;
        private bool _isLogoVisible = true;
        private NavigationIconState _navigationButtonState = NavigationIconState.Menu;
        private bool _avaVisible = true;
	    private string _logoFileName = DisplayMetric.IsSmallDisplay ? "mobile_logo.png" : "logo.png";
        private string _title;
        private bool _isTitleVisible;
	    private string _firstName;
	    private string _avatar;
	    private bool _isReadingMode;
        private string _userMenuTitle;

        /// <summary>
        /// These commands start null and are assigned through their properties by other code;
        /// NavigationClick and the bound view tolerate a null command only where the ?. call is
        /// used.
        /// </summary>
        private ActionCommand _navigationClickCommand;
	    private ActionCommand _backClick;
	    private ActionCommand _menuClick;
	    private ActionCommand _openBookSettingsCommand;
	    private ActionCommand _openBookSearchCommand;
	    private BookmarkViewModel _bookmarks;
        /// <summary>
        /// Used to move user info updates onto the main thread before bound properties change.
        /// </summary>
        private readonly IThreadService _threadService;
        private ActionCommand _openMobileBookInfoCommand;

        public ToolbarViewModel(IAuthService authService, IThreadService threadService)
        {
            _authService = authService;
            _threadService = threadService;
            // The auth service's events keep a reference to this instance for as long as the
            // handlers stay attached.
            _authService.OnAutorizeChange += _authService_OnAutorizeChange;
            _authService.UserInfoChange += _authService_UserInfoChange;
            // Assigned once here; the navigation button always runs NavigationClick, which chooses
            // the real action at click time.
            NavigationClickCommand = new ActionCommand(NavigationClick);
        }

        private void NavigationClick()
        {
            // Reads the state at the moment of the click; any state other than BackIcon or Menu
            // does nothing, and a null BackClick or MenuClick also makes the click a no-op.
            switch (NavigationButtonState)
            {
                case NavigationIconState.BackIcon:
                    BackClick?.Execute(null);
                    break;
                case NavigationIconState.Menu:
                    MenuClick?.Execute(null);
                    break;
            }
        }

        private void _authService_UserInfoChange(object sender, UserInfo e)
        {
            // A null user info is ignored, so the previously shown name and avatar stay in place.
            if (e != null)
            {
                GetFirstName(e);
            }
        }

        private void GetFirstName(UserInfo userInfo)
        {
            if (userInfo != null)
            {
                // UserInfo is set on the calling thread, while the display strings below are set
                // later on the main thread through the thread service.
                UserInfo = userInfo;
                _threadService.InvokeOnMainThread(delegate {
                    FirstName = userInfo.FirstName;
                    Avatar = userInfo.AvatarUrl;
                    // Hides the avatar when the URL is null or empty.
                    AvaVisible = !String.IsNullOrEmpty(userInfo.AvatarUrl);
                    // String concatenation treats null as empty, so a FirstName of "A" with a null
                    // LastName gives "A " with a trailing space.
                    UserMenuTitle = userInfo.FirstName + " " + userInfo.LastName;
                });
            }
        }

        public UserInfo UserInfo
        {
            get { return _userInfo; }
            set
            {
                if (Equals(_userInfo, value))
                {
                    return;
                }
                _userInfo = value;
                OnPropertyChanged(nameof(UserInfo));
            }
        }

        public bool IsReadingMode
        {
            get { return _isReadingMode; }
            set
            {
                if (_isReadingMode == value)
                {
                    return;
                }
                _isReadingMode = value;
                OnPropertyChanged(nameof(IsReadingMode));
            }
        }

        public string UserMenuTitle
        {
            get { return _userMenuTitle; }
            set
            {
                // Because of the case-insensitive check, changing "a b" to "A B" raises no
                // notification, and the old casing stays on screen.
                if (String.Equals(_userMenuTitle, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
                _userMenuTitle = value;
                OnPropertyChanged(nameof(UserMenuTitle));
            }
        }

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                // The same case-insensitive rule applies here, so a change in letter case alone is
                // not shown.
                if (String.Equals(_firstName, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
                _firstName = value;
                OnPropertyChanged(nameof(FirstName));
            }
        }

        public bool FirstNameVisible
        {
            get { return _firstNameVisible; }
            set
            {
                if (_firstNameVisible == value)
                {
                    return;
                }
                _firstNameVisible = value;
                OnPropertyChanged(nameof(FirstNameVisible));
            }
        }

        public string Avatar
        {
            get { return _avatar; }
            set
            {
                // Avatar URLs that differ only in letter case are treated as equal and do not
                // trigger a reload notification.
                if (String.Equals(_avatar, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
                _avatar = value;
                OnPropertyChanged(nameof(Avatar));
            }
        }

        public bool AvaVisible
        {
            get { return _avaVisible; }
            set
            {
                if (_avaVisible == value)
                {
                    return;
                }
                _avaVisible = value;
                OnPropertyChanged(nameof(AvaVisible));
            }
        }

        private void _authService_OnAutorizeChange(object sender, bool e)
        {
            // Unlike user info changes, this value is set directly on the thread that raised the
            // event, without going through the thread service.
            IsAuthorized = e;
        }

        public bool IsAuthorized
        {
            get { return _isAuthorized; }
            set
            {
                if (_isAuthorized == value)
                {
                    return;
                }
                _isAuthorized = value;
                OnPropertyChanged(nameof(IsAuthorized));
            }
        }

        public bool IsToolbarControlVisible
        {
            get { return _isToolbarControlVisible; }
            set
            {
                if (_isToolbarControlVisible == value)
                {
                    return;
                }
                _isToolbarControlVisible = value;
                OnPropertyChanged(nameof(IsToolbarControlVisible));
            }
        }

        public bool IsAutorizationViewViewVisible
        {
            get { return _isAutorizationViewViewVisible; }
            set
            {
                if (_isAutorizationViewViewVisible == value)
                {
                    return;
                }
                _isAutorizationViewViewVisible = value;
                OnPropertyChanged(nameof(IsAutorizationViewViewVisible));
            }
        }

        public bool IsCenterViewVisible
        {
            get { return _isCenterViewVisible; }
            set
            {
                if (_isCenterViewVisible == value)
                {
                    return;
                }
                _isCenterViewVisible = value;
                OnPropertyChanged(nameof(IsCenterViewVisible));
            }
        }

        public bool IsNavigationViewVisible
        {
            get { return _isNavigationViewVisible; }
            set
            {
                if (_isNavigationViewVisible == value)
                {
                    return;
                }
                _isNavigationViewVisible = value;
                OnPropertyChanged(nameof(IsNavigationViewVisible));
            }
        }

        public bool IsDeviderVisible
        {
            get { return _isDeviderVisible; }
            set
            {
                if (_isDeviderVisible == value)
                {
                    return;
                }
                _isDeviderVisible = value;
                OnPropertyChanged(nameof(IsDeviderVisible));
            }
        }

        /// <summary>
        /// Appends to the current collection instance; ObservableCollection allows duplicates, so
        /// adding the same item twice shows it twice.
        /// </summary>
        public void AddView(IToolbarItem toolbarItem)
        {
            ToolbarItems.Add(toolbarItem);
        }

        /// <summary>
        /// Empties the whole ToolbarItems collection, which raises a single reset notification for
        /// bound views.
        /// </summary>
        public void Clear(ToolbarItemPosition position = ToolbarItemPosition.Left)
        {
            ToolbarItems.Clear();
        }

        /// <summary>
        /// AddView, RemoveView and Clear change the current instance in place; assigning a
        /// different collection here notifies views to rebind.
        /// </summary>
        public ObservableCollection<IToolbarItem> ToolbarItems
        {
            get { return _toolbarItems; }
            set
            {
                if (Equals(_toolbarItems, value))
                {
                    return;
                }
                _toolbarItems = value;
                OnPropertyChanged(nameof(ToolbarItems));
            }
        }

		public string Title
		{
			get { return _title; }
			set
			{
				// Titles that differ only in letter case count as equal, so the first casing set
				// stays visible.
				if (String.Equals(_title, value, StringComparison.CurrentCultureIgnoreCase))
				{
					return;
				}
				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}

	    public bool IsTitleVisible
	    {
		    get { return _isTitleVisible; }
		    set
		    {
				if (_isTitleVisible == value)
				{
					return;
				}
				_isTitleVisible = value;
				OnPropertyChanged(nameof(IsTitleVisible));
		    }
	    }

		public bool IsLogoVisible
		{
			get { return _isLogoVisible; }
			set
			{
				if (_isLogoVisible == value)
				{
					return;
				}
				_isLogoVisible = value;
				OnPropertyChanged(nameof(IsLogoVisible));
			}
		}

	    public string LogoFileName
	    {
		    get { return _logoFileName; }
		    set
		    {
				// File names that differ only in letter case are treated as the same logo.
				if (String.Equals(_logoFileName, value, StringComparison.CurrentCultureIgnoreCase))
				{
					return;
				}
				_logoFileName = value;
				OnPropertyChanged(nameof(LogoFileName));
			}
	    }

	    /// <summary>
	    /// NavigationClick reads this value to decide between BackClick and MenuClick, so it should
	    /// be set before the user can press the button.
	    /// </summary>
	    public NavigationIconState NavigationButtonState
        {
	        get { return _navigationButtonState; }
	        set
	        {
				if (_navigationButtonState == value)
				{
					return;
				}
				_navigationButtonState = value;
				OnPropertyChanged(nameof(NavigationButtonState));
			}
	    }

		public bool IsNavigationIconVisible
		{
			get { return _isNavigationIconVisible; }
			set
			{
				if (_isNavigationIconVisible == value)
				{
					return;
				}
				_isNavigationIconVisible = value;
				OnPropertyChanged(nameof(IsNavigationIconVisible));
			}
		}

	    public ActionCommand NavigationClickCommand
	    {
		    get { return _navigationClickCommand; }
		    set
		    {
				if (Equals(_navigationClickCommand, value))
				{
					return;
				}
				_navigationClickCommand = value;
				OnPropertyChanged(nameof(NavigationClickCommand));
			}
	    }

	    /// <summary>
	    /// Run by NavigationClick when the state is BackIcon; leaving it null makes the back click
	    /// do nothing.
	    /// </summary>
	    public ActionCommand BackClick
	    {
		    get { return _backClick; }
		    set
		    {
				if (Equals(_backClick, value))
				{
					return;
				}
				_backClick = value;
				OnPropertyChanged(nameof(BackClick));
			}
	    }

	    /// <summary>
	    /// Run by NavigationClick when the state is Menu; leaving it null makes the menu click do
	    /// nothing.
	    /// </summary>
	    public ActionCommand MenuClick
	    {
		    get { return _menuClick; }
		    set
		    {
				if (Equals(_menuClick, value))
				{
					return;
				}
				_menuClick = value;
				OnPropertyChanged(nameof(MenuClick));
			}
	    }

	    public ActionCommand OpenBookSettingsCommand
	    {
		    get { return _openBookSettingsCommand; }
		    set
		    {
				if (Equals(_openBookSettingsCommand, value))
				{
					return;
				}
				_openBookSettingsCommand = value;
				OnPropertyChanged(nameof(OpenBookSettingsCommand));
			}
	    }

	    public ActionCommand OpenBookSearchCommand
	    {
		    get { return _openBookSearchCommand; }
		    set
		    {
				if (Equals(_openBookSearchCommand, value))
				{
					return;
				}
				_openBookSearchCommand = value;
				OnPropertyChanged(nameof(OpenBookSearchCommand));
			}
	    }

	    public BookmarkViewModel Bookmarks
	    {
		    get { return _bookmarks; }
		    set
		    {
				if (Equals(_bookmarks, value))
				{
					return;
				}
				_bookmarks = value;
				OnPropertyChanged(nameof(Bookmarks));				
			}
	    }

	    public ActionCommand OpenMobileBookInfoCommand
	    {
		    get { return _openMobileBookInfoCommand; }
		    set
		    {
				if (Equals(_openMobileBookInfoCommand, value))
				{
					return;
				}
				_openMobileBookInfoCommand = value;
				OnPropertyChanged(nameof(OpenMobileBookInfoCommand));
			}
	    }

        /// <summary>
        /// ObservableCollection.Remove takes out only the first matching occurrence and does
        /// nothing if the item is absent.
        /// </summary>
        public void RemoveView(IToolbarItem toolbarItem)
        {
            ToolbarItems.Remove(toolbarItem);
        }
    }
}
