/*
 * Stands in for the network service with in-memory data, so the app can run without a server. Most
 * methods await Task.Yield and then return a field that was built once, so every call hands back
 * the same instance and any change a caller makes to it shows up in later calls. Bookmarks, notes
 * and the cart are lists that the create, delete and cart methods change in place. The cart and
 * product methods all look items up through FindProduct, which searches shopCollection.Products,
 * seeded by the constructor with one product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Models.Interfaces;
using System.Net.Http.Headers;
using Mivovan.Core.Network.Models;

namespace Mivovan.Core.Network
{
    /// <summary>
    /// One instance keeps its bookmarks, notes and cart for as long as it lives; nothing here
    /// resets them, so state carries over between calls on the same object.
    /// </summary>
    public class MockNetworkService : INetworkService
    {
        /// <summary>
        /// Sample bag entries. The first has State not_find, a null BundleInfo and a null reader
        /// token and URL; the other four are available, each with a download bundle, a version and
        /// a reader token.
        /// </summary>
        readonly BagResponse bag1, bag2, bag3, bag4, bag5;
        /// <summary>
        /// Built from a null source in the constructor and returned by both GetDemoBag and
        /// GetSearchBag.
        /// </summary>
        readonly DemoCollectionResponse demoCollection;
        /// <summary>
        /// Built from a null source in the constructor and returned by GetBag.
        /// </summary>
        readonly BagCollectionResponse bagCollection;
        readonly CatalogsCollectionResponse catalogsCollection;
        /// <summary>
        /// The shop data: GetShopItems returns it and FindProduct searches its Products, so the
        /// cart and GetProduct only see what is in this list.
        /// </summary>
        readonly ShopCollectionResponse shopCollection;
        /// <summary>
        /// Made from a null source at field initialization; GetSetupCollection returns it
        /// unchanged.
        /// </summary>
        readonly SetupCollectionResponse setupCollection = new SetupCollectionResponse(null);
        /// <summary>
        /// Made from a null source at field initialization; GetShowcaseCollection returns it for
        /// any page or filter.
        /// </summary>
        readonly ShowcaseCollectionResponse showcaseCollection = new ShowcaseCollectionResponse(null);
        /// <summary>
        /// Bookmark store filled by CreateBookmark and pruned by DeleteBookmark; GetBookmarks
        /// returns this list itself, so a caller holding it sees later changes.
        /// </summary>
        readonly List<BookmarkServer> bookmarks = new List<BookmarkServer>();
        /// <summary>
        /// Note store filled by CreateNote and pruned by DeleteNote; GetNotes returns this list
        /// itself, not a copy.
        /// </summary>
        readonly List<NoteServer> notes = new List<NoteServer>();
        /// <summary>
        /// The one shared cart, starting with id 1, state new and no products. Every cart method
        /// returns this same object, and sum is recomputed after each add or delete.
        /// </summary>
        readonly CartResponse cart = new CartResponse { id = "1", state = "new", products = new List<Product>() };

        /// <summary>
        /// Builds the sample data. The shop product has to be added after shopCollection exists,
        /// because FindProduct and every cart method read that list.
        /// </summary>
        public MockNetworkService(IRequestManager requestManager, IAppConst appConst, INetworkConnection networkConnection)
        {
            bag1 = new BagResponse
            {
                Udid = "582097e79766f144a51b3f5c",
                Title = "3000 иностранных слов, вошедших в употребление русского языка",
                Authors = new List<BookAuthor>
                    {   new BookAuthor { Id= "1", Description = "Чехов А. П." } },
                BundleInfo = null,
                CoverUrl = "https://dl.textbooks.example/dcf0bfafd965246eb7d5f66ce67c4862e9c1d3a2ec4b4b80f942c8ca2fda8840/445.png",
                ExpiresAt = "07.12.2016",
                Publisher = new BookPublisher { Title = "Дрофа" },
                ReaderInfo = new ReaderInfo { BookToken = null, OnlineReadingUrl = null },
                State = "not_find",
            };
            bag2 = new BagResponse
            {
                Udid = "582097ea9766f144a51b3f5d",
                Title = "Enjoy English. Английский с удовольствием: учебник для общеобразовательных учреждений. 10 класс",
                Authors = new List<BookAuthor>
                    {   new BookAuthor { Id= "1", Description = "Биболетова М. З." },
                        new BookAuthor { Id= "2", Description = "Денисенко О. А." },
                        new BookAuthor { Id= "3", Description = "Трубанева Н. Н." },
                    },
                BundleInfo = new BundleInfo { DownloadUrl = "https://dl.textbooks.example/f1af38b13575b51a4ddf4a5db9cc2ebe9ac408e5c670a62e152bad466c479a40/8364-sd.azbuka", Version = 1.2D },
                CoverUrl = "https://dl.textbooks.example/b59b0979ee04543ff043b45d6ed77d237670fbb954b9e0955a42ccae5d6f75d6/8364.jpg",
                ExpiresAt = "07.12.2016",
                Publisher = new BookPublisher { Title = "Издательство «Астрель»"},
                ReaderInfo = new ReaderInfo { 
                    BookToken = "BOOK_TOKEN_PLACEHOLDER",
                    OnlineReadingUrl = "https://reader.books.example/read/8364-sd",
                },
                State = "available",
            };
            bag3 = new BagResponse
            {
                Udid = "57f6086e6300c1fc02f40a4f",
                Title = "Математика. 6 класс. Часть 2",
                Authors = new List<BookAuthor>
                    {   new BookAuthor { Id= "1", Description = "Петерсон Л. Г." },
                        new BookAuthor { Id= "2", Description = "Дорофеев Г. В." },
                    },
                BundleInfo = new BundleInfo { DownloadUrl = "https://dl.textbooks.example/4aa739f010bcc1984481e6492e64652478f1a4dd77a2f8daa0832f2456610c11/3701.azbuka", Version = 2D },
                CoverUrl = "https://dl.textbooks.example/fe79fb580111e5acfd0e6fc781311df90122a88133192e76ef3696c31ca1108f/3701.jpg",
                ExpiresAt = "06.12.2016",
                Publisher = new BookPublisher { Title = "Ювента" },
                ReaderInfo = new ReaderInfo
                {
                    BookToken = "BOOK_TOKEN_PLACEHOLDER",
                    OnlineReadingUrl = "https://reader.books.example/read/3701",
                },
                State = "available",
            };
            bag4 = new BagResponse
            {
                Udid = "580da6b3f63c58982662ddf2",
                Title = "Биология. Углубленный уровень. 10 класс",
                Authors = new List<BookAuthor>
                    {   new BookAuthor { Id= "1", Description = "Пономарёва И. Н." },
                        new BookAuthor { Id= "2", Description = "Корнилова О. А." },
                        new BookAuthor { Id= "3", Description = "Симонова Л. В." },
                    },
                BundleInfo = new BundleInfo { DownloadUrl = "https://dl.textbooks.example/c384ce68995eb0d8d277c77ebe95a0b73299e9268db288f86d304512a2422280/8190.azbuka", Version = 5.5D },
                CoverUrl = "https://dl.textbooks.example/d68f8b1c95960ed8a50be5489f7cf8d22b223867bb6480623395f3db5202e1b6/8190.png",
                ExpiresAt = "24.12.2016",
                Publisher = new BookPublisher { Title = "Вентана-Граф" },
                ReaderInfo = new ReaderInfo
                {
                    BookToken = "BOOK_TOKEN_PLACEHOLDER",
                    OnlineReadingUrl = "https://reader.books.example/read/8190",
                },
                State = "available",
            };
            bag5 = new BagResponse
            {
                Udid = "580f5fd19766f15dacb995f7",
                Title = "Русский язык. 5 класс",
                Authors = new List<BookAuthor>
                    {   new BookAuthor { Id= "1", Description = "Разумовская М. М." },
                        new BookAuthor { Id= "2", Description = "Львова С. И." },
                        new BookAuthor { Id= "3", Description = "Капинос В. И." },
                    },
                BundleInfo = new BundleInfo { DownloadUrl = "https://dl.textbooks.example/63e076d57cea01ae231586e54b86d8f4e19db1a0a952455b3eaf5888e3a8c1ba/7924.azbuka", Version = 5.1D },
                CoverUrl = "https://dl.textbooks.example/b6cec8c71e95091bb13dcb37da38474bda74a4c50e3baa980f81c03f24c05125/7924.jpg",
                ExpiresAt = "09.03.2018",
                Publisher = new BookPublisher { Title = "Дрофа" },
                ReaderInfo = new ReaderInfo
                {
                    BookToken = "BOOK_TOKEN_PLACEHOLDER",
                    OnlineReadingUrl = "https://reader.books.example/read/7924",
                },
                State = "available",
            };
            // Both collections are created from a null source, so what they hold depends on how
            // those response classes handle null.
            demoCollection = new DemoCollectionResponse(null);
            bagCollection = new BagCollectionResponse(null);
            // A source with an empty product list, so Products is a list the product below can join.
            shopCollection = new ShopCollectionResponse(new ShopResponse { Products = new List<Product>() });
            // The only seeded product. Its Price of 149 is the amount AddCart and DeleteCart add
            // into cart.sum while it is in the cart.
            shopCollection.Products.Add(new Product
            {
                Price = 149,
                CoverUrl = "https://dl.textbooks.example/b6cec8c71e95091bb13dcb37da38474bda74a4c50e3baa980f81c03f24c05125/7924.jpg",
                Contentables = new List<Contentable>
                {
                    new Contentable
                    {
                        // One contentable with three authors, each carrying its own id and a split
                        // last, first and middle name rather than one description string.
                        Authors = new List<Author>
                        {
                            new Author
                            {
                                Id = "582acdb508ebbb4711c132e1",
                                LastName = "Разумовская",
                                FirstName = "М",
                                MiddleName = "М",
                            },
                                new Author
                            {
                                Id = "582acdb508ebbb4711c132e2",
                                LastName = "Львова",
                                FirstName = "С",
                                MiddleName = "И",
                            },
                                new Author
                            {
                                Id = "582acdb508ebbb4711c132e3",
                                LastName = "Капинос",
                                FirstName = "В",
                                MiddleName = "И",
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Accepts any code and changes nothing; the call only completes asynchronously.
        /// </summary>
        public async Task ActivateCode(string code)
        {
            // Yielding makes the rest of the method run as a continuation, so the caller gets back
            // a Task that is not yet finished, as it would from a real request.
            await Task.Yield();
        }

        public async Task<DemoCollectionResponse> GetDemoBag()
        {
            await Task.Yield();
            return demoCollection;
        }

        public async Task<BagCollectionResponse> GetBag()
        {
            await Task.Yield();
            return bagCollection;
        }

        /// <summary>
        /// The search term is ignored and the same demoCollection that GetDemoBag returns comes
        /// back.
        /// </summary>
        public async Task<DemoCollectionResponse> GetSearchBag(string nomenklatura)
        {
            await Task.Yield();
            return demoCollection;
        }

        /// <summary>
        /// Every paging, filter and sort argument is ignored. With no await, the body runs
        /// synchronously and the returned Task is already complete, unlike the other methods, which
        /// yield first.
        /// </summary>
        public async Task<ShopCollectionResponse> GetShopItems(string accountId, string query = "", int page = 1, int per_page = 60, string unit = "", string subject = "", string author = "", string publisher = "", string type = "", string sort_by = "title", string asc = "asc")
        {
            return shopCollection;
        }

        /// <summary>
        /// Ignores userId and builds a new, fixed user object on each call, so changes to one
        /// result do not carry into the next.
        /// </summary>
        public async Task<UserInfo> GetUserInfo(string userId)
        {
            await Task.Yield();
            return new UserInfo
            {
                UserId = "58208ee79766f144b11b3f11",
                Email = "user@mail.example",
                FirstName = "Mock",
                LastName = "Mocking",
            };
        }

        /// <summary>
        /// This returns a completed Task holding null, so awaiting the result yields null.
        /// </summary>
        public Task<SearchResponse> SearchText(string catalogId, string searchText)
        {
            return Task.FromResult<SearchResponse>(null);
        }

        public async Task<SetupCollectionResponse> GetSetupCollection()
        {
            await Task.Yield();
            return setupCollection;
        }

        /// <summary>
        /// The offline user holds no certificates.
        /// </summary>
        public async Task<int> GetCertificates()
        {
            await Task.Yield();
            return 0;
        }

        /// <summary>
        /// Every filter list is empty.
        /// </summary>
        public async Task<T> GetShopListsForFilters<T, K>(string accountId) where T : Models.interfaces.INetworkResponse where K : Models.interfaces.INetworkRequest
        {
            await Task.Yield();
            // Activator.CreateInstance<T> calls T's public parameterless constructor, so a T
            // without one makes this throw MissingMethodException at run time. The result is a
            // fresh instance on each call.
            return Activator.CreateInstance<T>();
        }

        public async Task<List<BookmarkServer>> GetBookmarks()
        {
            await Task.Yield();
            return bookmarks;
        }

        /// <summary>
        /// Stores the bookmark under a new id, as the server would.
        /// </summary>
        public async Task<BookmarkServer> CreateBookmark(BookmarkServer bookmark)
        {
            await Task.Yield();
            // Format N gives 32 hex digits with no hyphens. This overwrites any id the caller set,
            // and because the same object is stored and returned, the caller's instance gets the
            // new id too.
            bookmark.id = Guid.NewGuid().ToString("N");
            // One timestamp is taken and assigned to both fields, so a new bookmark has equal
            // created and updated times.
            bookmark.created_at = bookmark.updated_at = DateTime.UtcNow;
            bookmarks.Add(bookmark);
            return bookmark;
        }

        public async Task<bool> DeleteBookmark(string id)
        {
            await Task.Yield();
            // RemoveAll drops every bookmark with this id and returns how many went. The result is
            // true if at least one was removed; an unknown id gives false and leaves the list
            // unchanged.
            return bookmarks.RemoveAll(b => b.id == id) > 0;
        }

        public async Task<List<NoteServer>> GetNotes()
        {
            await Task.Yield();
            return notes;
        }

        public async Task<NoteServer> CreateNote(NoteServer note)
        {
            await Task.Yield();
            // Same scheme as CreateBookmark: a new 32-digit hex id replaces the caller's, and the
            // passed object itself is stored.
            note.Id = Guid.NewGuid().ToString("N");
            note.CreatedAt = note.UpdatedAt = DateTime.UtcNow;
            notes.Add(note);
            return note;
        }

        public async Task<bool> DeleteNote(string id)
        {
            await Task.Yield();
            // True only if at least one note with this id was removed.
            return notes.RemoveAll(n => n.Id == id) > 0;
        }

        /// <summary>
        /// Puts the shop product with this id (or original id) into the cart once; an unknown id
        /// leaves the cart as it is.
        /// </summary>
        public async Task<CartResponse> AddCart(string id)
        {
            await Task.Yield();
            var product = FindProduct(id);
            // Contains relies on Product's Equals, so the same product stays in the cart once
            // however often it is added. A null from FindProduct skips the add, but the cart is
            // still returned.
            if (product != null && !cart.products.Contains(product))
            {
                cart.products.Add(product);
            }
            // Sums every product in the cart, counting a null Price as 0, and casts the total to
            // float. For example, with the seeded product in the cart the sum is 149; after
            // DeleteCart removes it, the sum is 0.
            cart.sum = (float)cart.products.Sum(p => p.Price ?? 0);
            return cart;
        }

        /// <summary>
        /// Nothing is bought offline, so the cart comes back unchanged.
        /// </summary>
        public async Task<CartResponse> QuickPay(string id)
        {
            await Task.Yield();
            return cart;
        }

        public async Task<CartResponse> DeleteCart(string id)
        {
            await Task.Yield();
            // An unknown id gives null here; Remove then finds nothing to take out and returns
            // false, so the cart is left as it was but still returned.
            var product = FindProduct(id);
            cart.products.Remove(product);
            // Recomputed after every removal so sum always matches the products left in the cart.
            cart.sum = (float)cart.products.Sum(p => p.Price ?? 0);
            return cart;
        }

        public async Task<CartResponse> GetCart()
        {
            await Task.Yield();
            return cart;
        }

        /// <summary>
        /// No payment can be made offline, so the cart is never "payed".
        /// </summary>
        public async Task<bool> ConfirmCart()
        {
            await Task.Yield();
            return false;
        }

        /// <summary>
        /// No store can check a receipt offline, so it is not accepted.
        /// </summary>
        public async Task<bool> FinishIosTransaction(string receipt)
        {
            await Task.Yield();
            return false;
        }

        /// <summary>
        /// Built from the shop product with this id or original id; null when there is none.
        /// </summary>
        public async Task<ProductResponse> GetProduct(string id)
        {
            await Task.Yield();
            var product = FindProduct(id);
            // A new ProductResponse is built on each call. Contentables is assigned to the
            // property named Contantables as the same list reference, so changes to it also affect
            // the shop product.
            return product == null
                ? null
                : new ProductResponse
                {
                    Id = product.Id,
                    OriginalId = product.OriginalId,
                    Title = product.Title,
                    Description = product.Description,
                    CoverUrl = product.CoverUrl,
                    Contantables = product.Contentables
                };
        }

        /// <summary>
        /// The showcase is empty whatever page or filter is asked for.
        /// </summary>
        public async Task<ShowcaseCollectionResponse> GetShowcaseCollection(string page, string title = null, string authors = null)
        {
            await Task.Yield();
            return showcaseCollection;
        }

        /// <summary>
        /// Adding a showcase book uses up a certificate, and the offline user has none.
        /// </summary>
        public async Task<ShowcaseAddBookResponse> ShowcaseAddBook(string nomenklatura)
        {
            await Task.Yield();
            // A new failure response is built on each call, with Success false and an error
            // message, whatever nomenklatura is passed.
            return new ShowcaseAddBookResponse
            {
                Success = false,
                Error = new ShowcaseAddBookError { Message = "Нет доступных сертификатов" }
            };
        }

        private Product FindProduct(string id)
        {
            // Matches on Id or OriginalId, so either identifier finds the product; the first match
            // wins, and null comes back when none match. It reads the live Products list, so
            // products a caller adds through the GetShopItems result are found as well.
            return shopCollection.Products.FirstOrDefault(p => p.Id == id || p.OriginalId == id);
        }
    }
}
