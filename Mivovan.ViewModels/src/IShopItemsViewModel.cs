/*
 * Contract for a view model exposing shop items as an ObservableRangeCollection, refreshed from
 * ShopEntity lists with an optional reset flag.
 */
using System.Collections.Generic;
using Mivovan.Core.Services.DataBase.@interface;
using Mivovan.Core.Models;
using Mivovan.ViewModels.PageViewModel;

namespace Mivovan.ViewModels
{
    public interface IShopItemsViewModel
    {
        ObservableRangeCollection<IBookItem> ShopItems { get; set; }

        void UpdateCollection(IList<ShopEntity> shopItems, bool reset = false);
    }
}
