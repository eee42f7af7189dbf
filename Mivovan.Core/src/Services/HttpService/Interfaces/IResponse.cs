/*
 * Holds a response's mime type, status code, data stream and headers. StatusCode can be set, while
 * IsSuccessStatusCode is get-only. Headers is a concrete Dictionary, where IRequest exposes
 * IDictionary.
 */
using System.Collections.Generic;
using System.IO;

namespace Mivovan.Core.Services.HttpService.Interfaces
{
    /// <summary>
    /// Interface that abstract over HttpResponseMessage
    /// </summary>
    public interface IResponse
    {
        string MimeType { get; set; }
        int StatusCode { get; set; }
        bool IsSuccessStatusCode { get; }
        Stream Data { get; set; }
        void AddHeader(string key, string value);
        Dictionary<string, string> Headers { get; }
    }
}
