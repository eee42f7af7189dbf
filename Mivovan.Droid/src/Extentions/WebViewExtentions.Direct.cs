/*
 * Runs a script in a WebView with no result callback and swallows any exception the call throws,
 * so callers such as teardown code carry on.
 */
using Android.Webkit;
using Java.Interop;

namespace Mivovan.Droid.Extentions
{
    public static class WebViewExtentions
    {
        public static void SafeEvaluateJavascript(this WebView webView, string scriptToEvaluate)
        {
            try
            {                
                webView.EvaluateJavascript(scriptToEvaluate, null);
            }
            catch
            {
            }
        }
    }
}
