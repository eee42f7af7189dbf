/*
 * Mutable request: a settable Uri, plus headers added by key through AddHeader and read back
 * through Headers.
 */
using System.Collections.Generic;

namespace Mivovan.Core.Services.HttpService.Interfaces
{
    public interface IRequest
    {
        string Uri { get; set; }
        void AddHeader(string key, string value);
        IDictionary<string, string> Headers { get; }
    }
}
