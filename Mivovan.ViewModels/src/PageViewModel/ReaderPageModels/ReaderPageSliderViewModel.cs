/*
 * Owns the reader's page containers and routes the reader core's URL changes to them. Init creates
 * MAX_PAGE_COUNT containers and forwards their action events through SendActionEvent, and
 * Subscribe and Unubscribe attach and detach the reader core handlers. Book and external URLs are
 * loaded into the containers. An interactive URL disables them and opens InteractivePageViewModel
 * as a modal page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Mivovan.Core.Services;

using Mivovan.Core.Services.Helper;
using Mivovan.Core.Models.Interfaces;

using Mivovan.Core.Services.Reader;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel.ReaderPageModels
{
	public class ReaderPageSliderViewModel : BaseViewModel
	{
		public event EventHandler<Action<IWebViewActions>> SendActionEvent;
		ObservableCollection<ReaderPageContainerViewModel> _readerPageContainerViewModels = new ObservableCollection<ReaderPageContainerViewModel>();

		/// <summary>
		/// Number of containers Init creates.
		/// </summary>
		public const int MAX_PAGE_COUNT = 1;

		readonly IReaderCore _readerCore;
		readonly IThreadService _threadService;
		readonly INavigationService _navigationService;
		readonly IAppConst _appConst;
		IEventBusManager _eventBus;

		public ReaderPageSliderViewModel(IReaderCore readerCore, IThreadService threadService, 
			INavigationService navigationService, IAppConst appConst, IEventBusManager eventBus)
		{
			_threadService = threadService;
			_readerCore = readerCore;
			_navigationService = navigationService;
			_appConst = appConst;

			_eventBus = eventBus;
		}

		public ObservableCollection<ReaderPageContainerViewModel> ReaderPageContainerViewModels
		{
			get => _readerPageContainerViewModels;
			set
			{
				if (Equals(_readerPageContainerViewModels, value))
					return;
				_readerPageContainerViewModels = value;
				OnPropertyChanged();
			}
		}

		public void Init()
		{
			// Each call adds another MAX_PAGE_COUNT containers to those already present, so
			// calling it twice gives two sets.
			for (int i = 0; i < MAX_PAGE_COUNT; i++)
			{
				var viewmodel = new ReaderPageContainerViewModel(_threadService, _appConst, _eventBus);
				viewmodel.SendActionEvent += Viewmodel_SendActionEvent;
				ReaderPageContainerViewModels.Add(viewmodel);
			}
		}

		public void Subscribe()
		{
			_readerCore.UrlChanged += _readerCore_UrlChanged;
			_readerCore.PageNumber += ReaderCoreOnPageNumber;
		}

		public void Unubscribe()
		{
			_readerCore.UrlChanged -= _readerCore_UrlChanged;
			_readerCore.PageNumber -= ReaderCoreOnPageNumber;
		}

		void _readerCore_UrlChanged(object sender, UrlInfo e)
		{
			// A null UrlInfo is ignored, as is any RefType not listed in the switch.
			if(e == null)
				return;

			switch (e.Type)
			{
				// Book pages and external addresses are loaded into every container.
				case RefType.Book:
				case RefType.External:
					foreach (var readerPageContainerViewModel in ReaderPageContainerViewModels)
					{
						readerPageContainerViewModel.SetUrlsFromLeft(e.UrlList);
					}

					break;
				// Containers are disabled first, and each re-enables its views when a
				// SetIsEnabledMessage arrives on the event bus. Only the first URL is passed to
				// the interactive page, and small displays get the mobile modal.
				case RefType.Interactive:
					foreach (var readerPageContainerViewModel in ReaderPageContainerViewModels)
					{
						readerPageContainerViewModel.SetIsEnable(false);
					}

					_threadService.InvokeOnMainThread(() =>
					{
						if(DisplayMetric.IsSmallDisplay)
							_navigationService.NavigateMobileModal<InteractivePageViewModel>( e.UrlList.FirstOrDefault());
						else
							_navigationService.NavigateModal<InteractivePageViewModel>(e.UrlList.FirstOrDefault());
					});

					break;
			}
		}

		private void ReaderCoreOnPageNumber(object sender, int i)
		{
			foreach (var readerPageContainerViewModel in ReaderPageContainerViewModels)
			{
			}
		}

		private void Viewmodel_SendActionEvent(object sender, Action<IWebViewActions> e)
		{
			// Re-raised with this view model as the sender, so listeners see one source for all
			// containers.
			SendActionEvent?.Invoke(this, e);
		}
	}
}
