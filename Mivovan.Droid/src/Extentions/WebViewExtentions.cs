/*
 * Runs a script in an Android WebView from any thread. It first reads the view's width, returning
 * early if the managed wrapper is already disposed. It then posts the work to the main looper,
 * using EvaluateJavascript on newer systems and a "javaScript:" URL on older ones. Exceptions
 * thrown while running the script are swallowed.
 */
using System;
using Android.OS;
using Android.Webkit;
using Android.Views;

namespace Mivovan.Droid.Extentions
{
    //It is required because of stable lless than the 4.4
    public static class WebViewExtentions
    {
        public static void SafeEvaluateJavascript(this WebView view, string script)
        {
            
            try
            {
                // The value is unused. Reading it touches the native peer, so a disposed wrapper
                // throws here and nothing is posted.
                var width = view?.Width;
            }
            catch (ObjectDisposedException)
            {                
                return;
            }
            
            using (var h = new Handler(Looper.MainLooper))
                h.Post(() =>
                {
                    try
                    {
                        // API level 19 is Android 4.4. A null script becomes empty on this branch.
                        if ((int) Build.VERSION.SdkInt >= 19)
                        {
                            view?.EvaluateJavascript(script ?? string.Empty, null);
                        }
                        else
                            view.LoadUrl("javaScript:" + script);
                    }
                    catch (ArgumentException e)
                    {
                    }
                    catch (Exception e)
                    {
                    }
                });
        }
    }
}
