/*
 * Base for a local HTTP server whose listener details are left to subclasses. Start resets the
 * cancellation token and asks for a port. When the port is positive, it publishes the base address
 * to the content provider and BookUtilities, then starts the listener thread. Stop cancels the
 * token and drops it. ListenerCallback gates each request through a 50-slot semaphore and hands it
 * to RequestWorker with the current token.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.HttpService;
using Mivovan.Core.Services.HttpService.Interfaces;
using Mivovan.Core.Services.Helper;
using Xamarin.Forms;

namespace Mivovan.Core.Services
{
    /// <summary>
    ///     Simple HTTP Server
    /// </summary>
    public abstract class LocalHttpServer
    {
        /// <summary>
        /// Static, so the 50 slots are shared by every server instance in the process.
        /// </summary>
        protected static readonly SemaphoreSlim _workersSemaphore = new SemaphoreSlim(50, 50);
        protected CancellationTokenSource _cancel;

        protected IHttpResponseProvider _httpResponseProvider;
        protected ILogger _logger;
        protected IAppContentProvider _contentProvider;
        /// <summary>
        /// Maps the CrossResponseStatus codes to HttpStatusCode; 401 has no entry.
        /// </summary>
        protected Dictionary<int, HttpStatusCode> _statusDictionary;

        public abstract bool IsStarted();

        protected abstract int GetAvailablePort();

        protected abstract void StartServerThread();

        protected abstract void StopServerThread();

        protected abstract void Listen();

        protected abstract void RequestWorker(IAsyncResult result, CancellationTokenSource token);

        public LocalHttpServer(IHttpResponseProvider httpResponseProvider, ILogger logger, IAppContentProvider appContentProvider)
        {
            _cancel = new CancellationTokenSource();
            _statusDictionary = new Dictionary<int, HttpStatusCode>()
            {
                {CrossResponseStatus.Ok, HttpStatusCode.OK },
                {CrossResponseStatus.NotFound, HttpStatusCode.NotFound },
                {CrossResponseStatus.PartialContent, HttpStatusCode.PartialContent },
                { CrossResponseStatus.RangeNotSatisfiable,HttpStatusCode.RequestedRangeNotSatisfiable },
            };
            _contentProvider = appContentProvider;
            _logger = logger;
            _httpResponseProvider = httpResponseProvider;
        }

        public void Start()
        {
            ResetRequests();
            var port = GetAvailablePort();
            if (port > 0)
            {
                var prefixes = Device.RuntimePlatform == "WPF"||Device.RuntimePlatform == "GTK" ? $"http://localhost:{port}/" :$"http://127.0.0.1:{port}/";
                _contentProvider.Schema = prefixes;
                BookUtilities.Schema = prefixes;
                StartServerThread();
                _logger.Debug($"!!!!!!!!!!!!!!!!!!!!\nHTTP Server started at {_contentProvider.Schema}!\n!!!!!!!!!!!!!!!!!!!!");
            }
        }

        public void Stop()
        {
            _logger.Debug("!!!!!!!!!!!!!!!!!!!!\nHTTP Server Stopped!\n!!!!!!!!!!!!!!!!!!!!");
            _cancel?.Cancel();
            // With the token null, later callbacks return at once without taking a slot.
            _cancel = null;
            StopServerThread();
        }

        public void ResetRequests()
        {
            // Cancels any work holding the old token before handing out a fresh one.
            _cancel?.Cancel();
            _cancel = new CancellationTokenSource();
        }

        protected void ListenerCallback(IAsyncResult result)
        {
            try
            {
                if (_cancel == null || _cancel.IsCancellationRequested)
                {
                    return;
                }

                // Waits at most one second for a slot; a cancelled token throws here, and the
                // empty catch absorbs the exception.
                _workersSemaphore.Wait(TimeSpan.FromSeconds(1), _cancel.Token);

                // Stop can set the token to null while the wait is blocked, so it is checked
                // again.
                if (_cancel != null)
                {
                    _cancel.Token.ThrowIfCancellationRequested();
                    RequestWorker(result, _cancel);
                }
            }
            catch
            {

            }

            try
            {
                // Reached after the worker returns or throws, but not after the early return
                // above. The catch absorbs a SemaphoreFullException when the count is already at
                // 50.
                _workersSemaphore.Release();
            }
            catch
            {

            }
        }
    }
}
