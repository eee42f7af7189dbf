/*
 * Builds the HttpClientHandler for outgoing HTTP calls, choosing a handler class by the requested
 * type and then adding proxy and decompression settings. The type picks the base class:
 * ModernHttpClient's NativeMessageHandler for RequestWorker and a plain HttpClientHandler
 * otherwise. On Android the handler comes from the external link handler instead. Proxy settings
 * are read from app settings on every call, so a handler fetched before the user changes them
 * keeps the old values until a new one is requested.
 */
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services.Interfaces;
using ModernHttpClient;
using System;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;

namespace Mivovan.Core.Network
{
    public class HttpClientHandlerProvider : IHttpClientHandlerProvider, IDisposable
    {
        private IAppSettings _appSettings;

        private IExternalLinkHandler _linkHandler;

        public HttpClientHandlerProvider(IAppSettings appSettings, IExternalLinkHandler linkHandler)
        {
            _appSettings = appSettings;
            _linkHandler = linkHandler;
        }

        public HttpClientHandler GetHandler(HttpClientHandlerType type)
        {
            HttpClientHandler handler;

            if (type == HttpClientHandlerType.RequestWorker)
            {
                handler = new NativeMessageHandler()
                {
                    AllowAutoRedirect = true
                };
            }
            else
            {
                handler = new HttpClientHandler()
                {
                    AllowAutoRedirect = true
                };
            }

            // On Android the handler built above is discarded, including its AllowAutoRedirect
            // setting; the proxy and decompression steps below act on whatever the link handler
            // returns.
            if (Device.OS == TargetPlatform.Android)
            {
                handler = _linkHandler.GetHttpClientHandler();
            }

            if (_appSettings.Settings.UseProxy)
            {
                var proxyModel = _appSettings.Settings.ProxyModel;
                var adress = proxyModel.Adress ?? string.Empty;
                var proxy = new WebProxyPCL(adress.StartsWith("http", StringComparison.Ordinal) ? adress : "http://" + adress,
                    proxyModel.Port, proxyModel.Login, proxyModel.Password);

                handler.Proxy = proxy;
                handler.UseProxy = true;
                handler.PreAuthenticate = true;
                handler.UseDefaultCredentials = true;
                handler.Credentials = CredentialCache.DefaultNetworkCredentials;
            }

            // Only Global and RequestWorker handlers get gzip and deflate decompression; other
            // types keep the handler's default AutomaticDecompression.
            if (type == HttpClientHandlerType.Global || type == HttpClientHandlerType.RequestWorker)
            {
                handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }

            return handler;
        }

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// Only drops the settings reference and marks the instance as disposed; the link handler
        /// reference stays set and handlers already returned are not disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                _appSettings = null;

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

    }
}
