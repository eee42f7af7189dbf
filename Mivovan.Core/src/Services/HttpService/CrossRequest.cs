/*
 * A mutable request description made of a URI and a header dictionary, which can be created
 * straight from a URL string through an implicit conversion.
 */
#region

using System.Collections.Generic;

#endregion

namespace Mivovan.Core.Services.HttpService
{
    public class CrossRequest : Interfaces.IRequest
    {
        private IDictionary<string, string> _headers = new Dictionary<string, string>();

        public IDictionary<string, string> Headers
        {
            get => _headers;
            set => _headers = value;
        }

        public string Uri { get; set; }

        public void AddHeader(string key, string value)
        {
            // On the default Dictionary, Add throws on a repeated key, so each header name can be
            // added only once.
            _headers.Add(key, value);
        }

        public static implicit operator CrossRequest(string url)
        {
            return new CrossRequest {Uri = url};
        }
    }
}
