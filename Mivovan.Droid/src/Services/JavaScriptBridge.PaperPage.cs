/*
 * Part of the bridge object that page scripts call. It holds the current paper-page source and the
 * paper-page script, and page code can update both through two exported JavaScript methods.
 */
using Android.Webkit;
using Java.Interop;
using Mivovan.Droid.Controls;
using Mivovan.Forms.Core.Views.Controls;
using System;
using Xamarin.Forms;
using static Android.Icu.Util.LocaleData;

namespace Mivovan.Droid.Services
{
    public partial class JavaScriptBridge : Java.Lang.Object
    {
        /// <summary>
        /// The renderer is held only weakly, so the bridge does not keep it alive after the
        /// renderer is released.
        /// </summary>
        readonly WeakReference<WebViewDroid> webViewRenderer;

        private string paperPageSrc;
        public string PaperPageSrc {
            get { return paperPageSrc; }
            set {
                paperPageSrc = value;            }
        }

        private string paperPageScript;
        public string PaperPageScript
        {
            get { return paperPageScript; }
            set
            {
                paperPageScript = value;
            }
        }

        public JavaScriptBridge(WebViewDroid webViewRenderer)
        {
            this.webViewRenderer = new WeakReference<WebViewDroid>(webViewRenderer);
        }

        [JavascriptInterface]
        [Export("PaperPageChanged")]
        public void PaperPageChanged(string src)
        {
            // The source is set on the main thread and the call is not awaited, so PaperPageSrc
            // can still hold the old value when this method returns.
            Device.InvokeOnMainThreadAsync(() =>
            {
                PaperPageSrc = src;
            });
        }

        [JavascriptInterface]
        [Export("PaperPageScriptChanged")]
        public void PaperPageScriptChanged(string script)
        {
            // Unlike PaperPageChanged, the script is stored right away on the thread that called
            // the interface.
            PaperPageScript = script;
        }
    }
}
