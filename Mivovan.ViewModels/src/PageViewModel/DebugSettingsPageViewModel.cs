/*
 * Backs the developer settings page, where the API address, port and external-content flag are
 * edited against the stored debug settings. Each navigation to the page awaits a settings load,
 * then copies the stored values into bindable properties. The preset commands only change the
 * address in memory. Saving writes a new debug settings object, persists it, points the app's base
 * URL at the address and closes the modal. Cancelling closes the modal without writing. The next
 * visit reloads the stored values, so unsaved edits are dropped. A separate command opens a typed
 * link in the reader, but only for an authorized user and only when the link lies under the
 * current base URL.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.ViewModels.PageViewModel
{
	public class DebugSettingsPageViewModel : BasePageViewModel
	{
	    public override string PageName { get; } = "Настройки разработчика";
        private readonly IEventBusManager _messagingCenter;
	    private readonly IAppSettings _appSettings;
	    private readonly IAppConst _appConst;
	    private readonly IAuthService _authService;
	    private bool _isAPISet;

	    private bool _isExtEfuSet;
	    /// <summary>
	    /// Both start empty rather than null. EfuUrl is also reset to empty on every navigation to
	    /// and from the page.
	    /// </summary>
	    private string _path = "";
	    private string _efuUrl = "";
        private IFileManager _fileManager;

	    /// <summary>
	    /// Set once in the constructor. The private setter raises a change only when a different
	    /// command instance is assigned.
	    /// </summary>
	    public ActionCommand SetProdUrlCommand
	    {
	        get { return _setProdUrlCommand; }
	        private set
	        {
	            if(_setProdUrlCommand == value) return;
	            _setProdUrlCommand = value;
	            OnPropertyChanged();
	        }
	    }

	    public ActionCommand SetStageUrlCommand
	    {
	        get { return _setStageUrlCommand; }
	        private set
	        {
	            if (_setStageUrlCommand == value) return;
	            _setStageUrlCommand = value;
	            OnPropertyChanged();
	        }
	    }

	    public ActionCommand SetTestUrlCommand
	    {
	        get { return _setTestUrlCommand; }
	        private set
	        {
	            if (_setTestUrlCommand == value) return;
	            _setTestUrlCommand = value;
	            OnPropertyChanged();
	        }
	    }

	    /// <summary>
	    /// These get-only commands are bound to their handlers once in the constructor.
	    /// </summary>
	    public ActionCommand CancelSaveCommand { get; }
        public ActionCommand SaveSettingsCommand { get; }
	    public ActionCommand OpenDialogCommand { get;  }
	    public ActionCommand GoEfuCommand { get;  }
	    public ActionCommand SearchEfuCommand { get; }

        /// <summary>
        /// Only closes the modal. Edited fields stay in this view model and are overwritten from
        /// stored settings on the next OnNavigateTo.
        /// </summary>
        private void CancelSave()
        {
           _messagingCenter.Send(new CloseModalWindowMessage());
        }

	    /// <summary>
	    /// A null or empty result from the dialog is treated as cancelled, and the previous Path is
	    /// kept.
	    /// </summary>
	    private void OpenDialog()
	    {
	        var filename = _fileManager.OpenDialog();
	        if(!string.IsNullOrEmpty(filename))
	            Path = filename;
	    }

        /// <summary>
        /// The order matters. The settings object is replaced and persisted first, then BaseUrl
        /// changes, which GoEfu compares against, and the modal closes last.
        /// </summary>
        private void SaveSettings()
	    {
	        // A new DebugSettings instance is built from the three fields each time; the stored
	        // instance is not edited in place.
	        _appSettings.Settings.DebugSettings = new DebugSettings
	        {
	            APIUrl = APIAddress,
                APIPort = APIPort,
                IsExtEfu = IsExtEfuSet
	        };

	        _appSettings.SaveSettings();

	        _appConst.BaseUrl = APIAddress;

            _messagingCenter.Send(new CloseModalWindowMessage());
        }

	    private void GoEfu()
	    {
	        // The link is accepted only if BaseUrl is its leading text. For example, when BaseUrl
	        // is the stage address, only links on the stage host open. Any other input returns
	        // silently, with no message.
	        if (_authService.IsAuthorize && !string.IsNullOrEmpty(EfuUrl)
	            && EfuUrl.StartsWith(_appConst.BaseUrl))
	        {
	            // The same link serves as both the online and the local path. The reader opens
	            // with its toolbar disabled and accepts every navigation.
	            var param = new OpenBookInfo
	            {
	                OnlinePath = EfuUrl,
	                Path = EfuUrl,
	                Title = "Тестирование ЭФУ по ссылке",
	                ToolbarDisabled = true,
	                AcceptAllNavigations = true
	            };

	            _navigationService.Navigate<ReaderPageViewModel>(param);
	        }
	    }

        private void SearchEfu()
	    {
	        _navigationService.Navigate<BookSearchPageViewModel>();
	    }

	    /// <summary>
	    /// The three preset handlers copy an app constant into APIAddress. Nothing is persisted
	    /// until SaveSettings runs.
	    /// </summary>
	    private void SetProdApiUrl()
	    {
	        APIAddress = _appConst.ProdUrl;
	    }

	    private void SetStageApiUrl()
	    {
	        APIAddress = _appConst.StageUrl;
	    }

	    private void SetTestApiUrl()
	    {
	        APIAddress = _appConst.TestUrl;
	    }

	    public bool IsExtEfuSet
	    {
	        get { return _isExtEfuSet; }
	        set
	        {
	            if (_isExtEfuSet == value) return;
	            _isExtEfuSet = value;
	            OnPropertyChanged();
	        }
	    }
	    private string _aPIAddress;
	    public string APIAddress
	    {
	        get { return _aPIAddress; }
	        set
	        {
	            // Ordinal comparison means an identical string raises no property change. Strings
	            // differing only in case still count as different.
	            if (string.Equals(_aPIAddress, value, StringComparison.Ordinal)) return;
	            _aPIAddress = value;
	            OnPropertyChanged();
	        }
	    }
	    private string _aPIPort;
        public string APIPort
	    {
	        get { return _aPIPort; }
            set
	        {
	            if (string.Equals(_aPIPort, value, StringComparison.Ordinal)) return;
	            _aPIPort = value;
	            OnPropertyChanged();
	        }
	    }
	    public string Path
	    {
	        get { return _path; }
	        set
	        {
	            if (string.Equals(_path, value, StringComparison.Ordinal)) return;
	            _path = value;
	            OnPropertyChanged();
	        }
	    }

	    public string EfuUrl
	    {
	        get { return _efuUrl; }
	        set
	        {
	            if (string.Equals(_efuUrl, value, StringComparison.Ordinal)) return;
	            _efuUrl = value;
	            OnPropertyChanged();
	        }
	    }

	    private TextBoxState _aPIAddressState;
	    private TextBoxState _aPIPortState;
	    private TextBoxState _efuUrlState;
	    private ActionCommand _setProdUrlCommand;
	    private ActionCommand _setStageUrlCommand;
	    private ActionCommand _setTestUrlCommand;

	    public TextBoxState APIAddressState
	    {
	        get { return _aPIAddressState; }
	        set
	        {
	            if (_aPIAddressState == value) return;
	            _aPIAddressState = value;
	            OnPropertyChanged();
	        }
	    }

	    public TextBoxState APIPortState
	    {
	        get { return _aPIPortState; }
	        set
	        {
	            if (_aPIPortState == value) return;
	            _aPIPortState = value;
	            OnPropertyChanged();
	        }
	    }


	    public TextBoxState EfuUrlState
	    {
	        get { return _efuUrlState; }
	        set 
	        {
	            if (_efuUrlState == value) return;
	            _efuUrlState = value;
	            OnPropertyChanged();
	        }
	    }

	    /// <summary>
	    /// Each private handler is wrapped in an ActionCommand here, so the commands exist before
	    /// any binding reads them.
	    /// </summary>
	    public DebugSettingsPageViewModel(IEventBusManager messagingCenter, 
	                                            IAppSettings appSettings,
	                                            IAppConst appConst,
	                                            IAuthService authService, 
	                                            INavigationService navigationService,
	                                            IFileManager fileManager,
                                                IAnalytics analytics) : base(navigationService, analytics)
	    {
	        _messagingCenter = messagingCenter;
	        _appSettings = appSettings;
	        _appConst = appConst;
	        _authService = authService;
	        _fileManager =  fileManager;
            SetProdUrlCommand = new ActionCommand(SetProdApiUrl);
            SetStageUrlCommand = new ActionCommand(SetStageApiUrl);
            SetTestUrlCommand = new ActionCommand(SetTestApiUrl);
            SaveSettingsCommand = new ActionCommand(SaveSettings);
            CancelSaveCommand = new ActionCommand(CancelSave);
            OpenDialogCommand = new ActionCommand(OpenDialog);
            GoEfuCommand = new ActionCommand(GoEfu);
            SearchEfuCommand = new ActionCommand(SearchEfu);
        }

	    public override void Clear()
	    {
	        
	    }

	    /// <summary>
	    /// LoadSettings is awaited before DebugSettings is read, so the fields show the persisted
	    /// values. This code expects Settings.DebugSettings to be non-null after loading. The base
	    /// call comes last and receives no parameter.
	    /// </summary>
	    public override async Task OnNavigateTo(object param = null)
	    {
            EfuUrl = "";
            _analytics.LogEvent("open_debug_settings");
            await _appSettings.LoadSettings();

	        APIAddress = _appSettings.Settings.DebugSettings.APIUrl;
	        APIPort = _appSettings.Settings.DebugSettings.APIPort;

	        IsExtEfuSet = _appSettings.Settings.DebugSettings.IsExtEfu;
            await base.OnNavigateTo();
	    }

        public override async Task OnNavigateFrom()
        {
            // Clearing the link here keeps a typed link from reappearing on the next visit.
            EfuUrl = "";
            await base.OnNavigateFrom();
        }
	}
}
