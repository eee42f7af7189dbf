// Stand-in for Android.Webkit (Mono.Android): WebView without a browser engine (it keeps the URL it
// was asked to load and tells its WebViewClient that the page started and finished; a link followed
// inside the page asks the client first; of scripts it runs only calls with literal arguments on the
// objects the app added with AddJavascriptInterface, and their result is null), WebSettings, an
// in-memory CookieManager, and the JavaScript bridge attribute and callback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    /// <summary>Told of the page's loads and asked about its links; the base lets every link load in place.</summary>
    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }

        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebView : ViewGroup
    {
        // A string (single or double quoted) or number literal; a call is NAME.METHOD(LITERALS) then ";" or the end.
        private const string Literal = @"""([^""]*)""|'([^']*)'|(-?\d+(?:\.\d+)?)";
        private static readonly Regex s_call = new Regex(@"\G\s*(\w+)\.(\w+)\(\s*((?:" + Literal + @")(?:\s*,\s*(?:" + Literal + @"))*)?\s*\)\s*(?:;|$)");
        private static readonly Regex s_literal = new Regex(Literal);

        private readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        private WebViewClient _client;

        public WebView(Context context) : base(context) { }

        public WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }

        /// <summary>The URL of the page loaded last.</summary>
        public string Url { get; private set; }

        /// <summary>The headers sent with the last load.</summary>
        internal IDictionary<string, string> LastHeaders { get; private set; }

        internal bool IsDestroyed { get; private set; }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The page's scripts reach the object's exported methods under the name.</summary>
        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => _interfaces[interfaceName] = obj;

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void LoadUrl(string url) => LoadUrl(url, null);

        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            Url = url;
            LastHeaders = additionalHttpHeaders;
            _client?.OnPageStarted(this, url, null);
            // A real load finishes later, after the call has returned.
            new Handler(Looper.MainLooper).Post(() => _client?.OnPageFinished(this, url));
        }

        /// <summary>A link followed inside the page: it loads here unless the client takes it.</summary>
        internal void FollowLink(string url)
        {
            if (_client?.ShouldOverrideUrlLoading(this, url) != true)
                LoadUrl(url);
        }

        public void StopLoading() { }

        public void Destroy() => IsDestroyed = true;

        /// <summary>
        /// No script engine here: a script made only of calls NAME.METHOD(LITERALS) on the added
        /// interfaces calls their exported methods in turn; anything else does nothing. The callback
        /// gets null, on the main thread as on Android.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            var text = (script ?? "").TrimEnd();
            var calls = s_call.Matches(text).Cast<Match>().ToList();
            if (calls.Count > 0 && calls.Last().Index + calls.Last().Length == text.Length)
            {
                foreach (var call in calls)
                {
                    var args = s_literal.Matches(call.Groups[3].Value).Cast<Match>()
                        .Select(a => a.Groups[1].Success ? a.Groups[1].Value : a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Value).ToList();
                    _interfaces.TryGetValue(call.Groups[1].Value, out var target);
                    var method = target?.GetType().GetMethods().FirstOrDefault(m =>
                        m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == call.Groups[2].Value && m.GetParameters().Length == args.Count);
                    // As in a page, a call that finds nothing ends the script.
                    if (method == null)
                        break;
                    var parameters = method.GetParameters();
                    method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args.Select((a, i) => ToParameter(a, parameters[i].ParameterType)).ToArray(), null);
                }
            }
            if (resultCallback != null)
                new Handler(Looper.MainLooper ?? Looper.MyLooper()).Post(() => resultCallback.OnReceiveValue(null));
        }

        private static object ToParameter(string value, Type type) => type == typeof(Java.Lang.String)
            ? new Java.Lang.String(value)
            : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    /// <summary>The WebView cookie store, kept in memory per host.</summary>
    public class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> _cookies =
            new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);

        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>"name=value; name2=value2" for the URL's host, or null when it has none.</summary>
        public string GetCookie(string url)
        {
            lock (_cookies)
            {
                return _cookies.TryGetValue(HostOf(url), out var list) && list.Count > 0
                    ? string.Join("; ", list.Select(c => c.Key + "=" + c.Value))
                    : null;
            }
        }

        /// <summary>Sets one cookie ("name=value; attributes") for the URL's host.</summary>
        public void SetCookie(string url, string value)
        {
            var pair = value.Split(';')[0].Trim();
            var eq = pair.IndexOf('=');
            var name = eq < 0 ? pair : pair.Substring(0, eq).Trim();
            var cookieValue = eq < 0 ? "" : pair.Substring(eq + 1).Trim();
            lock (_cookies)
            {
                var host = HostOf(url);
                if (!_cookies.TryGetValue(host, out var list))
                    _cookies[host] = list = new List<KeyValuePair<string, string>>();
                list.RemoveAll(c => c.Key == name);
                list.Add(new KeyValuePair<string, string>(name, cookieValue));
            }
        }

        public void RemoveAllCookie()
        {
            lock (_cookies)
                _cookies.Clear();
        }

        private static string HostOf(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url ?? "";
    }
}
