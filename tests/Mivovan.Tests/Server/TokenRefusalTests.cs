using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Mivovan.Stubs.Server;
using Xunit;

namespace Mivovan.Tests.Server
{
    /// <summary>
    /// The server stand-in refuses a missing or unknown token as the real backend does, with the
    /// exact body the app's RequestManager logs out on; the token issued for a user is accepted.
    /// Requests go through the proxy, as the app sends them.
    /// </summary>
    public class TokenRefusalTests
    {
        [Theory]
        [InlineData(null, HttpStatusCode.Unauthorized, "{\"detail\":\"Учетные данные не были предоставлены.\"}")]
        [InlineData("Token unknown", HttpStatusCode.Unauthorized, "{\"detail\":\"Недопустимый токен.\"}")]
        [InlineData("Token token-102", HttpStatusCode.OK, "\"nomenklatura\":\"120504\"")]
        public async Task BooksListChecksTheToken(string authorization, HttpStatusCode status, string body)
        {
            var app = await Program.StartAsync(0);
            try
            {
                var proxy = new WebProxy("http://127.0.0.1:" + Program.GetPort(app));
                using (var client = new HttpClient(new HttpClientHandler { Proxy = proxy, UseProxy = true }))
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, "http://media.test/api/v1/mobile/books/");
                    if (authorization != null)
                        request.Headers.TryAddWithoutValidation("Authorization", authorization);

                    var response = await client.SendAsync(request);

                    Assert.Equal(status, response.StatusCode);
                    Assert.Contains(body, await response.Content.ReadAsStringAsync());
                }
            }
            finally
            {
                await app.DisposeAsync();
            }
        }
    }
}
