/*
 * Manages a row of web views for one reader container, with one WebViewModel per URL.
 * SetUrlsFromLeft decides whether the incoming URLs differ from those shown. If they do, it
 * resizes the row on the main thread and gives each view its URL and navigation permission. Action
 * events from each view are re-raised as this object's SendActionEvent, and a SetIsEnabledMessage
 * on the event bus re-enables every view.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Models.Interfaces;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;

namespace Mivovan.ViewModels.PageViewModel.ReaderPageModels
{
	public class ReaderPageContainerViewModel : BaseViewModel, IEventBusSubscriber
	{
		readonly IThreadService _threadService;
		readonly IAppConst _appConst;
		IEventBusManager _eventBus;

		public event EventHandler<Action<IWebViewActions>> SendActionEvent;
		ObservableCollection<WebViewModel> _webViewModels = new ObservableCollection<WebViewModel>();

		public ReaderPageContainerViewModel(IThreadService threadService, IAppConst appConst, IEventBusManager eventBus)
		{
			_threadService = threadService;
			_appConst = appConst;

			_eventBus = eventBus;
			_eventBus.Subscribe<SetIsEnabledMessage>(this);
		}


		public ReaderPageContainerViewModel ReaderPageContainer => this;

		public ObservableCollection<WebViewModel> WebViewModels
		{
			get => _webViewModels;
			set
			{
				if (Equals(_webViewModels, value))
					return;
				_webViewModels = value;
				OnPropertyChanged();
			}
		}

		public void SetWebViewContainersCount(int n)
		{
			// Handlers are detached before clearing, so discarded views stop forwarding their
			// action events here.
			foreach (var webViewModel in WebViewModels)
			{
				webViewModel.SendActionEvent -= ViewModelItem_SendActionEvent;
			}

			WebViewModels.Clear();
			

			for (int i = 0; i < n; i++)
			{
				// Each new view has injection, the local proxy and input enabled.
				var viewModel = new WebViewModel()
				{
					InjectReadium = true,
					UseLocalServerAsProxy = true,
					IsEnabled = true
				};
				viewModel.SendActionEvent += ViewModelItem_SendActionEvent;
				WebViewModels.Add(viewModel);
			}
		}

		private void ViewModelItem_SendActionEvent(object sender, Action<IWebViewActions> e)
		{
			SendActionEvent?.Invoke(this, e);
		}

		public void SetUrlsFromLeft(System.Collections.Generic.List<string> urls)
		{
			// With several URLs, only the parts before '#' are compared, in order, and a match
			// means nothing reloads. Example: shown ["p1.html#a", "p2.html"] and incoming
			// ["p1.html#b", "p2.html"] count as the same.
			if (urls.Count > 1)
			{
				var existed = WebViewModels.Select(x => x.Url.Split('#')[0]).ToList();
				var income = new System.Collections.Generic.List<string>();
				foreach (var url in urls)
				{
					var urlParts = url.Split('#');
					income.Add(urlParts[0]);
				}

				if (existed.SequenceEqual(income))
					return;
			}
			else if (WebViewModels.Count == 1 && WebViewModels.FirstOrDefault()?.Url == urls.FirstOrDefault())
			{
				return;
			}

			// A single URL is skipped only when exactly one view shows that exact URL, fragment
			// included. Otherwise the update runs on the main thread, where the view count is made
			// to match the URL count before the URLs are assigned.
			_threadService.InvokeOnMainThread(() =>
			{
				if (urls.Count != WebViewModels.Count)
				{
					SetWebViewContainersCount(urls.Count);
				}

				for (var i = 0; i < urls.Count; i++)
				{
					// AcceptAllNavigations is set again for every address, so a reused view does
					// not keep the value from its earlier address.
					WebViewModels[i].AcceptAllNavigations = false;
					// Navigation is accepted freely only for URLs under the app's base URL that
					// contain a whitelist entry, or for any such URL when
					// BookUtilities.AcceptAllNavigations is set.
					if (urls[i].StartsWith(_appConst.BaseUrl))
					{
						if (_appConst.ReaderWhiteList.Any(x => urls[i].Contains(x)) ||
						    BookUtilities.AcceptAllNavigations)
						{
							WebViewModels[i].AcceptAllNavigations = true;
						}
					}

					WebViewModels[i].Url = urls[i];
				}
			});
		}

		public void SetIsEnable(bool isEnable)
		{
			_threadService.InvokeOnMainThread(() =>
			{
				foreach (var webViewModel in WebViewModels)
				{
					webViewModel.IsEnabled = isEnable;
				}
			});
		}

		public void MessageReceived(object message)
		{
			if (message is SetIsEnabledMessage msg)
			{
				// Any SetIsEnabledMessage enables every view; the message's contents are not read.
				SetIsEnable(true);
			}
		}
	}
}
