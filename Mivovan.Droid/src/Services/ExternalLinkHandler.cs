using System;
using System.Net.Http;
using Mivovan.Core.Services.Interfaces;
using ModernHttpClient;
using Xamarin.Forms;

namespace Mivovan.Droid.Services
{
    public class ExternalLinkHandler : IExternalLinkHandler
    {
        /// <summary>
        /// Hands the link to the system, which opens it in the browser.
        /// </summary>
        public void OpenLink(string fullUrl)
        {
            Device.OpenUri(new Uri(fullUrl));
        }

        /// <summary>
        /// The native Android handler; a new one on every call, since its user disposes it.
        /// </summary>
        public HttpClientHandler GetHttpClientHandler()
        {
            return new NativeMessageHandler()
            {
                AllowAutoRedirect = true
            };
        }
    }
}
