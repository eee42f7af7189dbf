using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Mivovan.Core.Services.Repository;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Stubs.Android;
using Mivovan.Stubs.Server;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;
using Xunit;

namespace Mivovan.Tests.AppRuns
{
    /// <summary>
    /// Bookmarks, notes and search in a book opened online by user 101: what the reader's view models
    /// send through the sync queue reaches the server's Store.
    /// </summary>
    [Collection("App")]
    public class BookmarksNotesTests
    {
        /// <summary>Opens the bag's book as its Open button does and gives the reader once the book has loaded.</summary>
        private static ReaderPageViewModel OpenBook(AndroidHost host, string udid)
        {
            host.Invoke(() => AppRun.Books().Single(b => b.Udid == udid).OpenBookCommand.Execute(null));
            var reader = AppRun.Resolve<ReaderPageViewModel>();
            AppRun.Until(host, () => reader.Bookmarks != null && reader.Notes != null && !reader.IsOpenning);
            return reader;
        }

        /// <summary>A finger on the text once the screen shows it and has settled, as the launcher taps.</summary>
        private static void Tap(AndroidHost host, string text)
        {
            AppRun.Until(host, () => host.Screen().Contains("\"" + text + "\""));
            host.Settle();
            Assert.True(host.Tap(text));
        }

        [Fact]
        public async Task BookmarkAndNoteReachTheServerAndAreDeleted()
        {
            var (server, store, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                {
                    AppRun.SignIn(host, "code-101");
                    var reader = OpenBook(host, "5001");

                    // The bar's add button: the reader's script asks the page for the CFI
                    // (readingSystem.addBookmark(getCurrentOffsetCfi(...))), which needs a script engine;
                    // the page's call with its answer follows.
                    Tap(host, "Закладки");
                    Tap(host, "Добавить закладку");
                    host.Script("readingSystem.addBookmark('/6/4!/4/2');");
                    AppRun.Until(host, () => store.Bookmarks.TryGetValue("101", out var list) && list.Count == 1);
                    Assert.Equal("epubcfi(/6/4!/4/2)", store.Bookmarks["101"][0]["fragment_cfi"].ToString());

                    // Once the server's copy is back, the list shows it and its delete icon removes it.
                    AppRun.Until(host, () => host.Screen().Contains("\"Удалить закладку\"") && reader.Bookmarks.Items.Count == 1 && reader.Bookmarks.Items[0].ServerId != null);
                    Tap(host, "Q");
                    AppRun.Until(host, () => store.Bookmarks["101"].Count == 0);

                    host.Script("readingSystem.addNotesWithComment(\"/6/4!/4/2,/1:0,/1:17\", \"Натуральные числа\");");
                    AppRun.Until(host, () => store.Notes.TryGetValue("101", out var list) && list.Count == 1);
                    Assert.Equal("Натуральные числа", store.Notes["101"][0]["metadata"]["text"].ToString());

                    // The notes list shows it; its delete icon removes it.
                    Tap(host, "Заметки");
                    AppRun.Until(host, () => host.Screen().Contains("\"Натуральные числа\"") && reader.Notes.Items[0].ServerId != null);
                    Tap(host, "Q");
                    AppRun.Until(host, () => store.Notes["101"].Count == 0);
                }
            }
            finally
            {
                await server.DisposeAsync();
            }
        }

        [Fact]
        public async Task SearchInTheOpenBookGivesTheServersExcerpts()
        {
            var (server, _, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                {
                    AppRun.SignIn(host, "code-101");
                    var reader = OpenBook(host, "5001");

                    Tap(host, "Поиск");
                    AppRun.Until(host, () => host.Screen().Contains("CrossEntry"));
                    host.Type("Поиск", "натуральн");
                    AppRun.Until(host, () => reader.Search.Items.Count > 0 && host.Screen().Contains("называют натуральными"));

                    Assert.All(reader.Search.Items, i => Assert.Equal(1, i.PaperPageNumber));
                    Assert.Equal(new[] { "Натуральные", "натуральными", "Натуральные" }, reader.Search.Items.Select(i => i.Word));
                    Assert.Contains("называют натуральными", reader.Search.Items[1].FullText);

                    // A row's tap goes to its page.
                    var page = 0;
                    AppRun.Resolve<IBookSearchService>().GotToPaperPage += (sender, number) => page = number;
                    Assert.True(host.Tap("2:называют натуральными"));
                    AppRun.Until(host, () => page == 1);
                }
            }
            finally
            {
                await server.DisposeAsync();
            }
        }

        [Fact]
        public async Task BookmarkMadeWhileTheServerIsDownIsSentWhenTheBookOpensAgain()
        {
            var (server, _, data) = await AppRun.StartServer();
            var port = Program.GetPort(server);
            using (var host = AppRun.Launch(data))
            {
                AppRun.SignIn(host, "code-101");
                var reader = OpenBook(host, "5001");
                await server.DisposeAsync();

                host.Invoke(() => reader.Bookmarks.AddCommand.Execute(null));
                host.Script("readingSystem.addBookmark('/6/4!/4/2');");
                var queue = AppRun.Resolve<IRepository>().BookmarkQueryRepository;
                AppRun.Until(host, () => queue.Count() == 1);
                // Deleted before the server has it: its create is dropped and no delete is queued.
                host.Invoke(() => reader.Bookmarks.DeleteCommand.Execute(reader.Bookmarks.Items[0]));
                AppRun.Until(host, () => queue.Count() == 0);
                host.Invoke(() => reader.Bookmarks.AddCommand.Execute(null));
                host.Script("readingSystem.addBookmark('/6/4!/4/2');");
                AppRun.Until(host, () => queue.Count() == 1);

                // The server is back; the queue for a book is replayed when the book is opened.
                server = await Program.StartAsync(port);
                var store = server.Services.GetRequiredService<Store>();
                host.Back();
                AppRun.Until(host, () => reader.Bookmarks == null);
                OpenBook(host, "5001");
                AppRun.Until(host, () => store.Bookmarks.TryGetValue("101", out var list) && list.Count == 1);
                AppRun.Until(host, () => queue.Count() == 0);
            }
            await server.DisposeAsync();
        }

        [Fact]
        public async Task BookmarkQueuedByOneUserIsNotSentForTheNextUser()
        {
            var (server, _, data) = await AppRun.StartServer();
            var port = Program.GetPort(server);
            using (var host = AppRun.Launch(data))
            {
                AppRun.SignIn(host, "code-101");
                var reader = OpenBook(host, "5001");
                await server.DisposeAsync();
                host.Invoke(() => reader.Bookmarks.AddCommand.Execute(null));
                host.Script("readingSystem.addBookmark('/6/4!/4/2');");
                AppRun.Until(host, () => AppRun.Resolve<IRepository>().BookmarkQueryRepository.Count() == 1);
            }

            // User 101 signs out on the next start, and user 102 signs in once the server is back.
            using (var host = AppRun.Launch(data))
            {
                host.Settle();
                host.Invoke(() => AppRun.Resolve<UserMenuPageViewModel>().GoToLogoutCommand.Execute(null));
                WebViewControl web = null;
                AppRun.Until(host, () => (web = AppRun.Find<WebViewControl>(host.CurrentPage).SingleOrDefault()) != null &&
                    ((web.Source as UrlWebViewSource)?.Url ?? "").Contains("state="));
                server = await Program.StartAsync(port);
                var store = server.Services.GetRequiredService<Store>();
                host.Settle();
                AppRun.Redirect(host, "code=code-102&state=" + Regex.Match(((UrlWebViewSource)web.Source).Url, "state=([^&]+)").Groups[1].Value);
                AppRun.BagSettled(host);
                Assert.False(store.Bookmarks.TryGetValue("102", out var sent) && sent.Count > 0);
                Assert.Equal(1, AppRun.Resolve<IRepository>().BookmarkQueryRepository.Count());
            }
            await server.DisposeAsync();
        }
    }
}
