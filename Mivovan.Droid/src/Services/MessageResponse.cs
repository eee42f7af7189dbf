/*
 * Sends an HTTP request synchronously by blocking on HttpClient.SendAsync with the whole body
 * buffered. It returns the response whatever its status code.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Autofac;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.Forms.Core.DIContainer;

namespace Mivovan.Droid.Services
{
    public class MessageResponse : IHttpMessageResponse
    {
        public HttpResponseMessage GetResponseMessage(HttpRequestMessage request, HttpClient httpClient, CancellationTokenSource token = null)
        {
            HttpResponseMessage resp = null;

            try
            {
                if (token != null)
                    resp = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, token.Token).Result;
                else
                    resp = httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead).Result;

                return resp;
            }
            catch (AggregateException aex)
            {
                AppContainer.Container.Resolve<ILogger>().Debug(aex);
                // The first inner exception is rethrown, so callers see the underlying error
                // rather than the wrapper. Any other failure becomes a WebException that carries
                // the cause.
                if (aex.InnerExceptions.Any())
                    throw aex.InnerExceptions[0];
                else
                    throw new WebException("UnknowWebException", aex.InnerException);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<ILogger>().Debug(ex);
                throw new WebException("UnknowWebException", ex);
            }
        }
    }
}
