/*
 * Runs the app against the local server to check the ways a book from user 101's bag reaches the
 * reader. Each test gets a fresh server and data folder from AppRun.StartServer, launches the app,
 * signs in with code-101, then acts on the BookItemViewModel picked by its Udid. What the reader's
 * web view would load, or what the download writes to disk, is compared with the bytes the
 * server's Store holds for that book. The server is disposed in finally so a failing assertion
 * still frees its port, and Dispose gives work the app leaves running an empty database of its
 * own.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Stubs.Android;
using Mivovan.Stubs.Server;
using Xamarin.Forms;
using Xunit;

namespace Mivovan.Tests.AppRuns
{
    /// <summary>
    /// A book from the bag of user 101: downloaded and read from the file through the local server,
    /// or read online from the server's media folder.
    /// </summary>
    [Collection("App")]
    public class ReadBookTests : IDisposable
    {
        public void Dispose() => AppRun.EndProcess();

        /// <summary>The URL the reader page's web view holds once the book is loaded.</summary>
        private static string ReaderUrl(AndroidHost host)
        {
            string url = null;
            // The web view exists only once the reader page is pushed and has a URL source; the
            // null-conditionals keep a missing view or a non-URL source as null, so Until keeps
            // polling on the UI thread and fails the test after 15 seconds.
            AppRun.Until(host, () => (url = (AppRun.Find<WebViewControl>(host.CurrentPage).FirstOrDefault()?.Source as UrlWebViewSource)?.Url) != null);
            return url;
        }

        /// <summary>
        /// The book's index.html in the Store is the expected first page, decoded as UTF-8 to
        /// compare with the string an HTTP GET returns.
        /// </summary>
        private static string FirstPage(Store store, string id) => Encoding.UTF8.GetString(store.Book(id).Files["index.html"]);

        [Fact]
        public async Task DownloadedBookOpensFromTheLocalServer()
        {
            var (server, store, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                {
                    AppRun.SignIn(host, "code-101");
                    var book = AppRun.Books().Single(b => b.Udid == "5001");

                    host.Invoke(() => book.DownloadBookCommand.Execute(null));
                    // A finished download shows as ReadyForOpen, and the file under files/Books
                    // named by the Udid must equal the server's zip byte for byte.
                    AppRun.Until(host, () => book.State == BookStatus.ReadyForOpen);
                    Assert.Equal(store.Book("5001").Zip, File.ReadAllBytes(Path.Combine(data, "files", "Books", "5001")));

                    host.Invoke(() => book.OpenBookCommand.Execute(null));
                    // The URL points at the app's own local server, so a plain client with no
                    // proxy or token fetches it.
                    using (var client = new HttpClient())
                        Assert.Equal(FirstPage(store, "5001"), await client.GetStringAsync(ReaderUrl(host)));
                }
            }
            finally
            {
                await server.DisposeAsync();
            }
        }

        [Fact]
        public async Task BookNotDownloadedOpensOnline()
        {
            var (server, store, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                {
                    AppRun.SignIn(host, "code-101");
                    var book = AppRun.Books().Single(b => b.Udid == "5002");
                    Assert.Equal(BookStatus.NotReady, book.State);

                    host.Invoke(() => book.OpenBookCommand.Execute(null));
                    var url = ReaderUrl(host);

                    // As the web view loads it: through the proxy, with the user's token, following
                    // the folder's redirect on the same host.
                    var proxy = new WebProxy("http://127.0.0.1:" + Program.GetPort(server));
                    // Redirects are not followed here, so the 301 from the media folder can be
                    // asserted before its Location is fetched by hand.
                    using (var client = new HttpClient(new HttpClientHandler { Proxy = proxy, UseProxy = true, AllowAutoRedirect = false }))
                    {
                        client.DefaultRequestHeaders.Add("Authorization", "Token token-101");
                        var response = await client.GetAsync(url);
                        Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
                        // Location may be relative, so it is resolved against the reader URL
                        // before the second request.
                        var page = await client.GetStringAsync(new Uri(new Uri(url), response.Headers.Location));
                        Assert.Equal(FirstPage(store, "5002"), page);
                    }
                }
            }
            finally
            {
                await server.DisposeAsync();
            }
        }

        /// <summary>
        /// A download left in the temp folder (the app was closed during it) goes on from its last
        /// byte; a book the server no longer lets the user have ends in an error with the server's text.
        /// </summary>
        [Fact]
        public async Task DownloadResumesFromBytesOnDiskAndRefusalEndsInError()
        {
            var (server, store, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                {
                    AppRun.SignIn(host, "code-101");
                    var books = AppRun.Books();

                    var zip = store.Book("5001").Zip;
                    Directory.CreateDirectory(Path.Combine(data, "files", "Books", "Temp"));
                    // Half the zip is left as the partial file; for a 1000-byte zip that is 500
                    // bytes, and the finished file must still equal the whole zip.
                    File.WriteAllBytes(Path.Combine(data, "files", "Books", "Temp", "5001"), zip.Take(zip.Length / 2).ToArray());
                    var resumed = books.Single(b => b.Udid == "5001");
                    host.Invoke(() => resumed.DownloadBookCommand.Execute(null));
                    AppRun.Until(host, () => resumed.State == BookStatus.ReadyForOpen);
                    Assert.Equal(zip, File.ReadAllBytes(Path.Combine(data, "files", "Books", "5001")));

                    // The server's request handling reads the same user list, so the change is
                    // made under store.Sync; without 5003 in the user's books the server refuses
                    // its download.
                    lock (store.Sync)
                        store.Users.Single(u => u.Id == "101").Books.Remove("5003");
                    var refused = books.Single(b => b.Udid == "5003");
                    host.Invoke(() => refused.DownloadBookCommand.Execute(null));
                    AppRun.Until(host, () => refused.State == BookStatus.Error);
                    // The refusal text has to reach the screen within 5 seconds of the item
                    // entering its Error state.
                    Assert.True(SpinWait.SpinUntil(() => host.Screen().Contains("У вас нет прав для выполнения этой операции."), 5000));
                    // A refused download must leave no book file behind.
                    Assert.False(File.Exists(Path.Combine(data, "files", "Books", "5003")));
                }
            }
            finally
            {
                await server.DisposeAsync();
            }
        }
    }
}
