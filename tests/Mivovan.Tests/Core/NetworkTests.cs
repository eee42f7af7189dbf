/*
 * Each test builds a NetworkService over a real RequestManager through Service. The fake worker
 * stores the requested Uri in _requested and answers with the given body. The fake auth service is
 * kept in _auth so a test can look for a Logout call. The tests then check URL building,
 * error-reply parsing and token logout.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Xunit;

namespace Mivovan.Tests.Core
{
    /// <summary>
    /// NetworkService -> RequestManager as the app joins them; only the HTTP worker is replaced by
    /// one that answers with a fixed body and keeps the URI it was asked for.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Overwritten on each SendRequest, so it holds the last URI; xUnit makes a new class
        /// instance per test, so tests do not share it.
        /// </summary>
        private Uri _requested;
        private Fake<IAuthService> _auth;

        private NetworkService Service(string baseUrl, string body)
        {
            // The first argument is read as the Uri, and the body string is returned; Fake wraps
            // it in a task if the member returns Task<T>.
            var worker = Fake<IRequestWorker>.Create(("SendRequest", args =>
            {
                _requested = (Uri)args[0];
                return body;
            }));
            var authService = Fake<IAuthService>.Create(out _auth);
            // The BaseUrl property is answered through its getter name; every other IAppConst
            // member gets its default.
            var appConst = Fake<IAppConst>.Create(("get_BaseUrl", _ => baseUrl));
            // The same appConst and authService instances go to both RequestManager and
            // NetworkService, so a logout from either shows up in _auth.
            var requestManager = new RequestManager(Fake<ILogger>.Create(), worker, appConst, authService);
            // The connection check always reports online, so requests reach the worker.
            return new NetworkService(requestManager, appConst,
                Fake<INetworkConnection>.Create(("CheckNetworkConnection", _ => true)),
                authService, Fake<IAnalytics>.Create());
        }

        /// <summary>
        /// In these rows "bag" and "deleteBookmark" keep the base host, while "cart" and "product"
        /// get "api." in front of the host with the port kept: media.test:5000 becomes
        /// api.media.test:5000.
        /// </summary>
        [Theory]
        [InlineData("http://media.test:5000", "bag", "http://media.test:5000/api/v1/mobile/books/")]
        [InlineData("http://media.test:5000", "cart", "http://api.media.test:5000/api/shop/orders/cart")]
        [InlineData("https://media.test", "product", "https://api.media.test/api/shop/products/p-1")]
        [InlineData("https://media.test", "deleteBookmark", "https://media.test/api/v1/mobile/notepad/bookmarks/b-7/")]
        public async Task Request_templates_give_the_server_url(string baseUrl, string call, string expected)
        {
            var service = Service(baseUrl, "{}");
            // A call name missing from the switch sends nothing, leaving _requested null, so the
            // assert throws.
            switch (call)
            {
                case "bag": await service.GetBag(); break;
                case "cart": await service.GetCart(); break;
                case "product": await service.GetProduct("p-1"); break;
                case "deleteBookmark": await service.DeleteBookmark("b-7"); break;
            }
            Assert.Equal(expected, _requested.ToString());
        }

        /// <summary>
        /// In the field-keyed shape each message gets ". " appended, and the already_activated_by
        /// code yields a fixed text instead of its message; in the list shape the detail is the
        /// text.
        /// </summary>
        [Theory]
        [InlineData("{\"errors\":{\"code\":[{\"code\":\"already_activated_by\",\"message\":\"used\"}]}}", "Этот код уже активирован. ")]
        [InlineData("{\"errors\":{\"code\":[{\"code\":\"expired\",\"message\":\"Code expired\"}]}}", "Code expired. ")]
        [InlineData("{\"errors\":[{\"title\":\"Invalid\",\"detail\":\"Bag is closed\",\"code\":\"x\",\"status\":\"400\"}]}", "Bag is closed")]
        public async Task Error_replies_in_either_shape_fail_the_call_with_their_text(string body, string message)
        {
            var error = await Assert.ThrowsAsync<BagCollectionResponseException>(() => Service("https://media.test", body).GetBag());
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public async Task Old_api_error_field_is_thrown()
        {
            // The older single "error" field raises a WebRequestException carrying that text.
            var error = await Assert.ThrowsAsync<WebRequestException>(() => Service("https://media.test", "{\"error\":\"Bad request\"}").GetCart());
            Assert.Equal("Bad request", error.Message);
        }

        /// <summary>
        /// Only the exact invalid-token detail triggers Logout; any other detail leaves the user
        /// logged in.
        /// </summary>
        [Theory]
        [InlineData("{\"detail\":\"Недопустимый токен.\"}", true)]
        [InlineData("{\"detail\":\"Not found.\"}", false)]
        public async Task Invalid_token_reply_logs_the_user_out(string body, bool loggedOut)
        {
            await Service("https://media.test", body).GetCart();
            Assert.Equal(loggedOut, _auth.Calls.Contains(nameof(IAuthService.Logout)));
        }
    }
}
