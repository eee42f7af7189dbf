/*
 * Runs a text search inside a book and reports everything through events: the searching state, a
 * status line, the result list, a suggested word and page jumps. SearchText cancels any earlier
 * search and starts the new one on a worker thread. With no catalog id set it searches the
 * in-memory SearchBase; otherwise it asks the network service and falls back to SearchBase when
 * the network call fails in one of three known ways. Results and status are raised only while that
 * search's token is uncancelled, so a newer search or Clear keeps stale results from arriving.
 * Result and status events from a search are raised from the Task.Run worker, not the caller's
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Models.Tools;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Exceptions;
using Xamarin.Forms;
using EventHandler = System.EventHandler;
using Mivovan.Core.Models.Book;


namespace Mivovan.ViewModels.ItemViewModel
{
	public class BookSearchService : IBookSearchService
	{
		readonly INetworkService _networkService;
		private ILogger _logger;

		/// <summary>
		/// Offline index set by SetSearchBase. The offline search reads it and writes the query
		/// into the Word of matching items, so it must be set before an offline search runs.
		/// </summary>
		public List<SearchIndexItem> SearchBase { get; set; }

		public BookSearchService(INetworkService networkService, ILogger logger)
		{
			_networkService = networkService;
			_logger = logger;
		}

		public event EventHandler<List<SearchIndexItem>> OnSearchResult;
		public event EventHandler OnSearchComplete;
		public event EventHandler<FormattedString> OnSearchStatusChanged;
		public event EventHandler<bool> IsSearchingChanged;
		public event EventHandler<string> OnHitChanged;
		public event EventHandler<int> GotToPaperPage;

		/// <summary>
		/// Empty by default, which selects the offline search; SetCatalogId with a non-empty value
		/// switches to the network search.
		/// </summary>
		string _catalogId = "";
		/// <summary>
		/// Source for the running search, replaced on each SearchText and cancelled by the next
		/// SearchText or by Clear.
		/// </summary>
		CancellationTokenSource _cancel;

		public void SearchText(string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				OnSearching(true);

				text = text.Trim();

				ChangeSearchStatus("Поиск...");

				// The previous search is cancelled before the new source is created, so only the
				// newest search can publish results.
				_cancel?.Cancel();
				_cancel = new CancellationTokenSource();
				var token = _cancel.Token;

				// The token also stops Task.Run from starting the work if it is already cancelled
				// by then.
				Task.Run(() =>
				{
					if (string.IsNullOrEmpty(_catalogId))
					{
						OnSearchStart(text, token);
					}
					else
					{
						try
						{
							// Connection loss, a bad search response and web errors are logged at
							// debug level and retried against SearchBase. Any other exception is
							// only logged as an error, and no result or status is raised for it.
							OnStartNetworkSearch(text, token);
						}
						catch (LoseConnectionException ex)
						{
							_logger.Debug(ex);
							OnSearchStart(text, token);
						}
						catch (SearchResponseException ex)
						{
							_logger.Debug(ex);
							OnSearchStart(text, token);
						}
						catch (WebException ex)
						{
							_logger.Debug(ex);
							OnSearchStart(text, token);
						}
						catch (System.Exception e)
						{
							_logger.Error(e);
						}
					}
				}, token);
			}
		}

		public void GoToPage(int objPaperPageNumber)
		{
			GotToPaperPage?.Invoke(this, objPaperPageNumber);
		}

		public void SetCatalogId(string catalogId)
		{
			_catalogId = catalogId;
		}

		public void SetSearchBase(List<SearchIndexItem> searchBase)
		{
			SearchBase = searchBase;
		}

		/// <summary>
		/// Cancels the running search and resets listeners to an empty status, the not-searching
		/// state and an empty result list.
		/// </summary>
		public void Clear()
		{
			_cancel?.Cancel();
			ChangeSearchStatus("");
			OnSearching(false);
			ChangeSearchResult(new List<SearchIndexItem>());
		}

		void OnStartNetworkSearch(string obj, CancellationToken token)
		{
			// Blocks the worker thread on the async call. GetAwaiter().GetResult() rethrows the
			// original exception rather than an AggregateException, so the typed catch blocks in
			// SearchText can match it.
			var response = _networkService.SearchText(_catalogId, obj).GetAwaiter().GetResult();


			FormattedString status = new FormattedString();
			List<SearchIndexItem> tempResults = new List<SearchIndexItem>();
			if (response.SearchMeta.total_count > 0)
			{
				foreach (var excerpt in response.SearchExcerpts)
				{
					if (token.IsCancellationRequested)
						return;

					// Excerpts without any word are skipped, and only the first word is kept. The
					// status counts the kept excerpts, not total_count: with total_count 5 and two
					// excerpts lacking words, the status reports 3.
					if (excerpt.word?.Any() == true)
					{
						var newItem = new SearchIndexItem
						{
							PaperPageNumber = excerpt.paper_page,
							FullText = excerpt.except,
							Word = excerpt.word[0]
						};

						tempResults.Add(newItem);
					}
				}

				// The string becomes a FormattedString through its implicit conversion.
				status = "Найдено " + PluralisationHelper.GetPluralisationPhrase(tempResults.Count,
					          PluralisationWordsBase.SearchMatches);
			}
			else
			{
				// With no hits but a suggestion, the status shows the first suggested word in a
				// second, underlined span, and OnHitChanged raises that same word for listeners.
				if (response.SearchMeta?.suggest?.Any() == true)
				{
					var span = new FormattedString();
					span.Spans.Add(new Span()
					{
						Text = "Ничего не найдено. Возможно вы имели ввиду "
					});

					span.Spans.Add(new Span()
					{
						Text = "<<" + response.SearchMeta.suggest[0] + ">>",
						FontFamily = "Underline",
						FontSize = 14
					});

					SetHit(response.SearchMeta.suggest[0]);

					status = span;
				}
				else
				{
					status = "Ничего не найдено";
				}
			}


			// A search cancelled while running publishes neither its results nor its status.
			if (!token.IsCancellationRequested)
			{
				ChangeSearchResult(tempResults);
				ChangeSearchStatus(status);
			}
		}

		void SetHit(string s)
		{
			OnHitChanged?.Invoke(this, s);
		}

		void OnSearchStart(string obj, CancellationToken token)
		{
			List<SearchIndexItem> tempResults = new List<SearchIndexItem>();
			

			// An empty SearchBase means there is no offline data, so an empty result and an
			// offline-unavailable status are raised instead of searching.
			if (!SearchBase.Any())
			{
				if (!token.IsCancellationRequested)
				{
					ChangeSearchResult(tempResults);

					ChangeSearchStatus("Поиск в режиме оффлайн не доступен");
				}

				return;
			}

			foreach (SearchIndexItem indexItem in SearchBase)
			{
				if (!token.IsCancellationRequested)
				{
					// Case-insensitive substring match using the current culture's ToLower.
					// Matches are the SearchBase objects themselves, so setting Word changes them
					// in place for any later reader.
					if (indexItem.FullText.ToLower().Contains(obj.ToLower()))
					{
						indexItem.Word = obj;
						tempResults.Add(indexItem);
					}
				}
				else
				{
					return;
				}
			}

			if (!token.IsCancellationRequested)
			{
				ChangeSearchResult(tempResults);

				ChangeSearchStatus("Найдено " + PluralisationHelper.GetPluralisationPhrase(tempResults.Count,
					               PluralisationWordsBase.SearchMatches));
			}
		}

		void ChangeSearchStatus(FormattedString status)
		{
			OnSearchStatusChanged?.Invoke(this, status);
		}

		void ChangeSearchResult(List<SearchIndexItem> tempResults)
		{
			OnSearchResult?.Invoke(this, tempResults);
		}

		void OnSearching(bool b)
		{
			IsSearchingChanged?.Invoke(this, b);
		}
	}
}
