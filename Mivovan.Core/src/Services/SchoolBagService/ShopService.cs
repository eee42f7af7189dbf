/*
 * Pages through the shop catalog from the network and publishes it as ShopEntity lists through
 * events. LoadShop is the entry point: it ignores calls while a load runs or when every page is
 * fetched, then on a background task cancels the previous load and runs LoadShopHandler. The
 * handler advances _page, LoadShopItems fetches and maps that page, and NotifyListChange raises
 * OnItemsLoaded for page one or OnItemsUpdated for later pages and passes the list to the payment
 * service. On failure NotifyOnError steps _page back so the same page is requested again. SetSort,
 * Reset, SearchInShop and filter changes all reset the paging state before calling LoadShop.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.PaymentService;
using Mivovan.Core.Services.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.SchoolBagService
{
    public class ShopService : IShopService
    {
        /// <summary>
        /// Page size sent with every catalog request.
        /// </summary>
        private const int PER_PAGE = 60;
        private const string BOOKS_NAME = "Магазин";

        public string SearchText { get; set; } = "";

        private readonly IRepository _repository;
        private readonly IAuthService _authServise;
        private readonly INetworkService _networkService;
        private readonly IThreadService _threadService;
        /// <summary>
        /// Replaced by each fetched page, so it holds only the most recent page.
        /// </summary>
        private IEnumerable<ShopEntity> _localBooks;
        private SortType _sortType { get; set; } = new SortType { Ascending = true, FreeOnly = false, Sort = Sort.ABC };
        private int _page;
        /// <summary>
        /// Null while a request runs, then the server's total; the search status text is shown only
        /// when it has a value.
        /// </summary>
        private int? _totalCount;
        /// <summary>
        /// Starts at 1 so the first LoadShop, with _page at 0, passes the end-of-pages check.
        /// </summary>
        private int _totalPage = 1;
        /// <summary>
        /// Set by LoadShop; cleared only by NotifyListChange, NotifyOnError and the reset methods.
        /// </summary>
        private bool _isLoading;
        private CancellationTokenSource _cancellationToken = new CancellationTokenSource();

        private readonly IPaymentService paymentService;

        public event EventHandler<List<ShopEntity>> OnItemsLoaded;
        public event EventHandler<List<ShopEntity>> OnItemsUpdated;
        public event EventHandler<string> OnError;
        public event EventHandler<bool> OnLoadingChanged;
        public event EventHandler<string> OnStatusTextChanged;
        public event EventHandler<bool> OnInternetEnableChanged;
        private readonly ILogger _logger;

        public ShopService(
            IRepository repository,
            IAuthService authServise,
            INetworkService networkService,
            IThreadService threadService,
            IPaymentService paymentService,
            ILogger logger)
        {
            this.paymentService = paymentService;
            _networkService = networkService;
            _authServise = authServise;
            _repository = repository;
            _threadService = threadService;
            _logger = logger;
            Filter = new Filter(authServise, networkService, threadService, logger);
            Filter.OnFiltersChanged += Filter_OnFiltersChanged;
        }

        public IFilter Filter { get; private set; }

        /// <summary>
        /// Choosing the current sort again flips its direction; a different sort starts ascending.
        /// Example: ABC ascending, SetSort(ABC) gives ABC descending.
        /// </summary>
        public void SetSort(Sort sort)
        {
            if (_sortType.Sort == sort) _sortType.Ascending = !_sortType.Ascending;
            else
            {
                _sortType.Sort = sort;
                _sortType.Ascending = true;
            }

            // Clearing the flag lets LoadShop start at once even while a load runs; that older
            // load is cancelled by LoadShop. _totalPage is kept here, unlike Reset and
            // SearchInShop.
            _isLoading = false;
            _page = 0;
            LoadShop();
        }

        /// <summary>
        /// Each contentable of a product becomes its own entry, so a product with two contentables
        /// yields two items. Items of BookType.Other are skipped, and on small displays
        /// InteractiveCharts too. Missing TotalPages or TotalCount makes .Value throw, which
        /// LoadShopHandler's general catch reports.
        /// </summary>
        public async Task LoadShopItems(CancellationToken token)
        {
            _totalCount = null;
            var serverBooks = new List<ShopEntity>();
            ShopCollectionResponse response = await GetShopItems();
            _totalPage = response.Meta.TotalPages.Value;
            _totalCount = response.Meta.TotalCount.Value;
            foreach (Product p in response?.Products)
            {
                foreach (Contentable x in p.Contentables)
                {
                    ShopEntity entity = BookMapProperty(p, x, new ShopEntity());
                    if (BookUtilities.GetBookType(entity.Slug) != BookType.Other)
                        if (DisplayMetric.IsSmallDisplay)
                        {
                            if (BookUtilities.GetBookType(entity.Slug) != BookType.InteractiveCharts)
                                serverBooks.Add(BookMapProperty(p, x, new ShopEntity()));
                        }
                        else
                            serverBooks.Add(BookMapProperty(p, x, new ShopEntity()));
                }
            }

            // A load cancelled while the request was in flight discards its page without raising
            // events.
            if (token.IsCancellationRequested) return;
            if (serverBooks != null) _localBooks = serverBooks;
            if (_cancellationToken.IsCancellationRequested) return;
            NotifyListChange(_localBooks.ToList());
        }

        public void LoadShop()
        {
            // Example: with _totalPage 3, after pages 1 to 3 have loaded _page is 3, so further
            // calls return here.
            if (_isLoading || _page >= _totalPage) return;
            _isLoading = true;
            OnInternetEnableChanged?.Invoke(this, true);

            _ = Task.Run(async () =>
             {
                 // Cancelling the old source makes an older load drop its result at its
                 // cancellation checks; the fresh source belongs to this load.
                 _cancellationToken.Cancel();
                 _cancellationToken = new CancellationTokenSource();
                 await LoadShopHandler(_cancellationToken.Token);
             });
        }

        public void Reset()
        {
            OnStatusTextChanged?.Invoke(this, BOOKS_NAME);
            SearchText = "";
            _isLoading = false;
            _page = 0;
            _totalPage = 1;
            _sortType = new SortType { Ascending = true, FreeOnly = false, Sort = Sort.ABC };
            Filter.Reset();
            LoadShop();
            Filter.LoadFilters();
        }

        public void SearchInShop()
        {
            OnStatusTextChanged?.Invoke(this, BOOKS_NAME);
            _isLoading = false;
            _page = 0;
            _totalPage = 1;
            LoadShop();
        }

        /// <summary>
        /// _page is raised before the request, so the first request after a reset asks for page 1.
        /// Connection errors also report the shop as offline; other unexpected errors are logged. A
        /// cancelled load returns without the final status and loading events.
        /// </summary>
        private async Task LoadShopHandler(CancellationToken token)
        {
            OnStatusTextChanged?.Invoke(this, "");
            OnLoadingChanged?.Invoke(this, true);
            try
            {
                _page++;
                // This passes the current field's token, which may be newer than the token
                // parameter.
                await LoadShopItems(_cancellationToken.Token);
            }
            catch (System.Net.WebException)
            {
                OnInternetEnableChanged?.Invoke(this, false);
                NotifyOnError("Ошибка загрузки магазина");
            }
            catch (Mivovan.Core.Network.Exceptions.LoseConnectionException e)
            {
                OnInternetEnableChanged?.Invoke(this, false);
                NotifyOnError(e.Message);
            }
            catch (BagCollectionResponseException e)
            {
                NotifyOnError(e.Message);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                NotifyOnError("Ошибка загрузки магазина");
            }

            if (token.IsCancellationRequested) return;
            if (!string.IsNullOrEmpty(SearchText))
            {
                if (_totalCount.HasValue)
                    OnStatusTextChanged?.Invoke(this, $"Всего найдено: {_totalCount.Value}");
            }
            else OnStatusTextChanged?.Invoke(this, BOOKS_NAME);
            OnLoadingChanged?.Invoke(this, false);
        }

        /// <summary>
        /// Stepping _page back lets the next LoadShop retry the failed page, and the empty list
        /// goes to OnItemsLoaded whatever the page.
        /// </summary>
        private void NotifyOnError(string message = "Ошибка загрузки магазина")
        {
            _isLoading = false;
            _page--;
            OnError?.Invoke(this, message);
            OnLoadingChanged?.Invoke(this, false);
            OnStatusTextChanged?.Invoke(this, BOOKS_NAME);
            OnItemsLoaded?.Invoke(this, new List<ShopEntity>());
        }

        private void NotifyListChange(List<ShopEntity> list)
        {
            _isLoading = false;

            // Page 1 goes out as a fresh list through OnItemsLoaded and later pages through
            // OnItemsUpdated, so subscribers can tell a new result set from a further page.
            if (_page <= 1) OnItemsLoaded?.Invoke(this, list);
            else OnItemsUpdated?.Invoke(this, list);
            paymentService.LoadProducts(list);
        }

        /// <summary>
        /// A filter change restarts from page 1 and keeps the search text and sort.
        /// </summary>
        private void Filter_OnFiltersChanged(object sender, EventArgs e)
        {
            SearchInShop();
        }

        private ShopEntity BookMapProperty(Product serverBook, Contentable contentable, ShopEntity localBook)
        {
            localBook.ProductId = serverBook.Id;
            localBook.Title = serverBook.Title;
            localBook.Cover = serverBook.CoverUrl;
            localBook.Udid = serverBook.OriginalId;
            localBook.ContentableId = contentable.Id;
            localBook.Type = contentable.Type;
            // Each author is written as "Last First. Middle." and authors are joined by commas.
            // Example: A, B, C and D, E, F give "A B. C.,D E. F.".
            localBook.Authors = string.Join(",", contentable.Authors.Select(a => a.LastName + " " + a.FirstName + ". " + a.MiddleName + "."));
            localBook.UserId = _authServise.UserId;
            localBook.Publisher = contentable.Publisher;
            localBook.Subject = contentable.Subject;
            localBook.Units = string.Join(",", contentable.Units);
            // A missing price becomes 0.
            localBook.Cost = serverBook.Price.GetValueOrDefault();
            // Only the state "in_bag" counts as bought; any other value, null included, is
            // available to buy.
            localBook.State = contentable.State == "in_bag" ? ShopStatus.Bought : ShopStatus.AvailableToBuy;
            localBook.Slug = contentable.Category.ContentType;

            return localBook;
        }

        private async Task<ShopCollectionResponse> GetShopItems()
        {
            // An unset filter is sent as an empty id, and the direction is "asc" or "desc".
            return await _networkService.GetShopItems(_authServise.UserId, SearchText, _page,
                PER_PAGE, Filter.Unit?.Id ?? string.Empty, Filter.Subject?.Id ?? string.Empty,
                Filter.Author?.Id ?? string.Empty, Filter.Publisher?.Id ?? string.Empty,
                Filter.Type?.Id ?? string.Empty, SortHelper.GetSortStringFromEnum(_sortType.Sort), _sortType.Ascending ? "asc" : "desc");
        }
    }
}
