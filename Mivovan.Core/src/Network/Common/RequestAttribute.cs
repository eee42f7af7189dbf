/*
 * Marks a request class with its HTTP method and URI template, which RequestManager reads by
 * reflection.
 */
using System;

namespace Mivovan.Core.Network.Common
{
	public class RequestAttribute : Attribute
	{
		public RequestAttribute(HttpMethodEnum httpMethod, string uri)
		{
			HttpMethod = httpMethod;
			Uri = uri;
		}

		public HttpMethodEnum HttpMethod { get; set; }

		public string Uri { get; set; }
	}
}
