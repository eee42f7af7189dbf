using System.Collections.Generic;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models;

namespace Mivovan.Core.Services.SchoolBagService
{
    /// <summary>
    /// Сервис, отвечающий за магазин.
    /// </summary>
    public interface IShopService
    {
        /// <summary>
        /// OnItemsLoaded and OnItemsUpdated carry the same list type, so one handler can serve
        /// both.
        /// </summary>
        event System.EventHandler<List<ShopEntity>> OnItemsLoaded;
        event System.EventHandler<List<ShopEntity>> OnItemsUpdated;
        /// <summary>
        /// Errors are reported as a string message.
        /// </summary>
        event System.EventHandler<string> OnError;
        /// <summary>
        /// Потенциальный пользователь.
        /// Срабатывает когда состояние анимации загрузки изменилось.
        /// </summary>
        event System.EventHandler<bool> OnLoadingChanged;
        /// <summary>
        /// Потенциальный пользователь.
        /// Срабатывает когда текст статуса изменился. 
        /// </summary>
        event System.EventHandler<string> OnStatusTextChanged;
        /// <summary>
        /// Has the same type as IPaymentService.OnInternetEnebleChanged, but the names are spelled
        /// differently.
        /// </summary>
        event System.EventHandler<bool> OnInternetEnableChanged;

        /// <summary>
        /// Потенциальный пользователь.
        /// Загрузка доступных продуктов. 
        /// </summary>
        void LoadShop();

        /// <summary>
        /// Потенциальный пользователь.
        /// Установка значения сортировки списка продуктов. 
        /// </summary>
		void SetSort(Sort sort);

        /// <summary>
        /// Потенциальный пользователь.
        /// Установка значения фильтра.
        /// </summary>
		IFilter Filter { get; }

        /// <summary>
        /// Потенциальный пользователь.
        /// Установка значения поискового запроса и сортировки
        /// </summary>
        string SearchText { get; set; }

        /// <summary>
        /// Потенциальный пользователь.
        /// Сброс значений списка продуктов. 
        /// </summary>
        void Reset();

        /// <summary>
        /// Потенциальный пользователь.
        /// Поиск по списку продуктов. 
        /// </summary>
        void SearchInShop();
	}
}
