/*
 * Declares the server calls of the app as awaitable methods. They cover setup, certificates, shop
 * filters and items, search, the school, demo and search bags, activation codes, bookmarks, notes,
 * the cart, iOS receipts, products, the showcase and user info. Each method returns a Task. The
 * interface itself fixes no call order.
 */
using System.Threading.Tasks;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network
{
    public interface INetworkService
    {
        // SETUP
        Task<SetupCollectionResponse> GetSetupCollection();
        //AUTH
        Task<int> GetCertificates();
        //UNITS,SUBJECTS, AUTHORS, PUBLISHERS
        Task<T> GetShopListsForFilters<T, K>(string accountId) where T : INetworkResponse where K : INetworkRequest;

        // Search
        Task<SearchResponse> SearchText(string riderId, string searchText);

        /// <summary>
        /// GetBag takes no arguments and returns a BagCollectionResponse. The demo and search
        /// variants below both return DemoCollectionResponse, and the search one is narrowed by a
        /// nomenklatura value.
        /// </summary>
        Task<BagCollectionResponse> GetBag();
        Task<DemoCollectionResponse> GetDemoBag();
        Task<DemoCollectionResponse> GetSearchBag(string nomenklatura);

        // ACTION CODE
        Task ActivateCode(string code);

        //BOOKMARK
        Task<System.Collections.Generic.List<BookmarkServer>> GetBookmarks();
        /// <summary>
        /// Deletion reports its outcome as a bool, while creation returns a BookmarkServer.
        /// </summary>
        Task<bool> DeleteBookmark(string id);
        Task<BookmarkServer> CreateBookmark(BookmarkServer bookmark);

        //NOTE
        Task<System.Collections.Generic.List<NoteServer>> GetNotes();
        /// <summary>
        /// Takes and returns a NoteServer; its parameter is named bookmark.
        /// </summary>
        Task<NoteServer> CreateNote(NoteServer bookmark);
        Task<bool> DeleteNote(string id);

        //CART
        Task<CartResponse> AddCart(string id);
        /// <summary>
        /// Adding, quick pay, deleting and reading all return a CartResponse, so a caller can
        /// refresh the cart from any of them. ConfirmCart returns only a bool.
        /// </summary>
        Task<CartResponse> QuickPay(string id);
        Task<CartResponse> DeleteCart(string id);
        Task<CartResponse> GetCart();
        Task<bool> ConfirmCart();

        //IOS Transaction
        Task<bool> FinishIosTransaction(string receipt);

        Task<ProductResponse> GetProduct(string id);

        /// <summary>
        /// Only page is required. Title and authors default to null, not to empty strings.
        /// </summary>
        Task<ShowcaseCollectionResponse> GetShowcaseCollection(
            string page,
            string title = null,
            string authors = null);

        /// <summary>
        /// Takes a nomenklatura value, as GetSearchBag does.
        /// </summary>
        Task<ShowcaseAddBookResponse> ShowcaseAddBook(string nomenklatura);

        Task<UserInfo> GetUserInfo(string userId);

        /// <summary>
        /// Only accountId is required. The text filters default to empty strings, page to 1,
        /// per_page to 60, sort_by to title and asc to asc. For example, GetShopItems(id, page: 2)
        /// sends the default filters with page 2.
        /// </summary>
        Task<ShopCollectionResponse> GetShopItems(
            string accountId,
            string query = "",
            int page = 1,
            int per_page = 60,
            string unit = "",
            string subject = "",
            string author = "",
            string publisher = "",
            string type = "",
            string sort_by = "title",
            string asc = "asc");
    }
}
