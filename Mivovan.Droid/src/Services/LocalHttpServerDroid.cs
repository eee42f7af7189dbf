using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.HttpService;
using Mivovan.Core.Services.HttpService.Interfaces;

namespace Mivovan.Droid.Services
{
    /// <summary>
    /// The local server the reader's web view loads a downloaded book from: an HttpListener on
    /// 127.0.0.1 whose requests ("/&lt;tempId&gt;/&lt;file&gt;") the response provider answers from the
    /// open book's container.
    /// </summary>
    public class LocalHttpServerDroid : LocalHttpServer
    {
        private HttpListener _listener;
        private Thread _serverThread;

        public LocalHttpServerDroid(IHttpResponseProvider httpResponseProvider, ILogger logger, IAppContentProvider appContentProvider)
            : base(httpResponseProvider, logger, appContentProvider)
        {
        }

        public override bool IsStarted()
        {
            return _listener != null && _listener.IsListening;
        }

        /// <summary>
        /// The port the system gives for port 0, released again for the listener to take.
        /// </summary>
        protected override int GetAvailablePort()
        {
            var tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            var port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return port;
        }

        protected override void StartServerThread()
        {
            // Start has just set the schema to this server's prefix.
            _listener = new HttpListener();
            _listener.Prefixes.Add(_contentProvider.Schema);
            _listener.Start();
            _serverThread = new Thread(Listen) { IsBackground = true };
            _serverThread.Start();
        }

        protected override void StopServerThread()
        {
            // Closing the listener ends the wait in Listen.
            _listener?.Close();
            _listener = null;
            _serverThread = null;
        }

        /// <summary>
        /// Accepts one request at a time; ListenerCallback answers each on a pool thread.
        /// </summary>
        protected override void Listen()
        {
            var listener = _listener;
            try
            {
                while (listener.IsListening)
                {
                    var result = listener.BeginGetContext(ListenerCallback, listener);
                    result.AsyncWaitHandle.WaitOne();
                }
            }
            catch (Exception e)
            {
                // The listener was closed while waiting.
                _logger.Debug(e);
            }
        }

        protected override void RequestWorker(IAsyncResult result, CancellationTokenSource token)
        {
            var context = ((HttpListener)result.AsyncState).EndGetContext(result);
            try
            {
                // The provider reads the book and file from the path and the range from the headers.
                var request = new CrossRequest { Uri = context.Request.Url.LocalPath };
                foreach (var key in context.Request.Headers.AllKeys)
                {
                    request.AddHeader(key, context.Request.Headers[key]);
                }

                var response = _httpResponseProvider.GetResponse(request, token);
                context.Response.StatusCode = _statusDictionary.TryGetValue(response.StatusCode, out var status) ? (int)status : response.StatusCode;
                context.Response.ContentType = response.MimeType;
                foreach (var header in response.Headers)
                {
                    // HttpListener sets the length and connection headers itself, from its properties.
                    switch (header.Key)
                    {
                        case "Content-Length":
                            context.Response.ContentLength64 = long.Parse(header.Value, CultureInfo.InvariantCulture);
                            break;
                        case "Connection":
                            context.Response.KeepAlive = header.Value != "Close";
                            break;
                        case "Keep-Alive":
                            break;
                        default:
                            try
                            {
                                context.Response.AddHeader(header.Key, header.Value);
                            }
                            catch (ArgumentException e)
                            {
                                // A header HttpListener writes itself (from a forwarded web response).
                                _logger.Debug(e);
                            }
                            break;
                    }
                }

                using (var data = response.Data)
                {
                    data?.CopyTo(context.Response.OutputStream);
                }
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
