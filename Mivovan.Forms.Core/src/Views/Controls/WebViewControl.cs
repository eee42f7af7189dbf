/*
 * Wraps the Xamarin.Forms WebView so that web pages can talk to their view model and to the app's
 * event bus. Calls from outside, such as URL changes, load state, navigation requests and actions,
 * are forwarded as commands on a BaseWebViewModel binding context. Four bus message types arrive
 * through MessageReceived and become invocations of assignable delegates, some of them on the main
 * thread, with bookmarks built from the last known URL. Dispose ends the subscriptions and drops
 * the delegates and services. WebViewControl only adds more bindable flags.
 */
using System;
using Autofac;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Resources;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class BaseWebViewControl : WebView, IEventBusSubscriber, IDisposable
    {
        private IEventBusManager _eventBus;
        private IThreadService _threadService;
        private IAppConst _appConst;
        private ILogger _logger;
        private bool _disposedValue;
        /// <summary>
        /// Holds the last URL seen, set by OnContentLoaded with a non-empty url or by a
        /// UriChangedMessage. Bookmark creation is skipped while it is blank.
        /// </summary>
        private string _currentUrl = string.Empty;

        /// <summary>
        /// These delegates default to no-ops so they can be invoked before anything assigns them.
        /// Dispose sets this one and the next three to null.
        /// </summary>
        public System.Action ShowDevTools { get; set; } = () => { };

        public System.Action<string> CreateCfi { get; set; } = param => { };

        public System.Action<string> GotoPaperPage { get; set; } = param => { };

        public System.Action<string> OnCurrentNotesMessageAction { get; set; } = param => { };

        public BaseWebViewControl()
        {
            // Resolves the four services from the app container. Later uses go through ?. so that
            // a service nulled by Dispose is skipped.
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _eventBus = AppContainer.Container.Resolve<IEventBusManager>();
                _appConst = AppContainer.Container.Resolve<IAppConst>();
                _threadService = AppContainer.Container.Resolve<IThreadService>();
                _logger = AppContainer.Container.Resolve<ILogger>();
            }

            // Subscribes to four message types, which MessageReceived dispatches. The
            // subscriptions last until Dispose(true).
            _eventBus?.Subscribe<PostScriptMessage>(this);
            _eventBus?.Subscribe<CreateCFIMessage>(this);
            _eventBus?.Subscribe<UriChangedMessage>(this);
            _eventBus?.Subscribe<CurrentNotesMessage>(this);
        }

        public System.Action Clear { get; set; } = () => { };

        /// <summary>
        /// Exposes OnNavigateBack as a delegate, and a new one is created on each read.
        /// </summary>
        public System.Action NavigateBack => OnNavigateBack;

        #region bindable
        public static readonly BindableProperty AcceptAllNavigationsProperty = BindableProperty.Create(nameof(AcceptAllNavigations), typeof(bool), typeof(WebViewControl), false, BindingMode.OneWay);
        public bool AcceptAllNavigations
        {
            get => (bool)GetValue(AcceptAllNavigationsProperty);
            set => SetValue(AcceptAllNavigationsProperty, value);
        }

        public static readonly BindableProperty CanLoadZipFilesProperty = BindableProperty.Create(nameof(CanLoadZipFiles), typeof(bool), typeof(WebViewControl), false, BindingMode.OneWay);
        public bool CanLoadZipFiles
        {
            get => (bool)GetValue(CanLoadZipFilesProperty);
            set => SetValue(CanLoadZipFilesProperty, value);
        }

        #endregion
        public void OnNativeUrlChanged(string url = "")
        {
            (BindingContext as BaseWebViewModel)?.NativeUrlChange?.Execute(url);
        }

        public void OnContentLoaded(bool param, string url = "")
        {
            // An empty url keeps the previous value, so a load event without a URL does not erase
            // the one that bookmarks depend on.
            _currentUrl = string.IsNullOrEmpty(url) ? _currentUrl : url;
            (BindingContext as BaseWebViewModel)?.SetContentLoaded?.Execute(param);
        }

        public void OnContentLoading(bool param)
        {
            (BindingContext as BaseWebViewModel)?.SetContentLoading?.Execute(param);
        }

        /// <summary>
        /// Returns true to cancel the navigation. Zip URLs are cancelled before any other rule is
        /// checked.
        /// </summary>
        public bool ShouldCancelNavigatingToUrlEvent(string url)
        {
            if (url.EndsWith(".zip"))
            {
                return true;
            }
            var viewModel = BindingContext as BaseWebViewModel;

            // Navigation goes ahead when the URL contains the current source URL, when
            // AcceptAllNavigations is set, when it carries a "?path=" or "&endpoint=" part, or
            // when it opens the Chrome dev tools. In these cases the view model records the URL
            // through SetUrl.
            if (url.Contains(((UrlWebViewSource)Source)?.Url) || AcceptAllNavigations || url.Contains("?path=") || url.Contains("&endpoint=") || url.StartsWith("chrome-devtools://devtools/"))
            {
                (viewModel)?.SetUrl?.Execute(url);
                return false;
            }
            (viewModel)?.TryNavigatingToUrl?.Execute(url);
            return true;
        }

        public void SendAction(System.Action<IWebViewActions> action)
        {
            if (BindingContext is BaseWebViewModel viewModel)
            {
                viewModel?.SendAction?.Execute(action);
            }
        }

        /// <summary>
        /// Routes each bus message to its handler by type. Other types are ignored.
        /// </summary>
        public void MessageReceived(object message)
        {
            if (message is PostScriptMessage)
            {
                GoToPaparPageWithPostScript((PostScriptMessage)message);
            }
            else if (message is CreateCFIMessage)
            {
                CreateCfiAction((CreateCFIMessage)message);
            }
            else if (message is UriChangedMessage)
            {
                OnNavigated((UriChangedMessage)message);
            }
            else if (message is CurrentNotesMessage)
            {
                OnCurrentNotesMessage((CurrentNotesMessage)message);
            }
        }

        private void OnNavigated(UriChangedMessage message)
        {
            // Messages that arrive after Dispose are ignored, as they are in the handlers below.
            if (message == null || _disposedValue) return;
            _currentUrl = message.Uri;
        }

        private void OnCurrentNotesMessage(CurrentNotesMessage message)
        {
            if (message == null || _disposedValue) return;
            OnCurrentNotesMessageAction?.Invoke(message.NotePostScript);
        }

        private void GoToPaparPageWithPostScript(PostScriptMessage message)
        {
            if (message == null || _disposedValue)
                return;

            var script = message.PostScript;
            // The delegate runs on the main thread. An exception from it is logged at debug level
            // and not rethrown.
            _threadService?.InvokeOnMainThread(() =>
            {
                try
                {
                    GotoPaperPage?.Invoke(script);
                }
                catch (Exception ex)
                {
                    _logger?.Debug(ex);
                }
            });
        }

        private void CreateCfiAction(CreateCFIMessage message)
        {
            if (message == null || _disposedValue || string.IsNullOrWhiteSpace(_currentUrl))
            {
                return;
            }

            var chapterPath = new Uri(_currentUrl, UriKind.Absolute)?.ToString().Replace(_appConst.ContentBasePathDictionary, "");
            if (string.IsNullOrWhiteSpace(chapterPath))
            {
                return;
            }

            // A trailing slash is added, so a/ch1.xhtml becomes a/ch1.xhtml/.
            if (!chapterPath.EndsWith("/"))
            {
                chapterPath += "/";
            }

            // Builds a readingSystem.addBookmark(...); script call from the CFI for the message's
            // page number plus one. Semicolons are stripped from the helper's result so that the
            // script ends with exactly one.
            var command = @"readingSystem.addBookmark(" +
                CfiHelper.Instance.getCurrentOffsetCFI(chapterPath, message.PageNumber + 1)
                                .Replace(";", "") +
                                ");";

            _threadService?.InvokeOnMainThread(() =>
            {
                CreateCfi?.Invoke(command);
            });
        }

        private void OnNavigateBack()
        {

            // The navigation service is resolved on each call, and the view goes back only when
            // the service reports CanGoBack.
            var navigationService = AppContainer.Container.Resolve<INavigationService>();
            if (navigationService != null && navigationService.CanGoBack)
            {
                navigationService.GoBack();
            }

        }

        /// <summary>
        /// Runs once, because later calls find _disposedValue set and do nothing. Only the
        /// disposing path unsubscribes from the bus and clears BindingContext, while the delegates
        /// and services are dropped on either path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _eventBus?.Unsubscribe<PostScriptMessage>(this);
                    _eventBus?.Unsubscribe<CreateCFIMessage>(this);
                    _eventBus?.Unsubscribe<UriChangedMessage>(this);
                    _eventBus?.Unsubscribe<CurrentNotesMessage>(this);
                    BindingContext = null;
                }

                ShowDevTools = null;
                CreateCfi = null;
                GotoPaperPage = null;
                OnCurrentNotesMessageAction = null;
                _eventBus = null;
                _threadService = null;
                _appConst = null;
                _logger = null;
                _disposedValue = true;
            }
        }

        /// <summary>
        /// Disposes through the disposing path, which also ends the bus subscriptions and unbinds
        /// the view model.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }

    /// <summary>
    /// Adds six boolean bindable flags, all false by default, on top of the base control. This
    /// class stores them and does not read them itself.
    /// </summary>
    public class WebViewControl : BaseWebViewControl
    {
        public static readonly BindableProperty InjectReadiumProperty = BindableProperty.Create(nameof(InjectReadium), typeof(bool), typeof(WebViewControl), false, BindingMode.OneWay);
        public bool InjectReadium
        {
            get => (bool)GetValue(InjectReadiumProperty);
            set => SetValue(InjectReadiumProperty, value);
        }

        public static readonly BindableProperty InjectMivovanPayProperty = BindableProperty.Create(nameof(InjectMivovanPay), typeof(bool), typeof(WebViewControl), false, BindingMode.OneWay);
        public bool InjectMivovanPay
        {
            get => (bool)GetValue(InjectMivovanPayProperty);
            set => SetValue(InjectMivovanPayProperty, value);
        }

        public static readonly BindableProperty InjectPageBreakProperty = BindableProperty.Create(nameof(InjectPageBreak), typeof(bool), typeof(WebViewControl), false, BindingMode.OneWay);
        public bool InjectPageBreak
        {
            get => (bool)GetValue(InjectPageBreakProperty);
            set => SetValue(InjectPageBreakProperty, value);
        }

        public static readonly BindableProperty UseLocalServerAsProxyProperty = BindableProperty.Create(nameof(UseLocalServerAsProxy), typeof(bool), typeof(WebViewControl), false, BindingMode.OneWay);
        public bool UseLocalServerAsProxy
        {
            get => (bool)GetValue(UseLocalServerAsProxyProperty);
            set => SetValue(UseLocalServerAsProxyProperty, value);
        }

        public static readonly BindableProperty IsInteractiveProperty = BindableProperty.Create(nameof(IsInteractive), typeof(bool), typeof(WebViewControl), false, BindingMode.OneWay);
        public bool IsInteractive
        {
            get => (bool)GetValue(IsInteractiveProperty);
            set => SetValue(IsInteractiveProperty, value);
        }

        public static readonly BindableProperty ClearCookiesProperty = BindableProperty.Create(nameof(ClearCookies), typeof(bool), typeof(WebViewControl), false, BindingMode.OneWay);
        public bool ClearCookies
        {
            get => (bool)GetValue(ClearCookiesProperty);
            set => SetValue(ClearCookiesProperty, value);
        }
    }
}
