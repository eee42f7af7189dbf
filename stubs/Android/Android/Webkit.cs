// Stand-in for Android.Webkit (Mono.Android): WebView without a browser engine (it keeps the URL it
// was asked to load; scripts have nowhere to run, so their result is null), an in-memory
// CookieManager, and the JavaScript bridge attribute and callback.
using System;
using System.Collections.Generic;
using System.Linq;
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

    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }

        public WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }

        /// <summary>The URL of the page loaded last.</summary>
        public string Url { get; private set; }

        /// <summary>The headers sent with the last load.</summary>
        internal IDictionary<string, string> LastHeaders { get; private set; }

        internal bool IsDestroyed { get; private set; }

        public void LoadUrl(string url) => LoadUrl(url, null);

        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            Url = url;
            LastHeaders = additionalHttpHeaders;
        }

        public void StopLoading() { }

        public void Destroy() => IsDestroyed = true;

        /// <summary>No script engine here: the callback gets null, on the main thread as on Android.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            if (resultCallback != null)
                new Handler(Looper.MainLooper ?? Looper.MyLooper()).Post(() => resultCallback.OnReceiveValue(null));
        }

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
