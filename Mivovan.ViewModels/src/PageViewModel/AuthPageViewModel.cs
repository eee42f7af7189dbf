/*
 * Runs an OAuth sign-in page. On navigation it builds the authorize URL, stores that URL's state
 * parameter and loads the URL into a web view. It then watches the web view's URL changes for a
 * redirect that carries an authorization code. A matching redirect is exchanged for a token, and
 * SaveToken turns that token into a Token, logs in with it, fetches the user profile and, on
 * success, navigates back. Tokens can also arrive as an AuthMessage over the event bus between
 * OnNavigateTo, which subscribes, and OnNavigateFrom, which unsubscribes. Failures are logged,
 * sent to analytics and shown as notifications, while AuthWaiting marks the busy state for the
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Exceptions;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.ViewModels.ControlViewModel;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.PageView;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Mivovan.ViewModels.PageViewModel.ToolbarItems;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.ViewModels.PageViewModel
{
    public class AuthPageViewModel : BasePageViewModel, IShowContent, IEventBusSubscriber
    {
        private IThreadService _threadService;
        private IAuthService _authService;
        private IEventBusManager _busManager;
        private ILogger _logger;
        private INetworkService _networkService;
        private IOAuthService _oAuthService;
        private INetworkConnection _networkConnection;
        private IAppConst _appConst;
        private string _code;
        private bool _isAuthorize;
        private bool _authWaiting;
        private string _url;
        private string _state;
        /// <summary>
        /// One web view model is created with the page and reused on every later navigation to it.
        /// </summary>
        private WebViewModel _webViewModel = new WebViewModel { AcceptAllNavigations = true, ClearCookies = true };

        public AuthPageViewModel(INavigationService navigationService,
            INetworkConnection networkConnection,
            IThreadService threadService,
            IAuthService authService,
            IOAuthService oAuthService,
            INetworkService networkService,
            IAppConst appConst,
            IEventBusManager busManager,
            ILogger logger,
            IAnalytics analytics)
            : base(navigationService, analytics)
        {
            _networkConnection = networkConnection;
            _threadService = threadService;
            _authService = authService;
            _oAuthService = oAuthService;
            _networkService = networkService;
            _appConst = appConst;
            _busManager = busManager;
            _logger = logger;
        }

        public string Code
        {
            get { return _code; }
            set
            {
                // Every setter here returns early on an equal value, so OnPropertyChanged fires
                // only on a real change.
                if (string.Equals(_code, value))
                    return;

                _code = value;
                OnPropertyChanged();
            }
        }

        public bool IsAuthorize
        {
            get { return _isAuthorize; }
            set
            {
                if (_isAuthorize == value)
                    return;

                _isAuthorize = value;
                OnPropertyChanged();
            }
        }

        public bool AuthWaiting
        {
            get { return _authWaiting; }
            set
            {
                if (_authWaiting == value)
                    return;

                _authWaiting = value;
                OnPropertyChanged();
            }
        }

        public override string PageName
        {
            get { return "Авторизация"; }
        }

        public string Url
        {
            get { return _url; }
            set
            {
                if (string.Equals(_url, value))
                    return;

                _url = value;
                OnPropertyChanged();
            }
        }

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

        public override IPanelBehavior NavigationPanelPanelBehavior => new PanelBehavior(true, true, NavigationPanelState.Hide, NavigationPanelState.Default);

        public override async Task OnNavigateTo(object objParam = null)
        {
            _analytics.LogEvent("open_auth");

            // Both URLs are cleared before the new authorize URL is built, so nothing from a
            // previous visit is shown first.
            Url = null;
            WebViewModel.Url = null;
            _busManager.Subscribe<AuthMessage>(this);
            // The handler is detached before it is attached, so repeated visits leave exactly one
            // handler on NativeUrlChanged.
            WebViewModel.NativeUrlChanged -= WebViewModelOnUrlChanged;
            WebViewModel.NativeUrlChanged += WebViewModelOnUrlChanged;

            InitToolbar();
            await Task.Delay(100);
            if (_networkConnection.CheckNetworkConnection())
            {
                if (Device.RuntimePlatform == Device.WPF || Device.RuntimePlatform == Device.GTK ||
                    // ReSharper disable once PossibleUnintendedReferenceComparison
                    Device.OS == TargetPlatform.Android)
                {
                    // Подчищаем Sigin cookies
                    WebViewModel.Url = _appConst.UrlSignOut;
                    // The sign-out URL loads first and is replaced by the authorize URL only after
                    // this pause.
                    await Task.Delay(300);
                }
                string url = _oAuthService.GetVerifyAuthorizationUrl();
                // The expected state comes from the authorize URL. If that URL has no state
                // parameter, FirstOrDefault yields a default pair whose Value is null. A redirect
                // is then accepted only if it also has no state, because null equals null.
                _state = GetParams(url).FirstOrDefault(x => x.Key == "state").Value;
                // The iOS flag is appended after the state is read, so it never affects _state.
                if (Device.OS == TargetPlatform.iOS)
                    url += "&silent=true";
                WebViewModel.Url = url;
            }
            else
            {
                // With no connection the page goes back and shows a notice, and base.OnNavigateTo
                // still runs afterwards.
                _navigationService.GoBack();
                // ReSharper disable once MethodSupportsCancellation
                _busManager.Send(new ShowNotificationMessage { NotificationMessage = "Отсутствует подключение к интернету" });
            }
            await base.OnNavigateTo(objParam);
        }

        private void InitToolbar()
        {
            ToolbarViewModel.Clear(ToolbarItemPosition.Left);
            ToolbarViewModel.IsAutorizationViewViewVisible = false;
            ToolbarViewModel.IsLogoVisible = false;
            ToolbarViewModel.IsTitleVisible = true;
            ToolbarViewModel.IsDeviderVisible = false;
            ToolbarViewModel.NavigationButtonState = NavigationIconState.BackIcon;
            ToolbarViewModel.Title = PageName;
            ShowToolbarControlOverContent = true;
            IsAuthorizationAvailable = false;
        }

        public override async Task OnNavigateFrom()
        {
            // Unsubscribing here stops AuthMessage handling once the page is left.
            _busManager.Unsubscribe<AuthMessage>(this);
            await base.OnNavigateFrom();
        }

        /// <summary>
        /// This is an async void handler, so only the try block below guards against exceptions.
        /// The checks before it only return early and do not throw.
        /// </summary>
        private async void WebViewModelOnUrlChanged(object sender, string e)
        {
            if (string.IsNullOrEmpty(e))
                return;

            // Keys and values come back percent-decoded. For a repeated parameter name the first
            // value is kept.
            KeyValuePair<string, string> code = GetParams(e).FirstOrDefault(x => x.Key == "code");

            if (string.IsNullOrEmpty(code.Value))
                return;

            string value = code.Value;

            if (string.IsNullOrEmpty(value))
                return;

            // Code holds the last code seen, so the same code reported by another URL change is
            // not exchanged twice. Code is set before the redirect and state check, so a code from
            // a rejected URL is still recorded.
            if (value == Code)
                return;

            Code = value;

            try
            {
                // Only the app's own redirect URI carries a code meant for the token exchange, and
                // only with the state of the authorize URL this page opened; any other is ignored.
                if (!e.Contains("mivovan://oauth") || GetParams(e).FirstOrDefault(x => x.Key == "state").Value != _state)
                    return;

                // The busy flag is raised before the exchange, and the authorized flag is reset so
                // the view does not show a stale success.
                IsAuthorize = false;
                AuthWaiting = true;

                // Авторазируем по коду
                var auth = _oAuthService.GetToken(Code);
                // Сохраняем введеный токен в системе
                await SaveToken(auth);
            }
            catch (LoginException ex)
            {
                // The catches run from the most specific type to the most general. Login and
                // lost-connection errors show their own message, while HTTP and all other errors
                // show fixed texts.
                SendErrorAnalytics();
                _logger.Error(ex);
                SendNotificationMessage(ex.Message);
            }
            catch (LoseConnectionException ex)
            {
                SendErrorAnalytics();
                _logger.Error(ex);
                SendNotificationMessage(ex.Message);
            }
            catch (HttpRequestException ex)
            {
                SendErrorAnalytics();
                _logger.Error(ex);
                SendNotificationMessage("Ошибка подключения к серверу");
            }
            catch (Exception ex)
            {
                SendErrorAnalytics();
                _logger.Error(ex);
                SendNotificationMessage("Неизвестная ошибка");
            }

            // The busy flag is cleared after a success as well as after any caught failure.
            AuthWaiting = false;
        }

        private void SendErrorAnalytics()
        {
            // This failed-login event pairs with the success event that SaveToken logs.
            _analytics.LogEvent("login", new Dictionary<string, string> { { "success", "false" } });
            _logger.Error("Ошибка авторизации");
        }

        private void SendNotificationMessage(string message)
        {
            _busManager.Send(new ShowNotificationMessage { NotificationMessage = message });
        }

        private static Dictionary<string, string> GetParams(string uri)
        {
            return Regex.Matches(uri, @"[\?&](([^&=]+)=([^&=#]*))")
                .Cast<Match>()
                .GroupBy(m => Uri.UnescapeDataString(m.Groups[2].Value))
                .ToDictionary(
                    g => g.Key,
                    g => Uri.UnescapeDataString(g.First().Groups[3].Value)
                );
        }

        public void MessageReceived(object message)
        {
            // Any message that is not an AuthMessage is ignored.
            var msg = message as AuthMessage;
            if (msg != null)
            {
                // A token can also come in from another part of the app through the event bus. The
                // returned task is not awaited; errors are handled inside SaveTokenFromMessage.
                var auth = msg.Auth;
                // ReSharper disable once UnusedVariable
                Task task = SaveTokenFromMessage(auth);
            }
        }

        /// <summary>
        /// Unlike the URL handler, this path catches every exception with one generic notice, then
        /// clears the busy flag.
        /// </summary>
        private async Task SaveTokenFromMessage(AuthResponse auth)
        {
            try
            {
                await SaveToken(auth);
            }
            catch (Exception ex)
            {
                SendErrorAnalytics();
                _logger.Error(ex);
                SendNotificationMessage("Неизвестная ошибка");
            }

            AuthWaiting = false;
        }

        private async Task SaveToken(AuthResponse auth)
        {
            // SaveToken raises the busy flag itself because the message path skips the URL
            // handler. Clearing the flag is left to the callers.
            AuthWaiting = true;
            await Task.Delay(100);
            // Convert to security token
            var token = new Token
            {
                AcсessToken = auth.Token,
                ExpiresIn = auth.ExpiresIn,
                UserId = auth.UserId,
                TokenType = "Token"
            };

            // An exception from the login or from the profile fetch propagates to the caller,
            // which reports it.
            await _authService.Login(token);

            // Берем профиль пользователя
            await _networkService.GetUserInfo(token.UserId);
            
            // The result is read back from the auth service rather than assumed. If it is false,
            // the page stays open and no notification is sent.
            IsAuthorize = _authService.IsAuthorize;

            if (IsAuthorize)
            {
                _analytics.LogEvent("login",
                    new Dictionary<string, string>
                    {
                        {"success", "true"}
                    });
                _logger.Info("Пользователь успешно авторизовался");
                // GoBack is run through the thread service's main-thread invoke instead of on
                // whatever thread the awaits resumed on.
                _threadService.InvokeOnMainThread(() =>
                {
                    _navigationService.GoBack();
                });
            }
        }

        #region IShowContent

        /// <summary>
        /// This is the backing field for IShowContent.Show, which follows the same change-only
        /// notification pattern as the other properties.
        /// </summary>
        private bool _show;

        public bool Show
        {
            get { return _show; }
            set
            {
                if (_show == value)
                    return;

                _show = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler<bool> ShowStateChanged;

        #endregion
    }
}
