/*
 * Shop item stored in the local database, whose State drives four display flags used by bindings.
 * Setting State stores the enum value and sets IsAvailableToBuy, IsLoading, IsBought and IsInCart
 * to match. It then raises a change notification for each of the four. The flags are marked
 * Ignore, so they are never stored and are rebuilt each time State is assigned. State raises no
 * notification for itself.
 */
using Mivovan.Core.Services.DataBase.@interface;
using SQLite;

namespace Mivovan.Core.Models
{
    public class ShopEntity : BaseModel, IEntity
    {
        /// <summary>
        /// Backing field for State; the flags are derived only in the setter, so writing this field
        /// directly would leave them out of step.
        /// </summary>
        private ShopStatus state;

        /// <summary>
        /// Идентификатор в БД приложения
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Идентификатор книги в магазине
        /// </summary>
        public string ProductId { get; set; }
        public string Title { get; set; }
        public string Authors { get; set; }
        public string Subject { get; set; }
        public double Cost { get; set; }
        public string Publisher { get; set; }
        public string Type { get; set; }
        public string Cover { get; set; }
        public string Udid { get; set; }
        public string ContentableId { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// There is no equality check, so assigning the same value again re-sets the flags and
        /// raises all four notifications again.
        /// </summary>
        public ShopStatus State
        {
            get { return state; }
            set
            {
                state = value;

                // A value matched by no case leaves the four flags as the previous state set them.
                switch (state)
                {
                    // Only AvailableToBuy and Error set IsAvailableToBuy; after an Error the item
                    // gets exactly the same flags as a purchasable one.
                    case ShopStatus.AvailableToBuy:
                        IsAvailableToBuy = true;
                        IsLoading = false;
                        IsBought = false;
                        IsInCart = false;
                        OnPropertyChanged("IsAvailableToBuy");
                        OnPropertyChanged("IsLoading");
                        OnPropertyChanged("IsInCart");
                        OnPropertyChanged("IsBought");
                        break;
                    case ShopStatus.Bought:
                        IsAvailableToBuy = false;
                        IsLoading = false;
                        IsBought = true;
                        IsInCart = false;
                        OnPropertyChanged("IsAvailableToBuy");
                        OnPropertyChanged("IsLoading");
                        OnPropertyChanged("IsInCart");
                        OnPropertyChanged("IsBought");
                        break;
                    // BuyingProgress is the only state that sets IsLoading.
                    case ShopStatus.BuyingProgress:
                        IsAvailableToBuy = false;
                        IsLoading = true;
                        IsBought = false;
                        IsInCart = false;
                        OnPropertyChanged("IsAvailableToBuy");
                        OnPropertyChanged("IsLoading");
                        OnPropertyChanged("IsInCart");
                        OnPropertyChanged("IsBought");
                        break;
                    case ShopStatus.Error:
                        IsAvailableToBuy = true;
                        IsLoading = false;
                        IsBought = false;
                        IsInCart = false;
                        OnPropertyChanged("IsAvailableToBuy");
                        OnPropertyChanged("IsLoading");
                        OnPropertyChanged("IsInCart");
                        OnPropertyChanged("IsBought");
                        break;
                    // Free and NotAvailable both clear all four flags, so bindings cannot tell
                    // them apart through the flags alone.
                    case ShopStatus.Free:
                        IsAvailableToBuy = false;
                        IsLoading = false;
                        IsBought = false;
                        IsInCart = false;
                        OnPropertyChanged("IsAvailableToBuy");
                        OnPropertyChanged("IsLoading");
                        OnPropertyChanged("IsInCart");
                        OnPropertyChanged("IsBought");
                        break;
                    case ShopStatus.NotAvailable:
                        IsAvailableToBuy = false;
                        IsLoading = false;
                        IsBought = false;
                        IsInCart = false;
                        OnPropertyChanged("IsAvailableToBuy");
                        OnPropertyChanged("IsLoading");
                        OnPropertyChanged("IsBought");
                        OnPropertyChanged("IsInCart");
                        break;
                    // InCart is the only state that sets IsInCart.
                    case ShopStatus.InCart:
                        IsAvailableToBuy = false;
                        IsLoading = false;
                        IsBought = false;
                        IsInCart = true;
                        OnPropertyChanged("IsAvailableToBuy");
                        OnPropertyChanged("IsLoading");
                        OnPropertyChanged("IsBought");
                        OnPropertyChanged("IsInCart");
                        break;
                }
            }
        }

        public string Slug { get; set; }
        
        public string ExpireAt { get; set; }

        public string Units { get; set; }

        public string PurchaseToken { get; set; }
        
        /// <summary>
        /// Not stored; the values of these flags come only from the State setter.
        /// </summary>
        [Ignore]
        public bool IsAvailableToBuy { get; set; }

        [Ignore]
        public bool IsLoading { get; set; }

        [Ignore]
        public bool IsBought { get; set; }

        [Ignore]
        public bool IsInCart { get; set; }
    }
}
