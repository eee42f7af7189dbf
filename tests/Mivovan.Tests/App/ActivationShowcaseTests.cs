/*
 * Each test starts its own stub server and launches the app on its data, then drives the screens
 * by running view model commands and taps on the host's UI thread through host.Invoke.
 * AppRun.Until polls until the awaited state appears, and the assertions then check both the
 * server's Store and the books the app shows. The server is disposed in finally, and Dispose ends
 * the app process. Tests in the "App" collection do not run in parallel with each other.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mivovan.Core.Models.DataBaseEntity;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Forms.Core.Views.Pages;
using Mivovan.ViewModels;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;
using Xunit;

namespace Mivovan.Tests.AppRuns
{
    /// <summary>Activating a code, adding a showcase book with a certificate, and the demo shelf, from the app's start.</summary>
    [Collection("App")]
    public class ActivationShowcaseTests : IDisposable
    {
        /// <summary>Leaves no signed-in database connection behind for tests that start the app without AppRun.</summary>
        public void Dispose() => AppRun.EndProcess();

        /// <summary>
        /// Fires the first tap recognizer on the view, the way a finger tap would; First throws if
        /// the view has none.
        /// </summary>
        private static void Tap(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);

        /// <summary>Opens the menu's activation item, types the code and taps the confirm button.</summary>
        private static void Activate(Stubs.Android.AndroidHost host, string code)
        {
            // The command only starts navigation, so the page is polled for until it appears on
            // the current screen.
            host.Invoke(() => AppRun.Resolve<RootViewModel>().ActivateCodeMenuItem.OpenCommand.Execute(null));
            ActivationPage page = null;
            AppRun.Until(host, () => (page = AppRun.Find<ActivationPage>(host.CurrentPage).SingleOrDefault()) != null);
            // Single makes the test fail if the page has more than one entry or none.
            host.Invoke(() => AppRun.Find<CrossEntry>(page).Single().Text = code);
            host.Invoke(() => Tap(AppRun.Find<FlatButton>(page).First()));
        }

        [Fact]
        public async Task ActivatedCodeAddsItsBookToTheBag()
        {
            var (server, store, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                {
                    AppRun.SignIn(host, "code-101");

                    // The spaces and lower case are there on purpose: Store.Activate trims the
                    // code and compares it ignoring case, so this matches ACT-5004-2026.
                    Activate(host, " act-5004-2026 ");

                    // The bag reloads on the message sent before the success is set: both are waited for.
                    AppRun.Until(host, () => AppRun.Books().Count == 4 && host.Screen().Contains("\"Код успешно активирован!\""));
                    // UsedBy holds the id of the activating user, which shows the server activated
                    // the code for user 101.
                    Assert.Equal("101", store.Codes.Single(c => c.Code == "ACT-5004-2026").UsedBy);
                    // Assert.Equal compares sequences in order, so the bag must list the store's
                    // titles for user 101 in the same order.
                    Assert.Equal(AppRun.Titles(store, "101"), AppRun.Books().Select(b => b.Title));
                    Assert.Contains("Биология. 7 класс", AppRun.Books().Select(b => b.Title));
                    Assert.Contains("\"Код успешно активирован!\"", host.Screen());
                }
            }
            finally
            {
                // Runs in finally, so the server stops even when an assertion throws.
                await server.DisposeAsync();
            }
        }

        [Fact]
        public async Task UsedCodeShowsTheReasonTheServerGaveAndChangesNothing()
        {
            var (server, store, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                {
                    AppRun.SignIn(host, "code-101");

                    // This code already has UsedBy set in the data, so Store.Activate returns
                    // "already_activated_by" before granting any book.
                    Activate(host, "ACT-5001-USED");

                    var activation = AppRun.Resolve<ActivationPageViewModel>();
                    // Waiting for ActionWaiting to clear as well means the request has finished
                    // before the checks run.
                    AppRun.Until(host, () => activation.IsErrorVisible && !activation.ActionWaiting);
                    // The text the app makes from the reply's "already_activated_by".
                    Assert.Equal("Этот код уже активирован. ", activation.MistakeText);
                    Assert.False(activation.IsSuccess);
                    // The bag on the server still holds exactly the three starting books, so
                    // nothing was granted.
                    Assert.Equal(new[] { "5001", "5002", "5003" }, store.Users.Single(u => u.Id == "101").Books);
                    Assert.Equal(3, AppRun.Books().Count);
                }
            }
            finally
            {
                await server.DisposeAsync();
            }
        }

        [Fact]
        public async Task ShowcaseBookAddedWithTheLastCertificateGoesToTheBagAndClosesTheShowcase()
        {
            var (server, store, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                {
                    AppRun.SignIn(host, "code-101");
                    var bag = AppRun.Resolve<SchoolbagPageViewModel>();
                    FlatButton choose = null;
                    // The lambda assigns choose while polling, so choose is set once the condition
                    // holds; the button is picked by its command instead of its position.
                    AppRun.Until(host, () => bag.CertificatesVisibility &&
                        (choose = AppRun.Find<FlatButton>(host.CurrentPage).FirstOrDefault(f => f.Command == bag.GoShowcaseCommand)) != null);
                    host.Invoke(() => Tap(choose));

                    var showcase = AppRun.Resolve<ShowcasePageViewModel>();
                    AppRun.Until(host, () => showcase.CatalogItems.Count == 3 && showcase.CertCount == 1);
                    Assert.Contains("\"Доступно: 1 учебник\"", host.Screen());
                    var items = host.Invoke(() => showcase.CatalogItems.Cast<CatalogsItemViewModel>().ToList());
                    // The first item is already in the bag, and the other two can still be taken
                    // with the certificate.
                    Assert.Equal(new[] { ShowcaseState.Got, ShowcaseState.Availible, ShowcaseState.Availible },
                        items.Select(i => i.CatalogsEntity.CatalogState));

                    // The book is chosen by its Nomenklatura because the list order alone does not
                    // identify it.
                    host.Invoke(() => items.Single(i => i.Nomenklatura == "120506").GetCommand.Execute(null));
                    ShowcaseProductPage product = null;
                    AppRun.Until(host, () => (product = AppRun.Find<ShowcaseProductPage>(host.CurrentPage).SingleOrDefault()) != null);
                    // The product page has one button, and tapping it spends the certificate
                    // through Store.UseCertificate.
                    host.Invoke(() => Tap(AppRun.Find<FlatButton>(product).Single()));

                    // No certificate left: the showcase closes and the bag, shown again, has the book.
                    AppRun.Until(host, () => AppRun.Books().Count == 4);
                    // UseCertificate lowered the single certificate to zero before granting the
                    // book.
                    Assert.Equal(0, store.Users.Single(u => u.Id == "101").Certificates);
                    Assert.Contains("Литература. 6 класс. Хрестоматия", AppRun.Books().Select(b => b.Title));
                    Assert.Empty(AppRun.Find<ShowcasePage>(host.CurrentPage));
                    Assert.False(host.Invoke(() => host.CurrentPage.FindByName<ModalView>("ModalView").IsVisible));
                }
            }
            finally
            {
                await server.DisposeAsync();
            }
        }

        [Fact]
        public async Task DemoMenuItemShowsTheDemoBooksSignedOut()
        {
            var (server, store, data) = await AppRun.StartServer();
            try
            {
                using (var host = AppRun.Launch(data))
                {
                    // No sign-in happens here: Store.CanRead lets anyone read a demo book, so the
                    // shelf fills while signed out.
                    host.Invoke(() => AppRun.Resolve<RootViewModel>().DemoMenuItem.OpenCommand.Execute(null));

                    var demo = AppRun.Resolve<DemoPageViewModel>();
                    // The title is set after the list is filled.
                    AppRun.Until(host, () => demo.DemoItemsViewModel.DemoItemViewModels.Count == 2 && host.Screen().Contains("\"Учебники (2)\""));
                    // Both lists must hold the same titles in the same order, which is the order
                    // of the store's demo books.
                    Assert.Equal(store.Books.Where(b => b.Demo).Select(b => b.Title),
                        demo.DemoItemsViewModel.DemoItemViewModels.OfType<BookItemViewModel>().Select(b => b.Title));
                    Assert.Contains("\"Учебники (2)\"", host.Screen());
                }
            }
            finally
            {
                await server.DisposeAsync();
            }
        }
    }
}
