/*
 * Builds the shop list. UpdateCollection wraps each ShopEntity in a new ShopItemViewModel,
 * subscribes it, fills it, and appends the whole batch to ShopItems with one AddRange call. With
 * reset set, the existing items are unsubscribed and removed first, and the collection is swapped
 * for a fresh empty one. Without reset, new items are appended after the existing ones, so passing
 * the same entities twice shows them twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.PaymentService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels
{
    public class ShopItemsViewModel : BaseViewModel, IShopItemsViewModel
    {
        private readonly IEventBusManager _eventBusManager;
        private readonly IPaymentService _paymentService;
        private readonly IAuthService _authService;
        private readonly INavigationService _navigationService;
        private readonly ILogger _logger;

        public ShopItemsViewModel(IEventBusManager eventBusManager, IPaymentService paymentService, IAuthService authService, INavigationService navigationService, ILogger logger)
        {
            _eventBusManager = eventBusManager;
            _paymentService = paymentService;
            _authService = authService;
            _navigationService = navigationService;
            _logger = logger;
        }

        private ObservableRangeCollection<IBookItem> _shopItems = new ObservableRangeCollection<IBookItem>();

        public ObservableRangeCollection<IBookItem> ShopItems
        {
            get { return _shopItems; }
            set
            {
                // Equals here normally means the same instance, so only assigning a different
                // collection object notifies bound views.
                if (Equals(_shopItems, value))
                {
                    return;
                }
                _shopItems = value;
                OnPropertyChanged(nameof(ShopItems));
            }
        }

        public void UpdateCollection(IList<ShopEntity> shopItems, bool reset = false)
        {
            if (reset)
            {
                // Removes from the front one at a time so each item is unsubscribed before it
                // leaves the collection; the cast expects every entry to be a ShopItemViewModel,
                // and the ?. only guards a null entry.
                while (ShopItems.Any())
                {
                    ((ShopItemViewModel)ShopItems[0])?.UnSubscribe();
                    ShopItems.RemoveAt(0);
                }
                // Assigning a new instance raises PropertyChanged for ShopItems, so views bound to
                // the old collection rebind to the new one.
                ShopItems = new ObservableRangeCollection<IBookItem>();
            }
            var items = new ObservableRangeCollection<IBookItem>();
            foreach (var item in shopItems)
            {
                var shopItem = new ShopItemViewModel(_eventBusManager, _paymentService, _authService, _navigationService, _logger);
                // Subscribe is called before Update, so the item is already listening when its
                // data is filled in.
                shopItem.Subscribe();
                shopItem.Update(item);
                items.Add(shopItem);
            }
            // Adds the whole batch in a single range operation instead of one Add per item.
            ShopItems.AddRange(items);
        }
    }
}
