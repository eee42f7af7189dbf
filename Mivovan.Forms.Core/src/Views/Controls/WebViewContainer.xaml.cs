/*
 * Wraps a WebView declared in XAML and offers a teardown method and a developer-tools hook.
 */
using Autofac;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Forms.Core.DIContainer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Controls
{
    public partial class WebViewContainer : Grid
    {
        public WebViewContainer() 
        {
            InitializeComponent ();
        }

        public void Clear()
        {
            try
            {
                if (WebView != null)
                {
                    // Loading about:blank unloads the current page before the WebView is disposed.
                    WebView.Source = new UrlWebViewSource { Url = "about:blank" };
                    WebView.Clear?.Invoke();
                    // The delegate is cleared after it is invoked, so a later Clear call cannot
                    // run it again.
                    WebView.Clear = null;
                    WebView.Dispose();
                }
            }
            catch (System.Exception e)
            {
                // Failures during teardown are logged at debug level and are not rethrown.
                AppContainer.Container.Resolve<ILogger>().Debug(e);
            }
        }

        public void ShowDevTools()
        {
            WebView?.ShowDevTools?.Invoke();
        }
    }
}
