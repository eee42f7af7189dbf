/*
 * Turns a request model into an HTTP call and the reply into a Response<T>. GetResponse serializes
 * the model, reads its Request attribute for the method and URI template, fills in the template
 * and hands off to IRequestWorker. SendRequest then parses the body as JSON and maps it to success
 * data, a list of errors, or a thrown WebRequestException. A missing token defaults to the auth
 * service's token, and one exact invalid-token reply logs the user out.
 */
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Exceptions;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Models.interfaces;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.Network.Models.Error;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace Mivovan.Core.Network
{
	public class RequestManager : IRequestManager
	{
		private static readonly object _refreshLocker = new object();

		private readonly ILogger _logger;

		private readonly IRequestWorker _requestWorker;

		private readonly IAppConst _appConst;

		/// <summary>
		/// Сервис для работы с авторизацией 
		/// </summary>
		private readonly IAuthService _authService;

		private Task _refreshTask;
		private static bool _isRefreshing;

		public RequestManager(ILogger logger,
			IRequestWorker requestWorker,
			IAppConst appConst,
			IAuthService authService)
		{
			_logger = logger;
			_requestWorker = requestWorker;
			_appConst = appConst;
			_authService = authService;
		}

		public async Task<Response<T>> Request<T>(INetworkRequest request, Token token = null, Dictionary<string, string> templateValues = null, string accountId = null)
			where T : INetworkResponse
		{
			// If the resulting token is still null, HttpRequestWorker sends no Authorization
			// header.
			token = token ?? _authService.GetToken();

			return await SendRequest<T>(request, token, templateValues, accountId);
		}

		private async Task<Response<T>> SendRequest<T>(INetworkRequest request, Token token = null, Dictionary<string, string> templateValues = null, string accountId = null)
		   where T : INetworkResponse
		{
			token = token ?? _authService.GetToken();

			var response = await GetResponse<T>(request, token, templateValues, accountId);
			// An empty body becomes the JSON literal null, which parses to a non-object token and
			// deserializes to T's default, so the caller gets a "success" with no Data.
			response = string.IsNullOrWhiteSpace(response) ? "null" : response;

			// Exact match against one literal body, so any change in spacing or wording skips the
			// logout. Processing continues, and this body is later returned as Data.
			if (response == "{\"detail\":\"Недопустимый токен.\"}")
			{
				_authService.Logout();
			}

			JToken jToken = null;
			// Unparseable bodies, such as an HTML error page, are returned as a single ErrorItem
			// holding the parser message instead of throwing.
			try
			{
				jToken = JToken.Parse(response);
			}
			catch (Exception e)
			{
				_logger.Error(e, "Ошибка десериализации ответа сервера");

				var er = new Response<T>();
				er.Errors = new List<ErrorItem>()
				{
					new ErrorItem { Title = "Ошибка ответа сервера", Detail = e.Message },
				};

				return er;
			}

			if (jToken is JObject)
			{
				// Only the first property is checked, so an errors key anywhere else falls through
				// to the old-API check or to deserialization into T.
				if (jToken.First?.Path == "errors")
				{
					var result = new ErrorResponse()
					{
						Errors = new List<ErrorItem>()
						{
							new ErrorItem() { Detail = "Неизвестная ошибка сети" }
						}
					};

					// The first attempt reads the CustomErrorResponse format and joins the first
					// field's messages into one Detail, each followed by ". ". Three known codes
					// are replaced by fixed texts; e.g. messages "x" and "y" give "x. y. ".
					try
					{
						string outText = null;

						var errors = JsonConvert.DeserializeObject<CustomErrorResponse>(response);
						// Only the first field's list is used. An empty collection makes First
						// throw, and the empty catch keeps the default "unknown error" result.
						var firstError = errors?.Errors?.Values?.First();

						if (firstError != null)
						{
							foreach (var item in firstError)
							{
								if (item.Code == "taken")
								{
									outText += "Такой E-mail уже зарегистрирован. ";
								}
								else if (item.Code == "already_activated_by")
								{
									outText += "Этот код уже активирован. ";
								}
								else if (item.Code == "not_applicable_for_apps")
								{
									outText += "Этот код только для сайта. ";
								}
								else
								{
									outText = $"{outText}{item.Message}. ";
								}
							}
						}

						result = new ErrorResponse()
						{
							Errors = new List<ErrorItem>()
							{
								new ErrorItem() { Detail = outText ?? "Неизвестная ошибка сети" }
							}
						};
					} 
					catch { }

					// Replaces the first result whenever ErrorResponse deserialization succeeds;
					// if it throws, the earlier result stands.
					try
					{
						result = JsonConvert.DeserializeObject<ErrorResponse>(response);
					} 
					catch { }

					var error = new Response<T>
					{
						Errors = result.Errors
					};
					return error;
				}

				// Old-API replies with a top-level error property are thrown as a
				// WebRequestException carrying the server text, or a generic message. Any other
				// failure while reading them is logged and rethrown as a generic server error.
				if (jToken.Any(i => i.Path == "error"))
				{
					try
					{
						var error = JsonConvert.DeserializeObject<ErrorResponseOldApi>(response);
						throw new WebRequestException(error?.Error ?? "Ошибка отправки запроса");
					}
					catch (WebRequestException e)
					{
						_logger.Debug(e);
						throw;
					}
					catch (Exception e)
					{
						_logger.Error(e, "Критическая ошибка сервера");
						throw new WebRequestException("Ошибка сервера");
					}
				}
			}

			// Everything else, including arrays and plain values, is deserialized straight into T
			// and returned as success.
			var model = JsonConvert.DeserializeObject<T>(response);

			return new Response<T>
			{
				Data = model
			};
		}

		/// <summary>
		/// Получить ответ сервера
		/// </summary>
		/// <param name="accountId">Аккаунт пользователя, от имени которого делается запрос</param>
		private async Task<string> GetResponse<T>(INetworkRequest request, Token token = null, Dictionary<string, string> templateValues = null, string accountId = null)
			where T : INetworkResponse
		{
			// Nulls and default values (0, false) are left out, so a model with nothing set
			// serializes to {} and is then sent with an empty body.
			var json = JsonConvert.SerializeObject(request, Formatting.Indented, new JsonSerializerSettings
			{
				DefaultValueHandling = DefaultValueHandling.Ignore,
				NullValueHandling = NullValueHandling.Ignore,
				MissingMemberHandling = MissingMemberHandling.Ignore,
			});

			json = json ?? string.Empty;

			if (json == "{}")
			{
				json = string.Empty;
			}

			var info = GetServerMethodAttribute(request);
			var httpMethod = info.HttpMethod;


			HttpMethod method;

			// PATCH is created from its method name; any other enum value throws a plain
			// Exception.
			switch (httpMethod)
			{
				case HttpMethodEnum.Get:
					method = HttpMethod.Get;
					break;
				case HttpMethodEnum.Post:
					method = HttpMethod.Post;
					break;
				case HttpMethodEnum.Put:
					method = HttpMethod.Put;
					break;
				case HttpMethodEnum.Delete:
					method = HttpMethod.Delete;
					break;
				case HttpMethodEnum.Patch:
					method = new HttpMethod("PATCH");
					break;
				default:
					throw new Exception();
			}

			var baseUrl = UriHelper.ImplementUrl(info.Uri, _appConst.BaseUrl);

			// Keys are replaced as literal substrings in dictionary order, so a value that
			// contains another key can be replaced again by a later key.
			if (templateValues != null)
			{
				foreach (var key in templateValues.Keys)
				{
					var value = templateValues[key];
					baseUrl = baseUrl.Replace(key, value);
				}
			}

			// new Uri throws UriFormatException if the filled string is not a valid absolute URI.
			var uri = new Uri(baseUrl);

			return await _requestWorker.SendRequest(uri, method, json, token, accountId);
		}

		/// <summary>
		/// First throws InvalidOperationException for a request class without RequestAttribute; the
		/// true argument lets attributes on base classes count.
		/// </summary>
		private RequestAttribute GetServerMethodAttribute(object request)
		{
			return (RequestAttribute)request
				.GetType()
				.GetTypeInfo()
				.GetCustomAttributes(true)
				.First(i => i is RequestAttribute);
		}

	}
}
