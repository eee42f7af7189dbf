/*
 * Implements IWebProxy with one fixed proxy Uri that GetProxy returns for every destination, while
 * IsBypassed returns false so no host skips the proxy.
 */
using System;
using System.Net;

namespace Mivovan.Core.Network
{
    /*
     * Хелпер для работы с прокси
     */
    public class WebProxyPCL : IWebProxy
    {
        private readonly Uri _proxyUri;

        public ICredentials Credentials { get; set; }

        #region Constructors
        public WebProxyPCL(Uri proxyUri)
        {
            this._proxyUri = proxyUri;
        }
          
        public WebProxyPCL(string proxyUrl, string port, string login, string password)
        {
            this._proxyUri = null;
            try
            {
                if (String.IsNullOrWhiteSpace(port))
                {                    
                    // A null proxyUrl is replaced before parsing; if parsing then throws,
                    // _proxyUri stays null.
                    this._proxyUri = new Uri((proxyUrl != null) ? proxyUrl : "");
                }
                else
                {
                    this._proxyUri = new Uri(proxyUrl + ":" + port);
                }
            }
            catch(Exception)
            {
            }

            this.Credentials = new NetworkCredential(login, password);
        }

        #endregion

        public Uri GetProxy(Uri destination)
        {
            return _proxyUri;
        }

        public bool IsBypassed(Uri host)
        {
            return false;
        }
    }
}
