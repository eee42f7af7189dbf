/*
 * The settings page view model loads the stored application settings into bindable properties,
 * lets the view edit them, and writes them back as one new settings object. OnNavigateTo fills the
 * properties from IAppSettings. SaveSettings checks the proxy address, rebuilds and persists the
 * settings, announces the list mode over the event bus and closes the modal window. The reset and
 * log commands do no work themselves: each opens a confirmation dialog and then closes the
 * settings window. The debug settings page opens only after repeated taps counted in instance
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.Settings;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Модель для страницы с настройками приложения
    /// </summary>
    public class SettingsPageViewModel : BasePageViewModel
    {
        private readonly IEventBusManager _eventBusManager;
        private readonly IAppSettings _appSettings;
        private readonly IAppVersion _appVersion;
        private readonly INetworkConnection _networkConnection;
        private readonly INetworkService _networkService;
        private readonly IAuthService _authService;
        private readonly ILogger _logger;
        /// <summary>
        /// Counts taps on the version number toward opening the debug settings page. It lives only
        /// in this instance and goes back to zero each time that page is opened.
        /// </summary>
        private int _debugClicksCount;

        public override string PageName => "Настройки";

        /// <summary>
        /// Конструктор
        /// </summary>
        public SettingsPageViewModel(IEventBusManager eventBusManager, IAppSettings appSettings, IAppVersion appVersion, INavigationService navigationService, INetworkConnection networkConnection, INetworkService networkService, IAuthService authService, ILogger logger, IAnalytics analytics) : base(navigationService, analytics)
        {
            _eventBusManager = eventBusManager;
            _appSettings = appSettings;
            _appVersion = appVersion;
            _networkConnection = networkConnection;
            _networkService = networkService;
            _authService = authService;
            _logger = logger;
            // The commands are created once here and exposed through getter-only properties, so a
            // binding always sees the same command instance.
            SaveSettingsCommand = new ActionCommand(SaveSettings);
            CancelSaveCommand = new ActionCommand(CancelSave);
            GoToAgreementCommand = new ActionCommand(GotoAgreementHandler);
            ResetBookCoversCommand = new ActionCommand(ResetBookCovers);
            ResetWebCacheCommand = new ActionCommand(ResetWebCache);
            ResetOfflineEfuCommand = new ActionCommand(ResetOfflineEfu);
            MakeLogPackageCommand = new ActionCommand(MakeLogPackage);
            GoToDebugSettingsCommand = new ActionCommand(GotoDebugSettingsHandler);
        }

        public ActionCommand GoToAgreementCommand { get; }

        /// <summary>
        /// Обработчик команды перехода на страницу пользовательского соглашения
        /// </summary>
        private void GotoAgreementHandler()
        {
            // The agreement page is opened first, then the settings modal is asked over the event
            // bus to close.
            _navigationService.Navigate<AgreementViewerPageViewModel>();
            _eventBusManager.Send(new CloseModalWindowMessage());
        }

        public ActionCommand ResetBookCoversCommand { get; }

        /// <summary>
        /// Обработчик команды сброса кэша обложек книг в портфеле
        /// </summary>
        private void ResetBookCovers()
        {
            // This handler does not clear anything itself; it only asks for confirmation. The Type
            // value is what distinguishes this request from the other confirmation dialogs in this
            // class, which all open the same DialogModalPageViewModel.
            var message = new DialogModalMessage
            {
                Message = @"Сейчас произойдет сброс кэшированных в портфеле обложек. Данная процедура сопровождается перезапуском программы. Продолжить?",
                Type = DialogModalType.ResetBookCovers
            };
            // The dialog is opened before the close message is sent, the same order used by the
            // other reset and log handlers.
            _navigationService.NavigateModal<DialogModalPageViewModel>(message);
            _eventBusManager.Send(new CloseModalWindowMessage());
        }

        public ActionCommand ResetWebCacheCommand { get; }

        /// <summary>
        /// Обработчик команды сброса веб-кэша
        /// </summary>
        private void ResetWebCache()
        {
            var message = new DialogModalMessage
            {
                Message = @"Сейчас будет очищен веб-кэш. Данная процедура сопровождается перезапуском программы. Дополнительно потребуется повторная авторизация. Продолжить?",
                Type = DialogModalType.ResetWebCache
            };
            // Same confirm-then-close pattern as ResetBookCovers, differing only in the message
            // text and the Type value.
            _navigationService.NavigateModal<DialogModalPageViewModel>(message);
            _eventBusManager.Send(new CloseModalWindowMessage());
        }

        public ActionCommand ResetOfflineEfuCommand { get; }

        /// <summary>
        /// Обработчик команды сброса всех загруженных учебников
        /// </summary>
        private void ResetOfflineEfu()
        {
            var message = new DialogModalMessage
            {
                Message = @"Сейчас будет запущена процедура очистки всех загруженных на устройство учебников, которая сопровождается перезапуском программы. Продолжить?",
                Type = DialogModalType.ResetOfflineEfu
            };
            // Same confirm-then-close pattern, for removing textbooks downloaded to the device.
            _navigationService.NavigateModal<DialogModalPageViewModel>(message);
            _eventBusManager.Send(new CloseModalWindowMessage());
        }

        public ActionCommand MakeLogPackageCommand { get; }

        /// <summary>
        /// Обработчик команды папровки отчета об ошибках в техподдержку
        /// </summary>
        private void MakeLogPackage()
        {
            var message = new DialogModalMessage
            {
                Message = @"Сейчас будет сформирован архив с логами для отправки в техподдержку. Продолжить?",
                Type = DialogModalType.MakeLogPackage
            };
            // Only requests confirmation; building the log archive is tied to the MakeLogPackage
            // dialog type.
            _navigationService.NavigateModal<DialogModalPageViewModel>(message);
            _eventBusManager.Send(new CloseModalWindowMessage());
        }

        public ActionCommand CancelSaveCommand { get; }

        /// <summary>
        /// Обработчик отмены команды, закрытие окна без перехода
        /// </summary>
        private void CancelSave()
        {
            // Edits are discarded simply by not writing the properties back; the next OnNavigateTo
            // reloads them from the stored settings.
            _eventBusManager.Send(new CloseModalWindowMessage());
        }

        public ActionCommand SaveSettingsCommand { get; }

        /// <summary>
        /// Обработчик команды сохранения настроек приложения
        /// </summary>
        private void SaveSettings()
        {   
            // The proxy model is built from the entered values before validation, so even when
            // validation below turns the proxy off, the typed address, port, login and password
            // are still saved.
            var proxymodel = new ProxyModel() { Adress = _address, Port = _port, Login=_login, Password=_password};

            try
            {
                if (IsProxySet)
                {
                    if (String.IsNullOrWhiteSpace(_port))
                    {
                        // A null address becomes an empty string, which the Uri constructor
                        // rejects. A missing address with the proxy on therefore fails the same
                        // way as a malformed one.
                        new Uri(_address ?? "");
                    }
                    else
                    {
                        new Uri(_address + ":" + _port);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the check lands here. The user is notified and the proxy flag
                // is cleared, but saving goes on, so the settings are stored with UseProxy false.
                _eventBusManager.Send(new ShowNotificationMessage() { NotificationMessage = "Ошибочный адрес, прокси-сервер выключен" });
                IsProxySet = false;
            }

            // The layout flag is derived from the dropdown text. Only the text of element 0
            // ("таблицей") gives false. "списком", and also a null or unknown text, gives true.
            IsListViewVertical = ListModeText != ListModeList.ElementAt(0).Name;

            // A new SettingsEntity replaces the whole settings object. DebugSettings, DownloadCookies
            // and the reader's Bookmarks and Notes are copied from the current settings because this
            // page does not edit them; any field left out of this initializer takes its default value
            // on every save.
            _appSettings.Settings = new SettingsEntity()
            {
                IsBackFromBag = IsLogoutSet,
                UseWiFiOnly = IsWiFiOnly,
                AutoUpdateBook = IsAutoUpdateOn,
                DebugSettings = _appSettings.Settings.DebugSettings,
                UseProxy = IsProxySet,
                FontSize = FontSize,
                LineSize = LineSize,
                ProxyModel = proxymodel,
                PagePerContainer = PagePerContainer,
                IsListViewVertical = IsListViewVertical,
                DownloadCookies = _appSettings.Settings.DownloadCookies,
                Bookmarks = _appSettings.Settings.Bookmarks,
                Notes = _appSettings.Settings.Notes

            };
            // Persists the settings object just assigned; it must come after the assignment or the
            // old settings would be written.
            _appSettings.SaveSettings();

            // The list mode message is sent on every save, even when the mode did not change, so
            // listeners must cope with repeats.
            _eventBusManager.Send(new ChangeListModeMessage()
            {
                IsListViewVertical = IsListViewVertical
            });

            // The settings window is closed last, after persisting and notifying.
            _eventBusManager.Send(new CloseModalWindowMessage());
        }

        /// <summary>
        /// Переход на страницу отладочных настроек. Нужно нажать на номер версии 6 раз подряд
        /// </summary>
        public ActionCommand GoToDebugSettingsCommand { get; }

        /// <summary>
        /// Обработчик команды перехода на страницу с отладочными настройками
        /// </summary>
        private void GotoDebugSettingsHandler()
        {
            // Taps one to five only raise the counter to 5 and return. On the sixth tap the
            // counter is 5, so it is reset and the navigation below runs.
            if (_debugClicksCount < 5)
            {
                _debugClicksCount++;
                return;
            }

            _debugClicksCount = 0;

            // The settings modal is closed before the debug settings modal is opened.
            _eventBusManager.Send(new CloseModalWindowMessage());
            _navigationService.NavigateModal<DebugSettingsPageViewModel>();
        }

        /// <summary>
        /// Возможно ли использовать функцию автоматического выхода из аккаунта при входе в приложение
        /// </summary>
        public bool IsAutoLogoutAvailable => true;

        /// <summary>
        /// Filled from _networkConnection.HasModule() in OnNavigateTo.
        /// </summary>
        private bool _isGsmAvailable;

        /// <summary>
        /// Возможно ли отображать информацию о возможности докачивания только с помощью WiFi. Если нет
        /// модуля сотовой связи, то информации нет, значит, выводить данную информацию не нужно
        /// </summary>
        public bool IsGsmAvailable
        {
            get { return _isGsmAvailable; }
            set
            {
                // Like every setter in this class, it skips the change notification when the value
                // is unchanged, so reloading equal values does not refresh the bindings.
                if (_isGsmAvailable == value) return;
                _isGsmAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set in OnNavigateTo, true only when the runtime platform is "WPF".
        /// </summary>
        private bool _isResetAvailable;

        /// <summary>
        /// Доступен ли сброс учебников и кэша только на десктопных приложениях
        /// </summary>
        public bool IsResetAvailable
        {
            get { return _isResetAvailable; }
            set
            {
                if (_isResetAvailable == value) return;
                _isResetAvailable = value;
                OnPropertyChanged();
            }
        }

        private string _versionText;

        /// <summary>
        /// Строка, в которой записана текущая версия приложения
        /// </summary>
        public string VersionText
        {
            get { return _versionText; }
            set
            {
                // The static String.Equals accepts nulls on both sides, but null and the empty
                // string still count as different and trigger a notification.
                if (String.Equals(_versionText, value)) return;
                _versionText = value;
                OnPropertyChanged();
            }
        }

        private int _fontSize;

        /// <summary>
        /// Текущий текстовый размер
        /// </summary>
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (_fontSize == value) return;
                _fontSize = value;
                OnPropertyChanged();
            }
        }

        private int _lineSize;

        /// <summary>
        /// Текущий межстрочный интервал
        /// </summary>
        public int LineSize
        {
            get { return _lineSize; }
            set
            {
                if (_lineSize == value) return;
                _lineSize = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as true and keeps that value until OnNavigateTo reads
        /// DisplayMetric.IsSmallDisplay.
        /// </summary>
        private bool _isSmallDisplay = true;

        /// <summary>
        /// Возможно ли использовать маленький дисплей
        /// </summary>
        public bool IsSmallDisplay
        {
            get { return _isSmallDisplay; }
            set
            {
                if (_isSmallDisplay == value) return;
                _isSmallDisplay = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True means the "списком" mode, following the mapping in OnNavigateTo and SaveSettings.
        /// </summary>
        private bool _isListViewVertical;

        /// <summary>
        /// Отображение учебников в списке или таблице
        /// </summary>
        public bool IsListViewVertical
        {
            get { return _isListViewVertical; }
            set
            {
                if (_isListViewVertical == value) return;
                _isListViewVertical = value;
                OnPropertyChanged();
            }
        }

        private string _listModeText;

        /// <summary>
        /// Режим отображения учебников на странице списка
        /// </summary>
        public string ListModeText
        {
            get { return _listModeText; }
            set
            {
                if (String.Equals(_listModeText, value)) return;
                _listModeText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The order of this list matters: index 0 stands for the table and index 1 for the list.
        /// SaveSettings and OnNavigateTo pick entries by position and not by Id, so reordering it
        /// would swap the meaning of the stored flag.
        /// </summary>
        private List<DropClass> _listModeList = new List<DropClass>()
        {
            new DropClass() { Id = 1, Name = "таблицей" },
            new DropClass() { Id = 2, Name = "списком" }
        };

        /// <summary>
        /// Коллекция с режимами отоюражения списка
        /// </summary>
        public List<DropClass> ListModeList
        {
            get { return _listModeList; }
            set
            {
                // Equals on two lists compares references. Assigning a new list with the same
                // contents still raises the notification.
                if (Equals(_listModeList, value)) return;
                _listModeList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loaded from and saved to the PagePerContainer setting unchanged; no range check is done
        /// here.
        /// </summary>
        private int _pagePerContainer;

        /// <summary>
        /// Количетсво страниц одного контейнера учебника
        /// </summary>
        public int PagePerContainer
        {
            get { return _pagePerContainer; }
            set
            {
                if (_pagePerContainer == value) return;
                _pagePerContainer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored in the settings as IsBackFromBag.
        /// </summary>
        private bool _isLogoutSet;

        /// <summary>
        /// Выводить ли сообщение о переключении архива при авторизации
        /// </summary>
        public bool IsLogoutSet
        {
            get { return _isLogoutSet; }
            set
            {
                if (_isLogoutSet == value) return;
                _isLogoutSet = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored in the settings as UseWiFiOnly.
        /// </summary>
        private bool _isWiFiOnly;

        /// <summary>
        /// Возможно ли использование программы при сотовом подключении к интернету
        /// </summary>
        public bool IsWiFiOnly
        {
            get { return _isWiFiOnly; }
            set
            {
                if (_isWiFiOnly == value) return;
                _isWiFiOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored in the settings as AutoUpdateBook.
        /// </summary>
        private bool _isAutoUpdateOn;

        /// <summary>
        /// Проверка обновлений учебников при старте приложения и открытии учебника
        /// </summary>
        public bool IsAutoUpdateOn
        {
            get { return _isAutoUpdateOn; }
            set
            {
                if (_isAutoUpdateOn == value) return;
                _isAutoUpdateOn = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// SaveSettings may reset this to false when the proxy address fails validation.
        /// </summary>
        private bool _isProxySet;

        /// <summary>
        /// Использовать ли программный прокси-сервер для подключения к сети
        /// </summary>
        public bool IsProxySet
        {
            get { return _isProxySet; }
            set
            {
                if (_isProxySet == value) return;
                _isProxySet = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// SaveSettings reads this backing field directly, together with _port, _login and
        /// _password, rather than the properties.
        /// </summary>
        private string _address;

        /// <summary>
        /// Адрес прокси-сервера
        /// </summary>
        public string Address
        {
            get { return _address; }
            set
            {
                if (String.Equals(_address, value)) return;
                _address = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept as a string. SaveSettings appends it after a colon only when it is not blank.
        /// </summary>
        private string _port;

        /// <summary>
        /// Адрес порта прокси-сервера
        /// </summary>
        public string Port
        {
            get { return _port; }
            set
            {
                if (String.Equals(_port, value)) return;
                _port = value;
                OnPropertyChanged();
            }
        }

        private string _login;

        /// <summary>
        /// Логин для подключения с использованием прокси-сервера
        /// </summary>
        public string Login
        {
            get { return _login; }
            set
            {
                if (String.Equals(_login, value)) return;
                _login = value;
                OnPropertyChanged();
            }
        }

        private string _password;

        /// <summary>
        /// Пароль для подключения с испльзованием прокси-сервера
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                if (String.Equals(_password, value)) return;
                _password = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This and the other three TextBoxState properties are only reset to Normal by Clear;
        /// nothing else in this class changes them.
        /// </summary>
        private TextBoxState _addressState;

        public TextBoxState AddressState
        {
            get { return _addressState; }
            set
            {
                if (_addressState == value) return;
                _addressState = value;
                OnPropertyChanged();
            }
        }

        private TextBoxState _portState;

        public TextBoxState PortState
        {
            get { return _portState; }
            set
            {
                if (_portState == value) return;
                _portState = value;
                OnPropertyChanged();
            }
        }

        private TextBoxState _loginState;

        public TextBoxState LoginState
        {
            get { return _loginState; }
            set
            {
                if (_loginState == value) return;
                _loginState = value;
                OnPropertyChanged();
            }
        }

        private TextBoxState _passwordState;

        public TextBoxState PasswordState
        {
            get { return _passwordState; }
            set
            {
                if (_passwordState == value) return;
                _passwordState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Очистка модели от старых значений
        /// </summary>
        public override void Clear()
        {
            // Clear touches only the four proxy input fields and their states; the other settings
            // keep their values until OnNavigateTo overwrites them.
            PortState = AddressState = PasswordState = LoginState = TextBoxState.Normal;
            // The chained assignment gives each of the four properties the empty string, and each
            // setter notifies only if its value changed.
            Address = Port = Password = Login = string.Empty;
        }

        /// <summary>
        /// Заполнение модели значениями при запуске страницы
        /// </summary>
        public override async System.Threading.Tasks.Task OnNavigateTo(object param = null)
        {
            // Logged each time the page is opened, before any settings are read.
            _analytics.LogEvent("open_app_settings", null);

            IsSmallDisplay = DisplayMetric.IsSmallDisplay;
            // Settings is dereferenced directly, so the settings object must already exist when
            // the page opens.
            IsWiFiOnly = _appSettings.Settings.UseWiFiOnly;
            IsLogoutSet = _appSettings.Settings.IsBackFromBag;
            IsAutoUpdateOn = _appSettings.Settings.AutoUpdateBook;

            VersionText = _appVersion.GetApplicationVersion();

            FontSize = _appSettings.Settings.FontSize;
            LineSize = _appSettings.Settings.LineSize;
            PagePerContainer = _appSettings.Settings.PagePerContainer;

            IsGsmAvailable = _networkConnection.HasModule();

            IsProxySet = _appSettings.Settings.UseProxy;
            // When no proxy model is stored, the null-conditional reads leave all four proxy
            // fields null. A null address is later handled in SaveSettings through the
            // empty-string fallback.
            Address = _appSettings.Settings.ProxyModel?.Adress;
            Port = _appSettings.Settings.ProxyModel?.Port;
            Login = _appSettings.Settings.ProxyModel?.Login;
            Password = _appSettings.Settings.ProxyModel?.Password;

            // Compared against the literal platform name, so the reset buttons are available only
            // on that platform.
            IsResetAvailable = Device.RuntimePlatform == "WPF";

            IsListViewVertical = _appSettings.Settings.IsListViewVertical;
            // Maps the stored flag back to the dropdown text: true selects element 1 ("списком")
            // and false selects element 0 ("таблицей"), the reverse of the check in SaveSettings.
            ListModeText = IsListViewVertical ? ListModeList.ElementAt(1).Name : ListModeList.ElementAt(0).Name;

            // The base navigation runs last, after every property has been filled from the stored
            // settings.
            await base.OnNavigateTo();
        }
    }
}
