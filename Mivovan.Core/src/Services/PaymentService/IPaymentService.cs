/*
 * In-app purchases for shop items. BuyItem and LoadProducts take ShopEntity values, and receipts
 * and statuses are pushed in by product id. Results go out through events for status, item list,
 * errors, count, total amount and internet availability.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models;
using System.Collections.Generic;

namespace Mivovan.Core.Services.PaymentService
{
    public interface IPaymentService
    {
        /// <summary>
        /// Carries an Action&lt;ShopEntity&gt; rather than an entity, so a handler gets a delegate
        /// to call with a ShopEntity.
        /// </summary>
        event System.EventHandler<System.Action<ShopEntity>> StatusChanged;
        event System.EventHandler<IList<Product>> OnListItemsChanged;
        event System.EventHandler<string> Error;
        event System.EventHandler<int> OnCountChanged;
        event System.EventHandler<int> OnTotalAmountChanged;
        event System.EventHandler<bool> OnInternetEnebleChanged;
        bool IsCartEnable { get; }

        void BuyItem(ShopEntity book);
        void LoadProducts(List<ShopEntity> products);
        void DeleteItem(string productId, string title);
        void Clear(List<Product> products);
        void AddReceiptToProduct(string productId, string receipt);
        /// <summary>
        /// OnStatusChanged and OnError are public methods, not events, so outside code can push a
        /// status or error into the service.
        /// </summary>
        void OnStatusChanged(string productId, ShopStatus status);
        void OnError(string message);

    }
}
