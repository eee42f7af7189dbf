/*
 * Android renderer for WebViewControl that resolves its services from AppContainer and subscribes
 * to ApplySettingMessage when constructed. On the first element it builds either a ReaderWebView
 * or a plain WebView, installs a client, and registers three JavaScript interfaces. It also points
 * the element's script callbacks at the native view and the bridge. It can then clear cookies
 * while keeping the session cookie, and it loads the source, with an auth header when signed in.
 * Later Source changes reload, page-helper callbacks become UI page updates and event-bus
 * messages, and Dispose pauses media and destroys the native view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using Autofac;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Reader;
using Mivovan.Core.Services.Settings;
using Mivovan.Droid.Extentions;
using Mivovan.Droid.Services;
using Mivovan.Forms.Core;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Provider.MediaStore;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Mivovan.Forms.Core.Views.Controls.WebViewControl), typeof(Mivovan.Droid.Controls.WebViewDroid))]

namespace Mivovan.Droid.Controls
{
  public class WebViewDroid : ViewRenderer<WebViewControl, Android.Webkit.WebView>, IEventBusSubscriber

    {
        private IEventBusManager _eventBus;
        private IAppSettings _appSettings;
        private ILogger _logger;
        private IAppVersion _appVersion;
        private IRequestManager _requestManager;
        private IAuthService _authService;
        private IReaderCore _readerCore;
        /// <summary>
        /// Copy of the element's OnContentLoading, taken in OnElementChanged. LoadSource calls it
        /// with true before each load, and Dispose clears it.
        /// </summary>
        private Action<bool> _contentLoading;

        public WebViewDroid() : base()
        {
            _eventBus = AppContainer.Container.Resolve<IEventBusManager>();
			_appSettings = AppContainer.Container.Resolve<IAppSettings>();
			_authService = AppContainer.Container.Resolve<IAuthService>();
            _logger = AppContainer.Container.Resolve<ILogger>();
            _appVersion = AppContainer.Container.Resolve<IAppVersion>();
            _requestManager = AppContainer.Container.Resolve<IRequestManager>();
            _readerCore = AppContainer.Container.Resolve<IReaderCore>();
            // This subscription is removed in Dispose, and matching messages arrive in
            // MessageReceived.
            _eventBus.Subscribe<ApplySettingMessage>(this);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebViewControl> e)
        {
            base.OnElementChanged(e);
            // Setup runs only when an element first arrives. Once Control exists, a later element
            // change keeps the existing WebView and its wiring, and a null new element does
            // nothing.
            if (e.NewElement == null || Control != null)
            {
                return;
            }

            // JavaScriptBridge requires a ReaderWebView for Readium and interactive content.
            var view = Element.InjectReadium || Element.IsInteractive
                ? new ReaderWebView(Context, Element)
                : new Android.Webkit.WebView(Context);
            // Scripts are enabled on both kinds of view, since the interfaces registered below and
            // the scripts run through SafeEvaluateJavascript depend on them.
            view.Settings.JavaScriptEnabled = true;
            view.SetWebViewClient(new WebViewDroidClient(Element));

            var bridge = new JavaScriptBridge(Element, view);
            var jsPageHelper = new JsPageHelper();
            jsPageHelper.CurrentPageChanged += _jsPageHelper_CurrentPageChanged;
            var jsErrorHelper = new JsErrorHelper();
            jsErrorHelper.Error += JsErrorHelper_Error;
            jsErrorHelper.Bookmarks += JsErrorHelper_GetBookmarks;
            jsErrorHelper.Notes += JsErrorHelper_GetNotes;
            // The project's scripts call the bridge as readingSystem; no script names the two
            // helpers, so they go under their class names.
            view.AddJavascriptInterface(bridge, "readingSystem");
            view.AddJavascriptInterface(jsPageHelper, nameof(JsPageHelper));
            view.AddJavascriptInterface(jsErrorHelper, nameof(JsErrorHelper));

            _contentLoading = Element.OnContentLoading;
            // The null check makes CreateCfi do nothing once the native control is gone.
            Element.CreateCfi = script => Control?.SafeEvaluateJavascript(script);
            // The bridge keeps the scripts for the page; its postScript runs PaperPageScript when the
            // page asks.
            Element.GotoPaperPage = script => bridge.PaperPageScript = script;
            Element.OnCurrentNotesMessageAction = script => bridge.NotesPostScript = script;
            // The native control must be set before LoadSource, whose Control?. calls would
            // otherwise skip the load.
            SetNativeControl(view);

            if (Element.ClearCookies)
            {
                ClearCookies();
            }
            LoadSource(Element);
        }

        public void MessageReceived(object message)
        {
            if (message is ApplySettingMessage)
            {
                var messageValue = (message as ApplySettingMessage).Value;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var webView = sender as WebViewControl;
            // Only a change to Source triggers a reload; every other property change is handled by
            // the base renderer alone.
            if (e.PropertyName.Equals(Xamarin.Forms.WebView.SourceProperty.PropertyName) && webView != null)
            {
                LoadSource(webView);
            }
        }

        private void LoadSource(WebViewControl webView)
        {
            Control?.StopLoading();
            var url = webView.Source as UrlWebViewSource;
            _contentLoading?.Invoke(true);
            if (_authService.IsAuthorize)
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                // When signed in, the load carries an Authorization header made of "Token "
                // followed by the access token.
                headers.Add("Authorization", "Token " + _authService.GetToken().AcсessToken);
                Control?.LoadUrl((url?.Url ?? "").EndsWith("about:blank") ? "about:blank" : url?.Url, headers);

            }
            else
            {
                Control?.LoadUrl((url?.Url ?? "").EndsWith("about:blank") ? "about:blank" : url?.Url);
            }
        }

        /// <summary>
        /// Tears down in order: unsubscribe, stop loading, pause media, drop service references and
        /// element callbacks, destroy the native view, then dispose the base. Any exception is
        /// logged and swallowed. The finally block makes one more Destroy call if Control is still
        /// set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                bool isSs = Element.ClearCookies;
                _eventBus.Unsubscribe<ApplySettingMessage>(this);
                _eventBus = null;
                Control?.StopLoading();
                // With no element the pause scripts still run, because the null case counts as
                // interactive.
                if (Element?.IsInteractive ?? true)
                {
                    Control?.SafeEvaluateJavascript("var au = document.getElementsByTagName('audio')[0].pause();");
                    Control?.SafeEvaluateJavascript("var vi = document.getElementsByTagName('video')[0].pause();");
                }
                _eventBus = null;
                _appSettings = null;
                _contentLoading = null;
                _requestManager = null;
                Element.CreateCfi = null;
                Element.GotoPaperPage = null;
                Control.Destroy();
                base.Dispose(disposing);
            }
            catch (ObjectDisposedException ex)
            {
                _logger?.Debug(ex);
            }
            catch (Exception ex)
            {
                _logger?.Debug(ex);
            }
            finally
            {
                _logger = null;
                Control?.Destroy();
            }
        }

        /// <summary>
        /// Removes every cookie but keeps the part holding "unisession" for the API URL from
        /// settings. The cookie string is split on ';', and the last part containing "unisession"
        /// is kept and written back after RemoveAllCookie. For example, "a=1; unisession=xyz" is
        /// reduced to " unisession=xyz", with its leading space.
        /// </summary>
        public void ClearCookies()
        {
            CookieManager cookieManager = CookieManager.Instance;
            var cookieContent = CookieManager.Instance.GetCookie(_appSettings.Settings.DebugSettings.APIUrl);
            var unisession = "";
            if (!string.IsNullOrEmpty(cookieContent))
            {
                foreach (var item in cookieContent.Split(";", StringSplitOptions.None))
                {
                    if (item.Contains("unisession"))
                        unisession = item;
                }
            }

            cookieManager.RemoveAllCookie();
            if (!string.IsNullOrEmpty(unisession))
            {
                cookieManager.SetCookie(_appSettings.Settings.DebugSettings.APIUrl, unisession);
            }
        }

        /// <summary>
        /// Page numbers reported by the page script go to the element through SendAction as
        /// UpdatePageInUI(page, true).
        /// </summary>
        private void _jsPageHelper_CurrentPageChanged(int e)
        {

            Element?.SendAction(obj => {
                obj.UpdatePageInUI(e, true);
            });
        }

        /// <summary>
        /// Logs the raw payload, then builds an ErrorResponse with a default entry. If the payload
        /// parses as an ErrorItem, that entry is swapped for the parsed one; otherwise the parse
        /// exception is logged and the default entry stays.
        /// </summary>
        private async void JsErrorHelper_Error(string payload)
        {
            _logger.Debug(payload);
            var errorItem = new ErrorResponse()
            {
                Errors = new List<ErrorItem>() { new ErrorItem() { Detail = "Неизвестная ошибка сети" } }
            };

            try
            {
                var temp = JsonConvert.DeserializeObject<ErrorItem>(payload);
                errorItem.Errors.Clear();
                errorItem.Errors.Add(temp);
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
            }
        }

        /// <summary>
        /// Forwards the page's bookmarks payload unchanged on the event bus, with Type Bookmarks
        /// and Method Open.
        /// </summary>
        private async void JsErrorHelper_GetBookmarks(string bookmarks)
        {
            _eventBus.Send(new BookmarksOrNotesMessage()
            {
                Message = bookmarks,
                Type = BookmarksOrNotesType.Bookmarks,
                Method = BookmarksOrNotesMethod.Open
            });
        }

        /// <summary>
        /// Same as the bookmarks handler, but with Type Notes.
        /// </summary>
        private async void JsErrorHelper_GetNotes(string notes)
        {
            _eventBus.Send(new BookmarksOrNotesMessage()
            {
                Message = notes,
                Type = BookmarksOrNotesType.Notes,
                Method = BookmarksOrNotesMethod.Open
            });
        }

        /// <summary>
        /// Lets the element decide on each link and tells it of each page's start and end.
        /// </summary>
        private class WebViewDroidClient : WebViewClient
        {
            private WebViewControl _element;

            public WebViewDroidClient(WebViewControl element)
            {
                _element = element;
            }

            /// <summary>
            /// Returns the element's decision: true stops the WebView from loading the URL itself,
            /// and false lets it load.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
            {
                return _element.ShouldCancelNavigatingToUrlEvent(url);
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
            {
                _element.OnContentLoading(true);
            }

            /// <summary>
            /// Each finished page first reports itself as loaded with its URL, then reports that
            /// URL as the new native URL.
            /// </summary>
            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                _element.OnContentLoaded(true, url);
                _element.OnNativeUrlChanged(url);
            }
        }
    }
}
