using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.DataBase;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.Droid;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Stubs.Android;
using Mivovan.Stubs.Server;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using SQLite;
using Xamarin.Forms;
using Xunit;

// Not "Mivovan.Tests.App": that namespace would hide the App class from the other test folders.
namespace Mivovan.Tests.AppRuns
{
    /// <summary>
    /// What the app tests share: the server stand-in on a free port, a fresh data folder whose
    /// settings.json points the app at it, the app started from MainActivity, and the user's steps.
    /// </summary>
    internal static class AppRun
    {
        public static async Task<(WebApplication server, Store store, string data)> StartServer()
        {
            var server = await Program.StartAsync(0);
            var files = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mivovan-app-" + Guid.NewGuid(), "files")).FullName;
            // The sample of stubs/Server/settings.json with the server's port, and the bag's search by
            // number shown (enable_ext_efu).
            File.WriteAllText(Path.Combine(files, "settings.json"), "{\"use_proxy\":true,\"proxy\":{\"adresss\":\"127.0.0.1\",\"port\":\"" +
                Program.GetPort(server) + "\"},\"debug_settings\":{\"use_api_url\":true,\"api_url\":\"http://media.test\",\"enable_ext_efu\":true}}");
            return (server, server.Services.GetRequiredService<Store>(), Path.GetDirectoryName(files));
        }

        /// <summary>
        /// Starts the app as a new process would find it. Core keeps the first database connection of
        /// the process (SQLiteRepositoryConnection), so the one the app opens for this data folder
        /// (SQLiteImplementation: files/LECTASQLite.db3) is put in place first, never leaving it null.
        /// </summary>
        public static AndroidHost Launch(string data)
        {
            var files = Directory.CreateDirectory(Path.Combine(data, "files")).FullName;
            SetConnection(new SQLiteConnection(Path.Combine(files, "LECTASQLite.db3"),
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.SharedCache, true));
            return AndroidHost.Launch<MainActivity>(data);
        }

        /// <summary>
        /// What ends with the app's process on Android but not here: work the app still has running
        /// (a bag reload, a download's status) goes on after a test. It gets an empty database of its
        /// own, with the app's tables, rather than the next test's.
        /// </summary>
        public static void EndProcess()
        {
            SetConnection(new SQLiteConnection(":memory:"));
            new UnitOfWorkRepository(null);
        }

        private static void SetConnection(SQLiteConnection connection) =>
            typeof(SQLiteRepositoryConnection).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, connection);

        public static T Resolve<T>() => AppContainer.Container.Resolve<T>();

        public static IEnumerable<T> Find<T>(Element element) => ((IElementController)element).LogicalChildren
            .SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(Find<T>(c)));

        /// <summary>
        /// Waits for what the user would see. Not WaitForIdle: once a page is left, its loading
        /// spinner (GifControl) keeps turning, so the app never goes idle.
        /// </summary>
        public static void Until(AndroidHost host, Func<bool> done) =>
            Assert.True(SpinWait.SpinUntil(() => host.Invoke(done), 15000));

        /// <summary>Taps the bag's sign-in prompt and gives the sign-in page's web view once it holds the authorize URL.</summary>
        public static WebViewControl OpenSignIn(AndroidHost host)
        {
            var login = Resolve<SchoolbagPageViewModel>().GoToLoginCommand;
            TapGestureRecognizer prompt = null;
            Until(host, () => (prompt = Find<View>(host.CurrentPage).SelectMany(v => v.GestureRecognizers.OfType<TapGestureRecognizer>())
                .FirstOrDefault(t => t.Command == login)) != null);
            host.Invoke(() => prompt.SendTapped(null));
            var authorize = Resolve<IAppConst>().UrlAuthorize;
            WebViewControl web = null;
            Until(host, () => (web = Find<WebViewControl>(host.CurrentPage).SingleOrDefault()) != null &&
                ((web.Source as UrlWebViewSource)?.Url ?? "").StartsWith(authorize + "?"));
            return web;
        }

        /// <summary>The redirect the sign-in page sends back to the app: a link its web view's client is asked about.</summary>
        public static void Redirect(AndroidHost host, string query) => host.Open("mivovan://oauth/?" + query);

        public static void SignIn(AndroidHost host, string code)
        {
            var web = OpenSignIn(host);
            Redirect(host, "code=" + code + "&state=" + Regex.Match(((UrlWebViewSource)web.Source).Url, "state=([^&]+)").Groups[1].Value);
            BagSettled(host);
        }

        /// <summary>
        /// The bag reloads on the sign-in and again when the sign-in page goes back to it: the user
        /// goes on once the page shows the user signed in and its loading spinner has been still a second.
        /// </summary>
        public static void BagSettled(AndroidHost host)
        {
            var bag = Resolve<SchoolbagPageViewModel>();
            var still = DateTime.Now;
            Until(host, () =>
            {
                if (bag.WaiterEnable || !bag.IsAutorized || !Books().Any())
                    still = DateTime.Now;
                return DateTime.Now - still > TimeSpan.FromSeconds(1);
            });
        }

        public static List<BookItemViewModel> Books() =>
            Resolve<SchoolbagPageViewModel>().SchoolBagItemsViewModel.SchoolBagItemViewModels.OfType<BookItemViewModel>().ToList();

        public static IEnumerable<string> Titles(Store store, string userId) =>
            store.Users.Single(u => u.Id == userId).Books.Select(id => store.Book(id).Title);
    }

    /// <summary>Sign-in through the provider's redirect and sign-out from the user menu, from the app's start.</summary>
    [Collection("App")]
    public class SignInTests : IDisposable
    {
        public void Dispose() => AppRun.EndProcess();

        [Fact]
        public async Task RedirectWithCodeSignsInAndSignOutClearsTheToken()
        {
            var (server, store, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                {
                    var auth = AppRun.Resolve<IAuthService>();
                    // The bag has shown: a page opened while another fades in leaves history out of step.
                    host.Settle();
                    var web = AppRun.OpenSignIn(host);
                    var state = Regex.Match(((UrlWebViewSource)web.Source).Url, "state=([^&]+)").Groups[1].Value;

                    // The user turned the provider down: the redirect carries no code.
                    AppRun.Redirect(host, "error=access_denied&state=" + state);
                    Assert.False(auth.IsAuthorize);
                    Assert.False(host.IsFinished);

                    // A code with a state the page did not ask for is not exchanged.
                    AppRun.Redirect(host, "code=code-102&state=forged");
                    host.Settle();
                    Assert.Null(auth.GetToken());

                    AppRun.Redirect(host, "code=code-101&state=" + state);
                    AppRun.BagSettled(host);
                    Assert.Equal("token-101", auth.GetToken().AcсessToken);
                    // The stored expiry keeps its date: a lifetime of a day ends a day later.
                    var token = new Token { UserId = "101", AcсessToken = "token-101", TokenType = auth.GetToken().TokenType, ExpiresIn = "86400" };
                    await AppRun.Resolve<IRepository>().SaveToken(token);
                    Assert.True(DateTime.Parse(token.ExpiresIn) > DateTime.Now.AddHours(23));
                    AppRun.Until(host, () => host.Screen().Contains("\"Анна\""));
                    Assert.Equal(AppRun.Titles(store, "101"), AppRun.Books().Select(b => b.Title));

                    host.Invoke(() => AppRun.Resolve<UserMenuPageViewModel>().GoToLogoutCommand.Execute(null));
                    AppRun.Until(host, () => !AppRun.Resolve<SchoolbagPageViewModel>().IsAutorized);
                    Assert.Null(auth.GetToken());
                    Assert.Empty(AppRun.Books());
                    // Back from the sign-in page that the sign-out opened: the bag's toolbar shows no name.
                    host.Settle();
                    host.Back();
                    host.Settle();
                    Assert.Contains("Авторизация / Регистрация", host.Screen());
                    Assert.DoesNotContain("\"Анна\"", host.Screen());
                }
            }
            finally
            {
                await server.DisposeAsync();
            }
        }

        [Fact]
        public async Task TokenTheServerRefusesSignsTheUserOutOnTheNextStart()
        {
            var (server, store, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                    AppRun.SignIn(host, "code-101");
                // Revoked on the server: the stored token is now unknown there.
                store.Users.Single(u => u.Id == "101").Token = "token-revoked";

                using (var host = AppRun.Launch(data))
                {
                    AppRun.Until(host, () => AppRun.Resolve<IAuthService>().GetToken() == null && !AppRun.Resolve<SchoolbagPageViewModel>().IsAutorized);
                    Assert.Empty(AppRun.Books());
                }
            }
            finally
            {
                await server.DisposeAsync();
            }
        }
    }

    /// <summary>The school bag after sign-in: the list, search by number and clear, and the kept list offline.</summary>
    [Collection("App")]
    public class SchoolBagTests : IDisposable
    {
        public void Dispose() => AppRun.EndProcess();

        /// <summary>A book item made as the bag's list makes one; only the weak reference returned points at it.</summary>
        private static WeakReference NewBookItem() => new WeakReference(new BookItemViewModel(AppRun.Resolve<ISchoolBagService>(),
            AppRun.Resolve<IDownloadService>(), AppRun.Resolve<IRepository>(), AppRun.Resolve<INetworkConnection>(),
            AppRun.Resolve<INavigationService>(), AppRun.Resolve<IEventBusManager>(), AppRun.Resolve<IAppSettings>()));

        [Fact]
        public async Task BagListsSearchesByNumberAndShowsKeptBooksWithTheServerStopped()
        {
            var (server, store, data) = await AppRun.StartServer();
            var titles = AppRun.Titles(store, "102").ToList();
            using (var host = AppRun.Launch(data))
            {
                AppRun.SignIn(host, "code-102");
                var books = AppRun.Books();
                Assert.Equal(titles, books.Select(b => b.Title));
                Assert.Equal("Данилов А. А.", books[0].Authors);
                Assert.All(books, b => Assert.Equal(BookStatus.NotReady, b.State));

                var bag = AppRun.Resolve<SchoolbagPageViewModel>();
                CrossEntry entry = null;
                AppRun.Until(host, () => (entry = AppRun.Find<CrossEntry>(host.CurrentPage).SingleOrDefault()) != null);
                host.Invoke(() => entry.Text = "120504");
                host.Invoke(() => AppRun.Find<FlatButton>(host.CurrentPage).First(f => f.Command == bag.SearchNumCommand).Command.Execute(null));
                AppRun.Until(host, () => AppRun.Books().Select(b => b.Title).SequenceEqual(new[] { "Биология. 7 класс" }));

                host.Invoke(() => AppRun.Find<FlatButton>(host.CurrentPage).First(f => f.Command == bag.SearchClearCommand).Command.Execute(null));
                AppRun.Until(host, () => AppRun.Books().Count == 3);

                // An item the list no longer holds is not kept alive by the download service.
                var left = NewBookItem();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.False(left.IsAlive);

                // A load from the server with the number keeps to the search too.
                var loads = new List<LoadSchoolBagItemsCallbackModel>();
                await AppRun.Resolve<ISchoolBagService>().LoadSchoolBagItems(loads.Add, true, "120504");
                Assert.True(loads.Last().fromServer);
                Assert.Equal(new[] { "Биология. 7 класс" }, loads.Last().SchoolBagItems.OfType<BookEntity>().Select(b => b.Title));
            }
            await server.DisposeAsync();

            using (var host = AppRun.Launch(data))
            {
                AppRun.Until(host, () => AppRun.Books().Count == 3);
                Assert.Equal(titles, AppRun.Books().Select(b => b.Title));
            }
        }
    }
}
