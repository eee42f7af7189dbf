/*
 * Holds a response's status, MIME type, body stream and headers, built through one of three
 * constructors.
 */
#region

using System.Collections.Generic;
using System.IO;
using Mivovan.Core.Services.HttpService.Interfaces;

#endregion

namespace Mivovan.Core.Services.HttpService
{
    public class CrosslResponse : IResponse
    {
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        /// <summary>
        /// Leaves StatusCode at 0, which IsSuccessStatusCode reports as false.
        /// </summary>
        public CrosslResponse()
        {
        }

        public CrosslResponse(int status, string mimeType, Stream data)
        {
            StatusCode = status;
            MimeType = mimeType;
            Data = data;
        }

        public CrosslResponse(int status)
        {
            StatusCode = status;
        }

        public Stream Data { get; set; }
        public string MimeType { get; set; }
        public int StatusCode { get; set; }
        /// <summary>
        /// Inclusive 2xx range: 206 counts as success, while 404 and 416 do not.
        /// </summary>
        public bool IsSuccessStatusCode => StatusCode >= 200 && StatusCode <= 299;
        public Dictionary<string, string> Headers => _headers;

        public void AddHeader(string key, string value)
        {
            // Throws on a repeated header name, since Dictionary.Add rejects duplicates.
            _headers.Add(key, value);
        }
    }
}
