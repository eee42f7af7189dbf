/*
 * Sends every server call the app makes and turns each reply into a result or an exception. Each
 * public method first calls TryConnectToNetwork, which throws when the device is offline. It then
 * builds a request, either through NetworkServiceRequestFactory or with new, fills placeholders
 * such as "{page}" or "{id}", and awaits IRequestManager.Request<T>. Replies are handled in three
 * ways: some methods throw a typed exception carrying the first error detail or a fallback text,
 * some return a default such as 0, null or false, and others return response.Data directly.
 * Bookmark and note calls pass a token taken from IAuthService, and GetUserInfo saves the fetched
 * user through that same service.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Network.Exceptions;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Models.interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Network.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Mivovan.Core.Models.Exceptions;
using Mivovan.Core.Models.Interfaces;

namespace Mivovan.Core.Network
{
    /// <summary>
    /// All fields are readonly and set only in the constructor, so the methods share no state of
    /// their own between calls beyond what the injected services keep.
    /// </summary>
    public class NetworkService : INetworkService
    {
        /// <summary>
        /// Sends each request and returns an object exposing IsSuccess, Data and Errors; the
        /// methods below branch on these.
        /// </summary>
        readonly IRequestManager _requestManager;
        readonly INetworkConnection _networkConnection;
        readonly IAppConst _appConst;
        /// <summary>
        /// Supplies the token for bookmark and note calls and stores the user built by GetUserInfo.
        /// </summary>
        readonly IAuthService _authService;
        readonly IAnalytics _analytics;

        /// <summary>
        /// Text of the LoseConnectionException thrown by TryConnectToNetwork, before any request
        /// object is built.
        /// </summary>
        const string LoseConnectionErrorMessage = "Отсутствует подключение к интернету";
        /// <summary>
        /// Fallback used when a failed reply gives no usable detail: in
        /// Errors.FirstOrDefault()?.Detail ?? ServerErrorMessage it applies when the error list is
        /// empty or its first item has a null Detail.
        /// </summary>
        const string ServerErrorMessage = "Ошибка сервера";
        /// <summary>
        /// Fallback text used only by GetAccountId when the accounts call fails without a detail.
        /// </summary>
        const string AccountIdErrorMessage = "Не удалось найти профиль для активации комплекта";

        /// <summary>
        /// Only stores the dependencies and performs no network work, so the first connectivity
        /// check happens at the first method call.
        /// </summary>
        public NetworkService(IRequestManager requestManager, IAppConst appConst, INetworkConnection networkConnection, IAuthService authService, IAnalytics analytics)
        {
            this._requestManager = requestManager;
            this._networkConnection = networkConnection;
            this._appConst = appConst;
            this._authService = authService;
            this._analytics = analytics;
        }

        /// <summary>
        /// Guard at the top of each request-sending method; because it throws instead of returning
        /// a flag, callers need no result check, and a missing connection stops the call before a
        /// request exists.
        /// </summary>
        protected void TryConnectToNetwork()
        {
            if (!this._networkConnection.CheckNetworkConnection())
                throw new LoseConnectionException(LoseConnectionErrorMessage);

        }

        /// <summary>
        /// Загружает комплекты
        /// </summary>
        /// <returns></returns>
        public async Task<SetupCollectionResponse> GetSetupCollection()
        {
            this.TryConnectToNetwork();
            // The reply's Data is passed to a new SetupCollectionResponse with no IsSuccess
            // branch, so this method neither throws a typed error nor returns a default.
            SetupRequest setupRequest = NetworkServiceRequestFactory.CreateRequest<SetupRequest>();
            var response = await this._requestManager.Request<SetupCollectionResponse>(setupRequest);

            return new SetupCollectionResponse(response.Data);
        }

        public async Task<int> GetCertificates()
        {
            this.TryConnectToNetwork();
            var allSetupRequest = NetworkServiceRequestFactory.CreateRequest<CertificatesRequest>();
            var response = await this._requestManager.Request<CertificatesResponse>(allSetupRequest);
            // A failed reply yields 0, the same value as an account with no certificates, so
            // callers see no error here.
            if (!response.IsSuccess)
            {
                return 0;
            }

            // The count sits two Data levels deep: reply Data, then License, then that License's
            // Data.
            return response.Data.License.Data.Certificates;
        }

        /// <summary>
        /// Выполняет поиск по витрине
        /// </summary>
        /// <param name="title">название в строке поиска</param>
        /// <param name="authors">автор в строке поиска</param>
        /// <returns></returns>
        public async Task<ShowcaseCollectionResponse> GetShowcaseCollection(string page, string title = null, string authors = null)
        {
            this.TryConnectToNetwork();
            var loginRequest = NetworkServiceRequestFactory.CreateRequest<ShowcaseRequest>();
            // Query prefixes are part of the values. For example, page "2", title "war and peace"
            // and authors null give "?page=2", "&title=war+and+peace" and "&authors=". UrlEncode
            // returns null for null input, and interpolation renders null as empty.
            var response = await this._requestManager.Request<ShowcaseResponse>(loginRequest
                , templateValues: new Dictionary<string, string>
                {
                    {"{page}", $"?page={page}"},
                    {"{title}", $"&title={WebUtility.UrlEncode(title)}"},
                    {"{authors}", $"&authors={WebUtility.UrlEncode(authors)}"}

                });
            if (!response.IsSuccess)
            {
                // Failure surfaces as ShowcaseCollectionException with the first server detail or
                // ServerErrorMessage.
                throw new ShowcaseCollectionException(response.Errors.FirstOrDefault()?.Detail ?? ServerErrorMessage);
            }

            // Only the Showcase part of the reply is passed on to the caller.
            return new ShowcaseCollectionResponse(response.Data.Showcase);
        }

        /// <summary>
        /// Добавляет книгу в витрину
        /// </summary>
        /// <param name="nomenklatura"></param>
        /// <returns>
        /// Возвращает ответ сервера, при неуспешном ответе или пустом результате
        /// возвращает null
        /// </returns>
        public async Task<ShowcaseAddBookResponse> ShowcaseAddBook(string nomenklatura)
        {
            this.TryConnectToNetwork();
            var request = NetworkServiceRequestFactory.CreateRequest<ShowcaseAddBookRequest>();
            // The nomenklatura value goes into its placeholder as given, without the URL encoding
            // applied to title and authors in GetShowcaseCollection.
            var response = await this._requestManager.Request<ShowcaseAddBookResponse>(request
                , templateValues: new Dictionary<string, string>
                {
                    {"{nomenklatura}", nomenklatura}
                });
            // Null stands both for a failed call and for a successful reply whose Result is null,
            // so callers must null-check and cannot tell the two apart.
            if (!response.IsSuccess || response.Data.Result == null)
                return null;

            return response.Data;
        }

        /// <summary>
        /// Загружает состав комплекта
        /// </summary>
        /// <returns></returns>
        public async Task<BagCollectionResponse> GetBag()
        {
            TryConnectToNetwork();
            BagRequest allBagRequest = NetworkServiceRequestFactory.CreateRequest<BagRequest>();
            // The reply is parsed as BagCollection, and only its inner BagCollectionResponse is
            // rewrapped for the caller.
            var response = await _requestManager.Request<BagCollection>(allBagRequest);
            if (!response.IsSuccess)
            {
                throw new BagCollectionResponseException(response.Errors.FirstOrDefault()?.Detail ?? ServerErrorMessage);
            }

            return new BagCollectionResponse(response.Data.BagCollectionResponse);
        }


        /// <summary>
        /// Same shape as GetBag but with DemoRequest. It throws the same
        /// BagCollectionResponseException, so one catch covers both.
        /// </summary>
        public async Task<DemoCollectionResponse> GetDemoBag()
        {
            TryConnectToNetwork();
            DemoRequest allDemoRequest = NetworkServiceRequestFactory.CreateRequest<DemoRequest>();
            var response = await _requestManager.Request<DemoCollection>(allDemoRequest);
            if (!response.IsSuccess)
            {
                throw new BagCollectionResponseException(response.Errors.FirstOrDefault()?.Detail ?? ServerErrorMessage);
            }

            return new DemoCollectionResponse(response.Data.DemoCollectionResponse);
        }

        /// <summary>
        /// Получить пробный комплект по номенклатуре
        /// </summary>
        /// <param name="nomenklatura"></param>
        /// <returns></returns>
        public async Task<DemoCollectionResponse> GetSearchBag(string nomenklatura)
        {
            TryConnectToNetwork();

            // The BookSearchRequest reply is parsed as DemoCollection, so search results reach the
            // caller in the same type GetDemoBag returns.
            var demoSearchbagRequest = NetworkServiceRequestFactory.CreateRequest<BookSearchRequest>();
            var response = await _requestManager.Request<DemoCollection>(demoSearchbagRequest
                , templateValues: new Dictionary<string, string>
                {
                    {"{nomenklatura}", nomenklatura}
                });
            if (!response.IsSuccess)
            {
                throw new BagCollectionResponseException(response.Errors.FirstOrDefault()?.Detail ?? ServerErrorMessage);
            }

            return new DemoCollectionResponse(response.Data.DemoCollectionResponse);
        }


        /// <summary>
        /// Активирует код
        /// </summary>
        /// <returns></returns>
        public async Task ActivateCode(string code)
        {
            this.TryConnectToNetwork();
            // The code goes into the request through a dedicated factory method rather than as a
            // template value.
            var registrationRequest = NetworkServiceRequestFactory.CreateActivateCodeRequest(code);
            var response = await this._requestManager.Request<ActivateCodeResponse>(registrationRequest);

            // The text RequestManager made from the reply (e.g. "Этот код уже активирован.").
            if (!response.IsSuccess)
                throw new ActivateCodeException(response.Errors.FirstOrDefault()?.Detail ?? "Ошибка активации кода");
        }

        /// <summary>
        /// Получает результат по запросу полнотекстового поиска
        /// </summary>
        /// <param name="catalogId"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        public async Task<SearchResponse> SearchText(string catalogId, string searchText)
        {
            this.TryConnectToNetwork();

            var bytesForConvert = Encoding.UTF8.GetBytes(searchText);
            searchText = Encoding.UTF8.GetString(bytesForConvert, 0, bytesForConvert.Length);

            // catalogId and searchText are placed into their placeholders as they are, with no URL
            // encoding here.
            var searchTextRequest = NetworkServiceRequestFactory.CreateRequest<SearchRequest>();
            var response = await this._requestManager.Request<SearchResponse>(searchTextRequest
            , templateValues: new Dictionary<string, string>
                {
                    {"{catalogId}", catalogId },
                    {"{searchText}", searchText }
                });
            // Failure surfaces as SearchResponseException; on success the parsed SearchResponse is
            // returned unchanged.
            if (!response.IsSuccess)
                throw new SearchResponseException(response.Errors.FirstOrDefault()?.Detail ?? ServerErrorMessage);

            return response.Data;
        }

        /// <summary>
        ///  Получить информацию о пользователе
        /// </summary>
        /// <returns></returns>
        public async Task<UserInfo> GetUserInfo(string userId)
        {
            this.TryConnectToNetwork();

            var getUserInfoRequest = NetworkServiceRequestFactory.CreateRequest<UserInfoRequest>();
            var response = await this._requestManager.Request<UserInfoResponse>(getUserInfoRequest
            , templateValues: new Dictionary<string, string>
                {
                    {"{userId}", userId }
                });
            // A failed lookup throws GetUserInfoException, so nothing is saved in that case.
            if (!response.IsSuccess)
                throw new GetUserInfoException(response.Errors.FirstOrDefault()?.Detail ?? ServerErrorMessage);

            var userInfoResponse = response.Data;
            // Fields are copied one by one, so a field added to UserInfoResponse reaches the saved
            // user only if it is also mapped here.
            var userInfo = new UserInfo
            {
                UserId = userInfoResponse.Id,
                AvatarUrl = userInfoResponse.AvatarUrl,
                Gender = userInfoResponse.Gender,
                Email = userInfoResponse.Email,
                FirstName = userInfoResponse.FirstName,
                LastName = userInfoResponse.LastName,
                MiddleName = userInfoResponse.MiddleName,
                Phone = userInfoResponse.Phone,
                Country = userInfoResponse.Country,
                CityName = userInfoResponse.CityName,
                BirthDay = userInfoResponse.BirthDay,
                Role = userInfoResponse.Role
            };

            // Saving is awaited before returning, so the stored copy exists by the time the caller
            // has the result; if SaveUser throws, the caller gets that exception instead of the
            // user.
            await this._authService.SaveUser(userInfo);
            return userInfo;
        }

        /// <summary>
        /// Picks the id of the first account whose IsCompany is false. For example, the list
        /// [company A, personal B, personal C] gives B's id. An empty list or one holding only
        /// company accounts gives null.
        /// </summary>
        protected async Task<string> GetAccountId()
        {
            this.TryConnectToNetwork();
            var request = new UsersMeAccountsRequest();
            var response = await this._requestManager.Request<UsersMeAccountsResponse>(request);
            // A failed call throws GetAccountIdException, using AccountIdErrorMessage when the
            // reply gives no detail.
            if (!response.IsSuccess)
                throw new GetAccountIdException(response.Errors.FirstOrDefault()?.Detail ?? AccountIdErrorMessage);

            // The null-conditional chain makes a null Data yield null rather than throw.
            return response?.Data?.FirstOrDefault(i => !i.IsCompany)?.Id;
        }

        /// <summary>
        /// Запрашивает список товаров для категории
        /// </summary>
        /// <param name="accountId">id аккаунта</param>
        /// <param name="query">Поисковой запрос</param>
        /// <param name="page">Страница запроса</param>
        /// <param name="per_page">Кнопичество товаров запрашиваемых на 1 странице</param>
        /// <param name="unit">Категория книг в магазине. Можно подставить тип возвращаемый shelf/ids</param>
        /// <param name="subject">Фильтр тематик</param>
        /// <param name="author">Фильтр авторов</param>
        /// <param name="publisher">Фильтр издателей</param>
        /// <param name="type">Фильтр типов</param>
        /// <param name="sort_by">Параметр сортировки</param>
        /// <param name="asc">Направление сортировки</param>
        /// <returns></returns>
        public async Task<ShopCollectionResponse> GetShopItems(string accountId, string query = "", int page = 1, int per_page = 60, string unit = "", string subject = "", string author = "", string publisher = "", string type = "", string sort_by = "title", string asc = "asc")
        {
            this.TryConnectToNetwork();
            var request = NetworkServiceRequestFactory.CreateRequest<ShopRequest>();
            // Numbers are turned into strings, so the defaults give "1" and "60". String filters
            // default to empty, sort_by defaults to "title" and asc to "asc". accountId is passed
            // as its own argument rather than as a placeholder.
            var response = await this._requestManager.Request<ShopCollectionResponse>(request
                , templateValues: new Dictionary<string, string>
                {
                    {"{query}", query },
                    {"{page}", $"{page}" },
                    {"{per_page}", $"{per_page}" },
                    {"{unit}", unit },
                    {"{subject}", subject },
                    {"{author}", author },
                    {"{publisher}", publisher },
                    {"{type}", type },
                    {"{sort_by}", sort_by },
                    {"{asc}", asc },

                }, accountId: accountId);
            // Failure here throws the general BaseException rather than a shop-specific type.
            if (!response.IsSuccess)
                throw new BaseException(response.Errors.FirstOrDefault()?.Detail ?? ServerErrorMessage);

            return new ShopCollectionResponse(response.Data);
        }

        /// <summary>
        /// Получает шапку для фильтров магазина
        /// </summary>
        /// <param name="accountId">id аккаунта</param>
        /// <returns></returns>
        public async Task<T> GetShopListsForFilters<T, K>(string accountId) where T : INetworkResponse where K : INetworkRequest
        {
            this.TryConnectToNetwork();
            // K chooses which request the factory builds and T how the reply is parsed, so this
            // one method serves each filter header the shop needs.
            var request = NetworkServiceRequestFactory.CreateRequest<K>();
            var response = await this._requestManager.Request<T>(request, accountId: accountId);
            if (!response.IsSuccess)
                throw new BaseException(response.Errors.FirstOrDefault()?.Detail ?? ServerErrorMessage);

            return response.Data;
        }

        #region bookmarks

        public async Task<List<BookmarkServer>> GetBookmarks()
        {
            // No IsSuccess check is made; the list is read straight from Data.Results. Unlike
            // factory-built requests, bookmark calls pass the token from GetToken explicitly.
            this.TryConnectToNetwork();
            var request = new BookmarkRequest();
            var token = _authService.GetToken();
            var response = await this._requestManager.Request<BookmarksResponse>(request, token);

            return response.Data.Results;
        }

        public async Task<BookmarkServer> CreateBookmark(BookmarkServer bookmark)
        {
            this.TryConnectToNetwork();
            var request = new BookmarkCreateRequest();
            // The bookmark rides on the request body, and the server's copy from Data is returned.
            request.Bookmark = bookmark;
            var token = _authService.GetToken();
            var response = await this._requestManager.Request<BookmarkCreateResponse>(request, token);

            return response.Data;
        }

        public async Task<bool> DeleteBookmark(string id)
        {
            this.TryConnectToNetwork();
            var request = new BookmarkDeleteRequest();
            var token = _authService.GetToken();
            // The reply is parsed as BookmarkCreateResponse, but only IsSuccess is used, so the
            // result is true only for a successful delete of the id put into "{id}".
            var response = await this._requestManager.Request<BookmarkCreateResponse>(request, token, new Dictionary<string, string>()
            {
                { "{id}", id }
            });

            return response.IsSuccess;
        }

        #endregion


        #region notes

        public async Task<List<NoteServer>> GetNotes()
        {
            // Same flow as GetBookmarks: an explicit token, no IsSuccess check, and the list taken
            // from Data.Results.
            this.TryConnectToNetwork();
            var request = new NoteRequest();
            var token = _authService.GetToken();
            var response = await this._requestManager.Request<NotesResponse>(request, token);

            return response.Data.Results;
        }

        public async Task<NoteServer> CreateNote(NoteServer note)
        {
                this.TryConnectToNetwork();
                var request = new NoteCreateRequest();
                // The note travels in the request body, and the server's returned copy comes from
                // Data.
                request.Note = note;
                var token = _authService.GetToken();
                var response = await this._requestManager.Request<NoteCreateResponse>(request, token);
    
                return response.Data;
        }

        public async Task<bool> DeleteNote(string id)
        {
            this.TryConnectToNetwork();
            var request = new NoteDeleteRequest();
            var token = _authService.GetToken();
            // Mirrors DeleteBookmark: the id fills "{id}", and the boolean reflects only
            // IsSuccess.
            var response = await this._requestManager.Request<NoteCreateResponse>(request, token, new Dictionary<string, string>()
            {
                { "{id}", id }
            });

            return response.IsSuccess;
        }

        #endregion

        #region purchases

        public async Task<CartResponse> AddCart(string id)
        {
            TryConnectToNetwork();
            // Each cart call wraps the single product id in a one-element Products list. No token
            // argument is passed, unlike the bookmark and note calls.
            var request = new CartAddRequest() { Cart = new Cart() { Products = new List<string>() { id } } };
            var responce = await _requestManager.Request<CartResponse>(request);

            return responce.Data;
        }

        public async Task<CartResponse> QuickPay(string id)
        {
            TryConnectToNetwork();
            // Same body shape as AddCart but sent as QuickRequest; Data is returned without an
            // IsSuccess check.
            var request = new QuickRequest() { Cart = new Cart() { Products = new List<string>() { id } } };
            var responce = await _requestManager.Request<CartResponse>(request);

            return responce.Data;
        }

        public async Task<CartResponse> DeleteCart(string id)
        {
            TryConnectToNetwork();
            // Removal uses the same one-id Products list, sent as CartDelRequest.
            var request = new CartDelRequest() { Cart = new Cart() { Products = new List<string>() { id } } };
            var responce = await _requestManager.Request<CartResponse>(request);

            return responce.Data;
        }

        public async Task<CartResponse> GetCart()
        {
            TryConnectToNetwork();
            // Fetching the cart needs no body or placeholders.
            var request = new CartRequest();

            var responce = await _requestManager.Request<CartResponse>(request);
            return responce.Data;
        }

        /// <summary>
        /// Успешно ли завершился процесс оплаты при помощи ЮКассы
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ConfirmCart()
        {
            TryConnectToNetwork();
            var request = new CartConfirmRequest();

            var responce = await _requestManager.Request<CartConfirmResponse>(request);

            // True only when State equals "payed" exactly, using case-sensitive ordinal string
            // equality; a null reply or a null Data gives false.
            return responce?.Data?.State == "payed";
        }

        public async Task<bool> FinishIosTransaction(string receipt)
        {
            TryConnectToNetwork();

            // The receipt string is forwarded as received, with no changes.
            var request = new FinishIosTransactionRequest()
            {
                Receipt = receipt
            };

            var responce = await _requestManager.Request<FinishIosTransactionResponse>(request);

            // True only for a Result of exactly "OK"; any other value or a null reply gives false.
            return responce?.Data?.Result == "OK";
        }


        #endregion

        public async Task<ProductResponse> GetProduct(string id)
        {
            TryConnectToNetwork();
            var request = NetworkServiceRequestFactory.CreateRequest<ProductRequest>();
            // The id fills the "{productId}" placeholder, and Data is returned without an
            // IsSuccess check.
            var response = await _requestManager.Request<ProductResponse>(request, templateValues: new Dictionary<string, string>
            {
                {"{productId}", id }
            });

            return response.Data;
        }
        /// <summary>
        /// Joins the Detail texts with a newline between items and none after the last. For
        /// example, ["A","B","C"] gives "A\nB\nC", ["A"] gives "A", and a null or empty list gives
        /// null. A null Detail adds nothing, because string += null appends an empty string.
        /// </summary>
        private string GetErrorMessageText(List<ErrorItem> errorList)
        {
            string error = null;
            List<string> list = new List<string>();
            if (errorList != null && errorList.Any())
            {
                list = errorList.Select(x => x.Detail).ToList();
                // The counter marks the last item, so that item is appended without a trailing
                // newline.
                int i = 0;
                foreach (string item in list)
                {
                    i++;
                    if (i == list.Count())
                    {
                        error += item;
                    }
                    else
                    {
                        error += item + "\n";
                    }
                }
            }
            return error;
        }
    }
}
