/*
 * Drives the app's side menu and toolbar: it builds the menu items, tracks which item matches the
 * current page, and decides which entries are enabled from the sign-in state, the platform and a
 * key/value setup list fetched from the network. Auth service events update IsAuthorized and
 * UserInfo and rerun the setup check. Navigation events move the selection highlight, and event
 * bus messages close modal windows. The constructor wires these subscriptions and builds the
 * toolbar, then InitModels loads settings, runs the setup check, creates the menu items and
 * finally logs out or checks for an existing sign-in. The setup list is cached in
 * UIHelper.SetupCollection so later checks reuse it, and the registration texts are copied to
 * BookUtilities.
 */
using System.Linq;
using System.Threading.Tasks;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Bookmarks;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.Notes;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Services.Settings;
using Mivovan.Forms.Core.Services;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;
using System;

namespace Mivovan.ViewModels
{
  public class RootViewModel : BaseViewModel, IEventBusSubscriber
  {
    public event EventHandler CloseModalEvent;
    public event EventHandler LeftMenuItemCicked;
    public event EventHandler UpdatePanelState;

    private readonly INavigationService _navigationService;
    private readonly INetworkService _networkService;
    private readonly IAuthService _authService;
    private readonly IAppSettings _appSettings;
    private readonly IAppVersion _appVersion;
    private readonly IAppConst _appConst;
    private readonly IEventBusManager _eventBus;
    private readonly IRepository _repository;

    /// <summary>
    /// These default items are placeholders until InitModels replaces each one with a titled item
    /// carrying its navigation command.
    /// </summary>
    private MenuItemViewModel _demoMenuItem = new MenuItemViewModel();
    private MenuItemViewModel _schoobagMenuItem = new MenuItemViewModel();
    private MenuItemViewModel _shopMenuItem = new MenuItemViewModel();
    private MenuItemViewModel _settingsMenuItem = new MenuItemViewModel();
    private MenuItemViewModel _activateCodeMenuItem = new MenuItemViewModel();
    private MenuItemViewModel _helpMenuItem = new MenuItemViewModel();

    private bool _authEnabled = true;
    private bool _schoolbagEnabled = true;
    private bool _demoEnabled = false;
    /// <summary>
    /// Help starts enabled everywhere except iOS; CheckApiSettings may later overwrite this from
    /// the sign-in state and the setup list.
    /// </summary>
    private bool _helpEnabled = Device.OS != TargetPlatform.iOS;
    private bool _activationCodeEnabled = false;
    private bool _shopEnabled = false;
    private bool _isAuthorized;
    private UserInfo _userInfo;
    /// <summary>
    /// The registration suffixes start non-empty and are blanked on iOS by CheckApiSettings unless
    /// the setup list enables in-app purchase for the current build.
    /// </summary>
    private string _regTitle = " / Регистрация";
    private string _regText = " или зарегистрируйтесь";
    private bool _isToolbarControlVisible = true;
    private ToolbarViewModel _toolbarViewModel;

    public RootViewModel(INavigationService navigationService,
      INetworkService networkService,
      IAuthService authService,
      IEventBusManager eventBus,
      IAppSettings appSettings,
      IAppConst appConst,
      IAppVersion appVersion,
      INoteSyncService noteSyncService,
      IBookmarkSyncService bookmarkSyncService,
      IThreadService threadService,
      IRepository repository)
    {
      this._navigationService = navigationService;
      this._networkService = networkService;
      _authService = authService;
      _appSettings = appSettings;
      _appConst = appConst;
      _appVersion = appVersion;
      _repository = repository;
      this._eventBus = eventBus;

      // Removing each handler before adding it keeps one subscription per handler on this
      // instance; removing a handler that was never added does nothing.
      this._authService.OnAutorizeChange -= AuthService_OnAutorizeChange;
      this._authService.UserInfoChange -= AuthService_OnUserInfoChange;
      this._navigationService.OnNavigationChanged -= NavigationService_OnNavigationChanged;
      this._authService.OnAutorizeChange += AuthService_OnAutorizeChange;
      this._authService.UserInfoChange += AuthService_OnUserInfoChange;
      this._navigationService.OnNavigationChanged += NavigationService_OnNavigationChanged;
      // Both message types reach MessageReceived, which acts only on CloseModalWindowMessage.
      this._eventBus.Subscribe<CloseModalWindowMessage>(this);
      this._eventBus.Subscribe<UserInfo>(this);

      // The toolbar's back button pops the navigation stack, and its menu button raises
      // UpdatePanelState so the view can open or close the side panel.
      _toolbarViewModel = new ToolbarViewModel(_authService, threadService);
      _toolbarViewModel.BackClick = new ActionCommand(BackClick);
      _toolbarViewModel.MenuClick = new ActionCommand(NavigateClick);

      // InitModels starts the one fetch-and-notify pass of the start.
      InitModels();
    }

    /// <summary>
    /// Like every setter in this class, this one raises PropertyChanged only when the new value
    /// differs from the current one, so reassigning an equal value triggers no binding update.
    /// </summary>
    public MenuItemViewModel DemoMenuItem
    {
      get { return _demoMenuItem; }
      set
      {
        if (Equals(_demoMenuItem, value))
          return;

        _demoMenuItem = value;
        OnPropertyChanged("DemoMenuItem");
      }
    }

    public MenuItemViewModel SchoobagMenuItem
    {
      get { return _schoobagMenuItem; }
      set
      {
        if (Equals(_schoobagMenuItem, value))
          return;

        _schoobagMenuItem = value;
        OnPropertyChanged("SchoobagMenuItem");
      }
    }

    public MenuItemViewModel ShopMenuItem
    {
      get { return _shopMenuItem; }
      set
      {
        if (Equals(_shopMenuItem, value))
          return;

        _shopMenuItem = value;
        OnPropertyChanged("ShopMenuItem");
      }
    }

    public MenuItemViewModel SettingsMenuItem
    {
      get { return _settingsMenuItem; }
      set
      {
        if (Equals(_settingsMenuItem, value))
          return;

        _settingsMenuItem = value;
        OnPropertyChanged("SettingsMenuItem");
      }
    }

    public MenuItemViewModel ActivateCodeMenuItem
    {
      get { return _activateCodeMenuItem; }
      set
      {
        if (Equals(_activateCodeMenuItem, value))
          return;

        _activateCodeMenuItem = value;
        OnPropertyChanged("ActivateCodeMenuItem");
      }
    }

    public MenuItemViewModel HelpMenuItem
    {
      get { return _helpMenuItem; }
      set
      {
        if (Equals(_helpMenuItem, value))
          return;

        _helpMenuItem = value;
        OnPropertyChanged("HelpMenuItem");
      }
    }

    public bool IsAuthorized
    {
      get { return _isAuthorized; }
      set
      {
        if (_isAuthorized == value)
          return;

        _isAuthorized = value;
        OnPropertyChanged("IsAuthorized");
      }
    }

    public bool AuthEnabled
    {
      get { return _authEnabled; }
      set
      {
        if (_authEnabled == value)
          return;

        _authEnabled = value;
        OnPropertyChanged("AuthEnabled");
      }
    }

    public bool SchoolbagEnabled
    {
      get { return _schoolbagEnabled; }
      set
      {
        if (_schoolbagEnabled == value)
          return;

        _schoolbagEnabled = value;
        OnPropertyChanged("SchoolbagEnabled");
      }
    }

    public bool DemoEnabled
    {
      get { return _demoEnabled; }
      set
      {
        if (_demoEnabled == value)
          return;

        _demoEnabled = value;
        OnPropertyChanged("DemoEnabled");
      }
    }

    public bool HelpEnabled
    {
      get { return _helpEnabled; }
      set
      {
        if (_helpEnabled == value)
          return;

        _helpEnabled = value;
        OnPropertyChanged("HelpEnabled");
      }
    }

    public bool ActivationCodeEnabled
    {
      get { return _activationCodeEnabled; }
      set
      {
        if (_activationCodeEnabled == value)
          return;

        _activationCodeEnabled = value;
        OnPropertyChanged("ActivationCodeEnabled");
      }
    }

    public bool ShopEnabled
    {
      get { return _shopEnabled; }
      set
      {
        if (_shopEnabled == value)
          return;

        _shopEnabled = value;
        OnPropertyChanged("ShopEnabled");
      }
    }

    public UserInfo UserInfo
    {
      get { return _userInfo; }
      set
      {
        if (Equals(_userInfo, value))
          return;

        _userInfo = value;
        OnPropertyChanged("UserInfo");
      }
    }

    public string RegTitle
    {
      get { return _regTitle; }
      set
      {
        if (string.Equals(_regTitle, value))
          return;

        _regTitle = value;
        OnPropertyChanged("RegTitle");
      }
    }

    public string RegText
    {
      get { return _regText; }
      set
      {
        if (string.Equals(_regText, value))
          return;

        _regText = value;
        OnPropertyChanged("RegText");
      }
    }

    public bool IsToolbarControlVisible
    {
      get { return _isToolbarControlVisible; }
      set
      {
        if (_isToolbarControlVisible == value)
          return;

        _isToolbarControlVisible = value;
        OnPropertyChanged("IsToolbarControlVisible");
      }
    }

    public ToolbarViewModel ToolbarViewModel
    {
      get { return _toolbarViewModel; }
    }

    /// <summary>
    /// Maps the page view model type just navigated to onto its menu item and highlights only that
    /// item. A type that is already highlighted, a null type, or a type with no menu item here
    /// (ActivationPageViewModel, for example) leaves the selection as it is.
    /// </summary>
    private void NavigationService_OnNavigationChanged(object sender, Type e)
    {
      if (e == null)
        return;

      if (e == typeof(DemoPageViewModel) && DemoMenuItem.IsSelected == false)
      {
        DeselectAll();
        DemoMenuItem.IsSelected = true;
      }

      else if (e == typeof(SchoolbagPageViewModel) && SchoobagMenuItem.IsSelected == false)
      {
        DeselectAll();
        SchoobagMenuItem.IsSelected = true;
      }

      else if (e == typeof(ShopPageViewModel) && ShopMenuItem.IsSelected == false)
      {
        DeselectAll();
        ShopMenuItem.IsSelected = true;
      }

      else if (e == typeof(SettingsPageViewModel) && SettingsMenuItem.IsSelected == false)
      {
        DeselectAll();
        SettingsMenuItem.IsSelected = true;
      }

      else if (e == typeof(HelpPageViewModel) && HelpMenuItem.IsSelected == false)
      {
        DeselectAll();
        HelpMenuItem.IsSelected = true;
      }
    }

    /// <summary>
    /// ActivateCodeMenuItem is not reset here, and no navigation type above selects it.
    /// </summary>
    private void DeselectAll()
    {
      DemoMenuItem.IsSelected = false;
      ShopMenuItem.IsSelected = false;
      SchoobagMenuItem.IsSelected = false;
      SettingsMenuItem.IsSelected = false;
      HelpMenuItem.IsSelected = false;
    }

    /// <summary>
    /// Called by the auth service on sign-in and sign-out; it reloads the stored user and reruns
    /// the setup check so the enabled flags follow the new state.
    /// </summary>
    private void AuthService_OnAutorizeChange(object sender, bool e)
    {
      IsAuthorized = e;

      if (IsAuthorized)
      {
        // On sign-in the stored user is loaded and empty name or role fields get placeholder text,
        // so the menu header never shows blanks. On sign-out UserInfo keeps its last value.
        UserInfo = _authService.GetUserInfoFromDb();

        if (UserInfo != null)
        {
          if (string.IsNullOrEmpty(UserInfo.FirstName))
            UserInfo.FirstName = "Пользователь";

          if (string.IsNullOrEmpty(UserInfo.Role))
            UserInfo.Role = "Роль";
        }
      }

      // The returned task is not awaited: the check runs synchronously up to its first await, and
      // the rest finishes later on its own.
      CheckApiSettings();
    }

    /// <summary>
    /// Fetches the setup list once if the cache is empty, reads the platform's current version and
    /// feature switches, sets the menu flags and registration texts, and may show a notice or
    /// update dialog. If the fetch fails, the exception is swallowed, and on a non-iOS platform the
    /// flags still follow the sign-in state.
    /// </summary>
    private async Task CheckApiSettings()
    {
      var setupCollection = UIHelper.SetupCollection;
      var currentVersion = "";
      var inappPurchase = "";
      var activationKey = "";
      var notifyEnable = "";
      var notifyUpdateMessage = "";
      var notifyGrandAlarmMessage = "";
      var notifyOnlyOldBuilds = "";
      var packageVersion = _appVersion.GetApplicationVersionWithDot();

      // The network is queried only while the cache is null or empty, so a successful fetch is
      // reused by every later call.
      if (UIHelper.SetupCollection == null || UIHelper.SetupCollection.Count < 1)
      {
        try
        {
          UIHelper.SetupCollection = await _networkService.GetSetupCollection();
        }
        catch (Exception)
        {
        }
      }

      setupCollection = UIHelper.SetupCollection;

      if (setupCollection != null && setupCollection.Count > 0)
      {
        // Only the WPF, iOS and Android platforms look up a current version; on any other platform
        // currentVersion stays empty, and the version-based notice below is skipped.
        if (Device.RuntimePlatform == "WPF")
          currentVersion = setupCollection.FirstOrDefault(x => x.Key == "current_wpf_version")?.Value;
        else if (Device.RuntimePlatform == "iOS")
          currentVersion = setupCollection.FirstOrDefault(x => x.Key == "current_ios_version")?.Value;
        else if (Device.RuntimePlatform == "Android")
          currentVersion = setupCollection.FirstOrDefault(x => x.Key == "current_android_version")?.Value;
          
        // A missing key leaves its variable null, and null never equals "true", so the matching
        // feature stays off.
        inappPurchase = setupCollection.FirstOrDefault(x => x.Key == "inapp_purchase")?.Value;
        activationKey = setupCollection.FirstOrDefault(x => x.Key == "key")?.Value;
        notifyEnable = setupCollection.FirstOrDefault(x => x.Key == "notify_enable")?.Value;
        notifyUpdateMessage = setupCollection.FirstOrDefault(x => x.Key == "notify_update_message")?.Value;
        notifyGrandAlarmMessage = setupCollection.FirstOrDefault(x => x.Key == "notify_grand_alarm_message")?.Value;
        notifyOnlyOldBuilds = setupCollection.FirstOrDefault(x => x.Key == "notify_only_old_builds")?.Value;
      }

      // Outside iOS the switches in the setup list are ignored: Demo depends only on running on
      // Android, and Shop, Activation and Help follow the sign-in state.
      if(Device.RuntimePlatform != "iOS")
      {
        RegTitle = " / Регистрация";
        RegText = " или зарегистрируйтесь";
        DemoEnabled = Device.RuntimePlatform == "Android";
        ShopEnabled = _authService.IsAuthorize;
        ActivationCodeEnabled = _authService.IsAuthorize;
        HelpEnabled = _authService.IsAuthorize;
      }
      else
      {
        RegTitle = "";
        RegText = "";

        // On iOS with no setup list, the flags keep their earlier values and only the registration
        // texts are blanked.
        if (setupCollection != null && setupCollection.Count > 0)
        {
          // Example: package "1.2.0" equals current_ios_version "1.2.0", inapp_purchase is "false"
          // and key is "true". Shop and Help are left unchanged, Activation follows sign-in, the
          // registration texts stay empty and Demo is off. If the two versions differ, every
          // feature is opened instead.
          if(packageVersion == currentVersion)
          {
            if (inappPurchase == "true")
            {
              ShopEnabled = _authService.IsAuthorize;
              HelpEnabled = _authService.IsAuthorize;
            }

            if (activationKey == "true")
              ActivationCodeEnabled = _authService.IsAuthorize;

            var isPurchaseEnabled = inappPurchase == "true";

            RegTitle = isPurchaseEnabled ? " / Регистрация" : "";
            RegText = isPurchaseEnabled ? " или зарегистрируйтесь" : "";
            DemoEnabled = isPurchaseEnabled;
          }
          else
          {
            DemoEnabled = true;
            ShopEnabled = _authService.IsAuthorize;
            ActivationCodeEnabled = _authService.IsAuthorize;
            HelpEnabled = _authService.IsAuthorize;
          }
        }
      }

      // These static copies let other code read the registration texts this check chose.
      BookUtilities.RegTitle = RegTitle;
      BookUtilities.RegText = RegText;

      // Values are compared as exact, case-sensitive strings. With notify_enable "true", "false"
      // in notify_only_old_builds shows the alarm message to every build, "true" shows the update
      // message only to older builds, and any other value shows nothing.
      if(notifyEnable == "true")
      {
        if (notifyOnlyOldBuilds == "false")
          await ShowNotify(notifyGrandAlarmMessage, DialogModalType.Notify);
        else
        {
          if (notifyOnlyOldBuilds == "true" && !string.IsNullOrEmpty(currentVersion))
          {
            // Example: API version "1.3.0" compared with package "1.2.5" gives a positive
            // CompareTo, so the update dialog opens; with equal versions, nothing is shown.
            var existVersionFromApi = new Version(currentVersion);
            var currentPackegeVersion = new Version(packageVersion);

            if(existVersionFromApi.CompareTo(currentPackegeVersion) > 0)
              await ShowNotify(notifyUpdateMessage, DialogModalType.Update);
          }
        }
      }
    }

    /// <summary>
    /// Opens the dialog modal with the given text and type. Outside iOS it first waits 1.5 seconds.
    /// </summary>
    private async Task ShowNotify(string notifyMessage, DialogModalType type)
    { 
      if(Device.RuntimePlatform != "iOS")
        await Task.Delay(1500);

      var modalMessage = new DialogModalMessage()
      {
        Message = notifyMessage,
        Type = type
      };

      _navigationService.NavigateModal<DialogModalPageViewModel>(modalMessage);
    }

    /// <summary>
    /// A null user is ignored. Otherwise the incoming object itself gets the placeholder name and
    /// role before being assigned, so the sender sees these values too.
    /// </summary>
    private void AuthService_OnUserInfoChange(object sender, UserInfo e)
    {
      if (e != null)
      {
        if (string.IsNullOrEmpty(e.FirstName))
          e.FirstName = "Пользователь";

        if (string.IsNullOrEmpty(e.Role))
          e.Role = "Роль";

        UserInfo = e;
      }
    }

    private void BackClick()
    {
      _navigationService.GoBack();
    }

    private void NavigateClick()
    {
        UpdatePanelState?.Invoke(this, null);
    }

    /// <summary>
    /// Other message types, including UserInfo, fall through without action.
    /// </summary>
    public void MessageReceived(object message)
    {
      if (message is CloseModalWindowMessage)
        CloseModalWindow();
    }

    protected virtual void OnCloseModalEvent()
    {
      CloseModalEvent?.Invoke(this, EventArgs.Empty);
    }

    private void CloseModalWindow()
    {
      OnCloseModalEvent();
    }

    /// <summary>
    /// Settings load blocks until they finish, so Settings.IsBackFromBag and anything
    /// CheckApiSettings reads are ready before use.
    /// </summary>
    private void InitModels()
    {
      _appSettings.LoadSettings().GetAwaiter().GetResult();

      // This pass starts before the menu items exist; the flags it sets are this view model's own.
      CheckApiSettings();

      // Each command raises LeftMenuItemCicked with a null sender before navigating, so the view
      // can react (for example by closing the panel) ahead of the page change.
      SchoobagMenuItem = new MenuItemViewModel
      {
        Title = "Портфель",
        IconSource = "e",
        OpenCommand = new ActionCommand(() =>
        {
          LeftMenuItemCicked?.Invoke(null, new EventArgs());
          _navigationService.Navigate<SchoolbagPageViewModel>();
        })
      };

      DemoMenuItem = new MenuItemViewModel
      {
        Title = "Демоверсии",
        IconSource = "e",
        OpenCommand = new ActionCommand(() =>
        {
          LeftMenuItemCicked?.Invoke(null, new EventArgs());
          _navigationService.Navigate<DemoPageViewModel>();
        })
      };

      ShopMenuItem = new MenuItemViewModel
      {
        Title = "Магазин",
        IconSource = "X",
        OpenCommand = new ActionCommand(() =>
        {
          LeftMenuItemCicked?.Invoke(null, new EventArgs());
          _navigationService.Navigate<ShopPageViewModel>();
        })
      };

      // Settings and activation open as modal pages, while the other items use ordinary
      // navigation.
      SettingsMenuItem = new MenuItemViewModel
      {
        Title = "Настройки",
        IconSource = "e",
        OpenCommand = new ActionCommand(() =>
        {
          LeftMenuItemCicked?.Invoke(null, new EventArgs());
          _navigationService.NavigateModal<SettingsPageViewModel>();
        })
      };

      ActivateCodeMenuItem = new MenuItemViewModel
      {
        Title = "Активировать код",
        IconSource = "Y",
        OpenCommand = new ActionCommand(() =>
        {
          LeftMenuItemCicked?.Invoke(null, new EventArgs());
          _navigationService.NavigateModal<ActivationPageViewModel>();
        })
      };

      HelpMenuItem = new MenuItemViewModel
      {
        Title = "Помощь",
        IconSource = "D",
        OpenCommand = new ActionCommand(() =>
        {
          LeftMenuItemCicked?.Invoke(null, new EventArgs());
          _navigationService.Navigate<HelpPageViewModel>();
        })
      };

      // When IsBackFromBag is set, the session is logged out; otherwise any existing sign-in is
      // checked. Both run only after the menu items exist.
      if (_appSettings.Settings.IsBackFromBag)
      {
        _authService.Logout();
      } else
      {
        _authService.CheckForAuthorize();
      }
    }

    /// <summary>
    /// Adds nothing to the base Clear, which itself does nothing.
    /// </summary>
    public override void Clear()
    {
      base.Clear();
    }
  }
}
