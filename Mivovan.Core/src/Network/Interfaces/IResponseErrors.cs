/*
 * JSON shapes for server replies: Response<T> holds either Data or a list of ErrorItem, while
 * ErrorResponse and ErrorResponseOldApi match the two error formats RequestManager parses.
 */
using Mivovan.Core.Services.Network.Models.Error;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Mivovan.Core.Network.Interfaces
{
	public class Response<T>
	{
		public T Data { get; set; }

		public List<ErrorItem> Errors { get; set; }

		/// <summary>
		/// Success means Errors is null; an empty list still counts as a failure.
		/// </summary>
		public bool IsSuccess => Errors == null;
	}

	public class Source
	{
		[JsonProperty("pointer")]
		public string Pointer { get; set; }
	}

	public class ErrorItem
	{
		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("detail")]
		public string Detail { get; set; }

		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("source")]
		public Source Source { get; set; }
	}

	public class ErrorResponse
	{
		[JsonProperty("errors")]
		public List<ErrorItem> Errors { get; set; }
	}

	public class ErrorResponseOldApi
	{
		[JsonProperty("error")]
		public string Error { get; set; }

		[JsonProperty("code")]
		public string Code { get; set; }
	}
}
