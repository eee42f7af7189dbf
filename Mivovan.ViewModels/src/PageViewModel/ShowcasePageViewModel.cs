/*
 * Shows a paged catalog of showcase items together with a count of available certificates. On
 * navigation it resets the toolbar and search state, subscribes to certificate-count updates, and
 * starts loading the count and page 1. GetCatalogs fetches the bag and one page from the network
 * service and maps at most 32 items to ShowcaseEntity. UpdateCollection then marks each item as
 * owned or available against the bag and adds item view models on the main thread. A certificate
 * update that leaves the count below 1 navigates back.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Models.DataBaseEntity;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Models.Tools;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.ViewModels.PageViewModel.ToolbarItems;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mivovan.ViewModels.PageViewModel
{
	public class ShowcasePageViewModel : BasePageViewModel, IEventBusSubscriber
	{
		private INetworkService _networkService;
		private readonly ILogger _logger;
		private readonly IAppConst _appConst;
		private readonly IEventBusManager _busManager;
		private readonly IAuthService _authService;
		private readonly IThreadService _threadService;

		#region public fields

		public override string PageName => "Каталог";

		private bool _waiterEnable;

		public bool WaiterEnable
		{
			get { return _waiterEnable; }
			set
			{
				if (_waiterEnable == value) return;
				_waiterEnable = value;
				OnPropertyChanged();
			}
		}

		private ObservableRangeCollection<ICatalogsItem> _catalogsItems = new ObservableRangeCollection<ICatalogsItem>();

		public ObservableRangeCollection<ICatalogsItem> CatalogItems
		{
			get { return _catalogsItems; }
			set
			{
				if (Equals(_catalogsItems, value)) return;
				_catalogsItems = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region private fields

		private List<ShowcaseEntity> _catalogs = new List<ShowcaseEntity>();
		/// <summary>
		/// Last page requested. OnNavigateTo resets it to 1, and OnLoadMoreCommand increments it
		/// before each fetch.
		/// </summary>
		private int _page = 1;

		#endregion

		#region constructor

		public ShowcasePageViewModel(
			INetworkService networkService,
			INavigationService navigationService,
			ILogger logger,
			IAuthService authService,
			IAppConst appConst,
			IEventBusManager busManager,
			IThreadService threadService,
			IAnalytics analytics)
			: base(navigationService, analytics)
		{
			_networkService = networkService;
			_logger = logger;
			_appConst = appConst;
			_busManager = busManager;
			_threadService = threadService;
			LoadMoreCommand = new ActionCommand(OnLoadMoreCommand);
			ShowHideSearchCommand = new ActionCommand(ShowHideSearch);
			SearchCommand = new ActionCommand(Search);
		}
		#endregion

		#region override methods
		public override async Task OnNavigateTo(object objParam = null)
		{

			_analytics.LogEvent("open_showcase", null);
			InitToolbar();
			Clear();
			// Paired with the Unsubscribe in OnNavigateFrom, which limits the subscription to the
			// time between the two navigation calls.
			_busManager.Subscribe<UpdateShowcaseCertCountMessage>(this);
			_page = 1;
			// Both loads start without being awaited, so base.OnNavigateTo runs while they are
			// still in flight. Passing reset true clears items left from a previous visit.
			GetCertificates();
			GetCatalogs(1,"","",true);
			await base.OnNavigateTo(objParam);
		}
		public override async Task OnNavigateFrom()
		{
			_busManager.Unsubscribe<UpdateShowcaseCertCountMessage>(this);
			await base.OnNavigateFrom();
		}
		#endregion
		#region private methods
		private void InitToolbar()
		{
			ToolbarViewModel.Clear(ToolbarItems.ToolbarItemPosition.Left);
			ToolbarViewModel.IsAutorizationViewViewVisible = false;
			ToolbarViewModel.IsLogoVisible = false;
			ToolbarViewModel.IsTitleVisible = true;
			ToolbarViewModel.IsDeviderVisible = false;
			ToolbarViewModel.NavigationButtonState = NavigationIconState.BackIcon;
			ToolbarViewModel.Title = PageName;
			ShowToolbarControlOverContent = true;
			IsAuthorizationAvailable = false;
		}

		private void Clear()
		{
			IsSearchShow = false;
			SearhTitle = "";
			SearchAuthors = "";
		}
		
		#endregion
		#region public methods

		public bool CertificatesVisibility => CertCount > 0;

		private int _certCount;
		public int CertCount
		{
			get { return _certCount; }
			set
			{
				if (_certCount == value) return;
				_certCount = value;
				// CertificatesVisibility and CertificatesText are computed from CertCount and have
				// no setters, so their change events are raised here. For example, going from 3 to
				// 0 turns visibility false.
				OnPropertyChanged(nameof(CertificatesVisibility));
				OnPropertyChanged(nameof(CertificatesText));
				OnPropertyChanged();
			}
		}

		public string CertificatesText => "Доступно: " + PluralisationHelper.GetPluralisationPhrase(CertCount, PluralisationWordsBase.BookCounts);

		private bool _isSearchShow;

		public bool IsSearchShow
		{
			get { return _isSearchShow; }
			set
			{
				if (_isSearchShow == value) return;
				_isSearchShow = value;
				OnPropertyChanged();
			}
		}

		private string _searhTitle;

		public string SearhTitle
		{
			get { return _searhTitle; }
			set
			{
				if (string.Equals(_searhTitle, value)) return;
				_searhTitle = value;
				OnPropertyChanged();
			}
		}

		private string _searchAuthors;

		public string SearchAuthors
		{
			get { return _searchAuthors; }
			set
			{
				if (string.Equals(_searchAuthors, value)) return;
				_searchAuthors = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Set by GetBag at the start of each GetCatalogs call and read by UpdateCollection to mark
		/// items as owned. It is null until the first fetch.
		/// </summary>
		private BagCollectionResponse _bag;

		
		private ActionCommand _loadMoreCommand;

		public ActionCommand LoadMoreCommand
		{
			get { return _loadMoreCommand; }
			set
			{
				if (Equals(_loadMoreCommand, value)) return;
				_loadMoreCommand = value;
				OnPropertyChanged();
			}
		}

		private ActionCommand _showHideSearchCommand;

		public ActionCommand ShowHideSearchCommand
		{
			get { return _showHideSearchCommand; }
			set
			{
				if (Equals(_showHideSearchCommand, value)) return;
				_showHideSearchCommand = value;
				OnPropertyChanged();
			}
		}

		private ActionCommand _searchCommand;

		public ActionCommand SearchCommand
		{
			get { return _searchCommand; }
			set
			{
				if (Equals(_searchCommand, value)) return;
				_searchCommand = value;
				OnPropertyChanged();
			}
		}

		public async Task GetCertificates()
		{
			CertCount = await _networkService.GetCertificates();
		}

		public async Task GetCatalogs(int page, string title, string authors, bool reset) 
		{
			// The waiter is shown here and hidden through Update on every outcome: an empty page,
			// a filled page, or any exception, since each one ends in UpdateCollection.
			WaiterEnable = true;
			try
			{
				await GetBag();
				ShowcaseCollectionResponse items;

				// If either filter is set, both are sent as given, so an empty authors field goes
				// out as an empty string. Nulls are sent only when both fields are empty.
				if (!string.IsNullOrEmpty(title) || !string.IsNullOrEmpty(authors))
				{
					items = await _networkService.GetShowcaseCollection(page.ToString(), title, authors);
				}
				else
				{
					items = await _networkService.GetShowcaseCollection(page.ToString(), null, null);
				}
				
				if (!items.Any())
				{
					UpdateCollection(new List<ShowcaseEntity>(), reset);
					return;
				}

				var catalogs = new List<ShowcaseEntity>();
				// Take(32) caps a page at 32 items. This keeps CatalogItems.Count a multiple of 32
				// after full pages, which is the condition OnLoadMoreCommand checks before
				// requesting more.
				foreach (var ci in items.Take(32))
				{
					catalogs.Add(CatalogMapProperty(ci, new ShowcaseEntity()));
				}

				UpdateCollection(catalogs, reset); 
			}
			catch (Exception)
			{
				// Any failure, including one in GetBag, shows an empty result instead of
				// propagating. With reset true this also leaves the list empty.
				UpdateCollection(new List<ShowcaseEntity>(), reset);
			}
		}

		private async Task GetBag()
		{
			_bag = await _networkService.GetBag();
		}

		/// <summary>
		/// With a non-empty list this reads _bag, so GetCatalogs or GetBag must have run first.
		/// </summary>
		public void UpdateCollection(IList<ShowcaseEntity> catalogItems, bool reset = false)
		{

			if (reset)
			{
				// With reset, the existing items are removed one by one, and the property then
				// gets a new empty collection on the main thread. New items go to whichever
				// collection CatalogItems holds when the later main-thread callback runs.
				while (CatalogItems.Any())
					CatalogItems.RemoveAt(0);

				_threadService.InvokeOnMainThread(() =>
				{
					CatalogItems = new ObservableRangeCollection<ICatalogsItem>();
				});
			}

			if (!catalogItems.Any())
			{
				Update();
				return;
			}

			var newRange = new ObservableRangeCollection<ICatalogsItem>();
			foreach (var catalogEntity in catalogItems)
			{
				var newItem = new CatalogsItemViewModel(_navigationService, _networkService, _busManager);
				// An item counts as owned (Got) when its Nomenklatura matches an entry in the
				// bag fetched in GetCatalogs.
				catalogEntity.CatalogState = _bag.Any(x => x.Nomenklatura == catalogEntity.Nomenklatura)
					? ShowcaseState.Got
					: ShowcaseState.Availible;
				newItem.Update(catalogEntity);
				newRange.Add(newItem);
			}

			// Item view models are built on the calling thread and added in one AddRange on the
			// main thread, which then clears WaiterEnable.
			_threadService.InvokeOnMainThread(() =>
			{
				CatalogItems.AddRange(newRange);
				Update();
			});
		}

		private void Update()
		{
			WaiterEnable = false;
		}

		/// <summary>
		/// Copies eight fields from the server item into the given entity and returns that same
		/// entity.
		/// </summary>
		private ShowcaseEntity CatalogMapProperty(ShowcaseItemResponse serverCatalog, ShowcaseEntity localCatalog)
		{
			localCatalog.Exists = serverCatalog.Exists;
			localCatalog.Preview = serverCatalog.Preview;
			localCatalog.Full = serverCatalog.Full;
			localCatalog.Authors = serverCatalog.Authors;
			localCatalog.Title = serverCatalog.Title;
			localCatalog.PublisherName = serverCatalog.PublisherName;
			localCatalog.Nomenklatura = serverCatalog.Nomenklatura;
			localCatalog.HeadImage = serverCatalog.HeadImage;
			return localCatalog;
		}

		private async void OnLoadMoreCommand()
		{
			// More pages load only when the count is a multiple of 32, so a short last page stops
			// paging. An empty list (0) passes this check.
			if (CatalogItems.Count % 32 != 0) return;
			// Worked case: after page 1 returns 32 items, 32 % 32 is 0, so page 2 is requested. If
			// page 2 returns 10, the count becomes 42 and later calls return early. Pages fetched
			// here carry no title or author filter and are appended, since reset is false.
			_page++;
			await GetCatalogs(_page, "", "", false);
		}

		private void ShowHideSearch()
		{
			IsSearchShow = !IsSearchShow;
		}

		private void Search()
		{
			// Search always restarts at page 1 and replaces the list (reset true). The returned
			// task is not awaited.
			GetCatalogs(1, SearhTitle, SearchAuthors, true);
		}

		public void MessageReceived(object message)
		{
			// Only UpdateShowcaseCertCountMessage is handled, and the refresh task is started
			// without awaiting it.
			if (message is UpdateShowcaseCertCountMessage)
			{
				UpdateCertCount();
			}
		}

		/// <summary>
		/// Re-reads the count from the network service and navigates back when the new count is
		/// below 1.
		/// </summary>
		private async Task UpdateCertCount()
		{
			await GetCertificates();
			if (CertCount < 1)
			{
				_navigationService.GoBack();
			}
		}

		#endregion
	}
}
