/*
 * Runs cart and purchase actions on background tasks and reports results only through events. Each
 * action calls the network service and raises list, count and total events from the cart it gets
 * back. It also raises StatusChanged once per affected product, with the product id as sender and
 * an action that sets a ShopEntity's State, left for subscribers to apply. Free items are paid at
 * once and stored in the local book repository. Store receipts are queued in a repository and
 * retried on each later receipt. Failures are logged and surface as an Error state or the Error
 * event.
 */
namespace Mivovan.Core.Services.PaymentService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Auth;
    using Mivovan.Core.Models;
    using Mivovan.Core.Models.Interfaces;
    using Mivovan.Core.Network;
    using Mivovan.Core.Network.Models;
    using Mivovan.Core.Services.Container.Interfaces;
    using Mivovan.Core.Services.Helper;
    using Mivovan.Core.Services.Repository;
    using Newtonsoft.Json;
    using Stream = System.IO.Stream;

    public class ProductBillingInfo
    {
        public bool HasAlreadyOwned { get; set; }

        public string ProductId { get; set; }

        public string ProductPrice { get; set; }

        public string PurchaseToken { get; set; }

        public string Title { get; set; }
    }

    public class PaymentService : IPaymentService
    {
        public bool IsCartEnable { get; } = true;

        private readonly IAuthService _authService;

        private readonly INetworkService _networkService;

        private readonly IRepository _repository;

        private readonly IAnalytics _analytics;

        private readonly ILogger _logger;

        private List<ShopEntity> _shopEntities = new List<ShopEntity>();

        public event EventHandler<int> OnCountChanged;

        public event EventHandler<int> OnTotalAmountChanged;

        public event EventHandler<string> Error;

        public event EventHandler<IList<Product>> OnListItemsChanged;

        /// <summary>
        /// The sender is a product id string rather than this service; the argument is the state
        /// change to apply to that product's entity.
        /// </summary>
        public event EventHandler<Action<ShopEntity>> StatusChanged;

        public event EventHandler<bool> OnInternetEnebleChanged;

        public PaymentService(IAuthService authService,
            INetworkService networkService,
            IRepository repository,
            IAnalytics analytics,
            ILogger logger)
        {
            _networkService = networkService;
            _authService = authService;
            _repository = repository;
            _analytics = analytics;
            _logger = logger;
        }

        public void BuyItem(ShopEntity book)
        {
            // Fire-and-forget: failures show up only as an Error status on the book.
            Task.Run(async () =>
             {
                 try
                 {
                     // The item is shown as in progress before any network call is made.
                     StatusChanged?.Invoke(book.Udid, shopEntity => { shopEntity.State = ShopStatus.BuyingProgress; });
                     CartResponse cartResponse;
                     // Items with a positive cost go into the cart; a cost of zero or less is
                     // settled at once through QuickPay.
                     if (book.Cost > 0)
                     {
                         cartResponse = await _networkService.AddCart(book.Udid);
                     }
                     else
                     {
                         cartResponse = await _networkService.QuickPay(book.Udid);
                     }

                     // After adding, every item in the cart is marked InCart, not only this book.
                     if (book.Cost > 0)
                     {
                         OnListItemsChanged?.Invoke(this, cartResponse.products);
                         OnCountChanged?.Invoke(this, cartResponse.products.Count);
                         // The cart sum is cast to int, so any fractional part is dropped.
                         OnTotalAmountChanged?.Invoke(this, (int)cartResponse.sum);
                         StatusChanged?.Invoke(
                             book.Udid,
                             shopEntity =>
                             {
                                 shopEntity.State = ShopStatus.InCart;
                             });
                         foreach (var product in cartResponse.products)
                         {
                             StatusChanged?.Invoke(
                                 product.OriginalId,
                                 shopEntity =>
                                 {
                                     shopEntity.State = ShopStatus.InCart;
                                 });
                         }
                     }
                     else
                     {
                         // Free path: the book is marked Bought and then copied into the local
                         // repository on a further task.
                         StatusChanged?.Invoke(book.Udid, shopEntity => { shopEntity.State = ShopStatus.Bought; });
                         AddBookToRepositiry(book.ContentableId);
                     }
                 }
                 catch (Exception e)
                 {
                     // Any failure, including a network error or a missing cart reply, leaves the
                     // book in the Error state.
                     _logger.Error(e);
                     StatusChanged?.Invoke(
                         book.Udid,
                         shopEntity =>
                         {
                             shopEntity.State = ShopStatus.Error;
                         });
                 }
             });
        }

        private void AddBookToRepositiry(string bookId)
        {
            Task.Run(async () =>
            {
                // Runs on its own task without a try block, so its exceptions reach neither
                // BuyItem's catch nor the logger; it picks the bag entry whose CatalogId equals
                // the book's ContentableId.
                var bags = await _networkService.GetBag();
                var bag = bags.FirstOrDefault(x => x.CatalogId == bookId);
                var localBook = BookUtilities.ServerBookToLocal(bag, _authService.UserId);
                // A local book is created only when no stored book has the same Udid, so a
                // repeated purchase adds no duplicate.
                if (_repository.BookRepository.GetWhere(x => x.Udid == localBook.Udid).ToList().Count == 0)
                    _repository.BookRepository.Create(localBook);
            });
        }

        public void DeleteItem(string productId, string title)
        {
            Task.Run(async () =>
            {
                try
                {
                    // The server answers with the cart as it stands after the removal.
                    var result = await _networkService.DeleteCart(productId);
                    OnListItemsChanged?.Invoke(this, result.products);
                    // The removed item goes back to AvailableToBuy before the remaining items are marked
                    // InCart.
                    StatusChanged?.Invoke(productId, shopEntity => { shopEntity.State = ShopStatus.AvailableToBuy; });
                    OnCountChanged?.Invoke(this, result.products.Count);
                    OnTotalAmountChanged?.Invoke(this, (int)result.sum);
                    foreach (var product in result.products)
                    {
                        StatusChanged?.Invoke(
                            product.OriginalId,
                            shopEntity => { shopEntity.State = ShopStatus.InCart; });
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    // On failure only the removed item goes to Error; the others keep their
                    // earlier states.
                    StatusChanged?.Invoke(
                        productId,
                        shopEntity =>
                        {
                            shopEntity.State = ShopStatus.Error;
                        });
                }
            });
        }

        /// <summary>
        /// Resets listed products to Bought locally, then reloads the cart; no server call deletes
        /// them here.
        /// </summary>
        public void Clear(List<Product> products)
        {
            Task.Run(() =>
            {
                foreach (var product in products)
                {
                    try
                    {
                        // The try only catches exceptions thrown by StatusChanged subscribers; a
                        // failing product is then marked Error and the loop goes on.
                        StatusChanged?.Invoke(
                            product.OriginalId,
                            shopEntity => { shopEntity.State = ShopStatus.Bought; });
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                        StatusChanged?.Invoke(
                            product.OriginalId,
                            shopEntity => { shopEntity.State = ShopStatus.Error; });
                    }
                }

                // Reloading with an empty list also empties the stored entity list before the cart
                // is fetched again.
                LoadProducts(new List<ShopEntity>());
            });
        }

        public void LoadProducts(List<ShopEntity> products)
        {
            // The list is replaced even when the user is not authorized, and in that case no cart
            // is fetched and no event is raised.
            _shopEntities = products;
            if (_authService.IsAuthorize)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        var result = await _networkService.GetCart();
                        OnListItemsChanged?.Invoke(this, result.products);
                        OnCountChanged?.Invoke(this, result.products.Count);
                        OnTotalAmountChanged?.Invoke(this, (int)result.sum);
                        foreach (var product in result.products)
                        {
                            StatusChanged?.Invoke(
                                product.OriginalId,
                                shopEntity =>
                                {
                                    shopEntity.State = ShopStatus.InCart;
                                });
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                        // A failed cart load raises Error with a fixed message rather than
                        // changing any item's state.
                        Error?.Invoke(this, "Произошла ошибка");
                    }
                });

            }
        }

        /// <summary>
        /// The store receipt waits in the payment queue until the server accepts it, so a failed
        /// call does not lose it; each call sends every receipt the user still has queued.
        /// </summary>
        public void AddReceiptToProduct(string productId, string receipt)
        {
            Task.Run(async () =>
            {
                var userId = _authService.UserId;
                // The receipt is saved before any network call, so it stays queued if the call
                // fails.
                _repository.PaymentQueueRepository.Create(new PaymentQueueEntity
                {
                    ProductId = productId,
                    Receipt = receipt,
                    UserId = userId
                });

                // ToList takes a snapshot, so deleting entries inside the loop does not disturb
                // enumeration; entries queued by earlier calls for this user are retried too.
                foreach (var queued in _repository.PaymentQueueRepository.GetWhere(x => x.UserId == userId).ToList())
                {
                    try
                    {
                        StatusChanged?.Invoke(queued.ProductId, shopEntity => { shopEntity.State = ShopStatus.BuyingProgress; });
                        // True deletes the entry and marks the product Bought; false or an
                        // exception marks it Error and leaves the entry queued for the next call.
                        if (await _networkService.FinishIosTransaction(queued.Receipt))
                        {
                            _repository.PaymentQueueRepository.Delete(queued);
                            StatusChanged?.Invoke(queued.ProductId, shopEntity => { shopEntity.State = ShopStatus.Bought; });
                        }
                        else
                        {
                            StatusChanged?.Invoke(queued.ProductId, shopEntity => { shopEntity.State = ShopStatus.Error; });
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                        StatusChanged?.Invoke(queued.ProductId, shopEntity => { shopEntity.State = ShopStatus.Error; });
                    }
                }
            });
        }

        public void OnStatusChanged(string productId, ShopStatus status)
        {
            // Lets outside code push a state for one product through the same event that the
            // service's own actions use.
            StatusChanged?.Invoke(productId, shopEntity =>
            {
                shopEntity.State = status;
            });
        }

        public void OnError(string message)
        {
            // Forwards a message to Error subscribers, with this service as sender.
            Error?.Invoke(this, message);
        }
    }
}
