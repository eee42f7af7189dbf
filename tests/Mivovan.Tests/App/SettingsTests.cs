/*
 * Drives the app end to end through AndroidHost against the server stub: each test starts the
 * server, launches the app on the data folder that StartServer prepared, acts through taps or
 * bound commands, and checks the screen dump, view models and settings.json. SettingsTests holds
 * helpers for the modal window, the page content, the root view model and the settings file, which
 * DownloadDialogTests reuses. Each test calls StartServer before Launch, because Launch expects
 * the data folder with its settings.json already written. Both classes end each test through
 * AppRun.EndProcess.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.Forms.Core.Views;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Forms.Core.Views.Pages;
using Mivovan.Stubs.Android;
using Mivovan.ViewModels;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Mivovan.Tests.AppRuns
{
    /// <summary>
    /// The settings modal and what opens from it (the reset dialogs, the debug settings), the back
    /// button over a modal, and the navigation of the menu, the toolbar and the user menu.
    /// </summary>
    [Collection("App")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so EndProcess runs
        /// after every test, including failed ones.
        /// </summary>
        public void Dispose() => AppRun.EndProcess();

        /// <summary>
        /// The lookup runs through host.Invoke so the page is read on the app's UI thread; it finds
        /// the element named "ModalView" in the current page's name scope.
        /// </summary>
        internal static ModalView Modal(AndroidHost host) => host.Invoke(() => host.CurrentPage.FindByName<ModalView>("ModalView"));

        /// <summary>The page shown, once its navigation (fade-out, swap, fade-in) is over; else null.</summary>
        internal static View Content(AndroidHost host) => host.Invoke(() =>
        {
            var panel = host.CurrentPage.FindByName<ContentView>("ContentPanel");
            // While a navigation fades the panel, its opacity is below 1 and this returns null.
            // Callers' Until loops therefore keep waiting instead of reading a page that is still
            // being swapped.
            return panel.Opacity == 1 ? panel.Content : null;
        });

        /// <summary>
        /// The cast throws InvalidCastException if the current page is bound to anything other than
        /// a RootViewModel.
        /// </summary>
        internal static RootViewModel Root(AndroidHost host) => host.Invoke(() => (RootViewModel)host.CurrentPage.BindingContext);

        /// <summary>
        /// Only the first tap recognizer fires, with the view as the sender; First throws if the
        /// view has none.
        /// </summary>
        internal static void Tap(AndroidHost host, View view) =>
            host.Invoke(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        /// <summary>
        /// Find walks logical children recursively, so a label nested anywhere inside the button
        /// matches. The text must be equal, not contained, and the first matching button in tree
        /// order wins.
        /// </summary>
        private static FlatButton Button(View page, string text) =>
            AppRun.Find<FlatButton>(page).First(b => AppRun.Find<Label>(b).Any(l => l.Text == text));

        /// <summary>True once the modal window shows a page of type T (it fades in after its content is set).</summary>
        internal static bool Shows<T>(AndroidHost host) => host.Invoke(() =>
            Modal(host).IsVisible && Modal(host).Opacity == 1 && Modal(host).ItemContent is T);

        /// <summary>The settings modal from the left menu, once its view model has filled it.</summary>
        internal static SettingsPage OpenSettings(AndroidHost host)
        {
            // The menu item's command is executed directly instead of tapping the left panel, so
            // the panel does not need to be open.
            host.Invoke(() => Root(host).SettingsMenuItem.OpenCommand.Execute(null));
            AppRun.Until(host, () => Shows<SettingsPage>(host) &&
                AppRun.Find<Label>(Modal(host).ItemContent).Any(l => l.Text == "Версия 1.0.0"));
            return (SettingsPage)Modal(host).ItemContent;
        }

        /// <summary>The user menu's item bound to the command, in the part shown (signed in or not).</summary>
        private static FlatButton UserMenuItem(AndroidHost host, System.Windows.Input.ICommand command) =>
            AppRun.Find<FlatButton>(Modal(host).ItemContent).First(b => b.Command == command && ((VisualElement)b.Parent).IsVisible);

        /// <summary>
        /// The file is parsed again on each call, so every assertion sees what the app last wrote
        /// to disk rather than an earlier copy.
        /// </summary>
        internal static JObject SettingsFile(string data) => JObject.Parse(File.ReadAllText(Path.Combine(data, "files", "settings.json")));

        [Fact]
        public async Task SavedSettingIsInSettingsJsonAndReadBackAfterRestart()
        {
            var (server, _, data) = await AppRun.StartServer();
            // The page checks the proxy address as a URI, so it is given with its scheme; the reader
            // keeps its bookmarks in the same file.
            var settings = SettingsFile(data);
            settings["proxy"]["adresss"] = "http://127.0.0.1";
            // The assertion after the save expects this exact string back. The save must therefore
            // keep a key that the settings page does not edit.
            settings["bookmarks"] = "[{\"page\":3}]";
            File.WriteAllText(Path.Combine(data, "files", "settings.json"), settings.ToString());
            using (var host = AppRun.Launch(data))
            {
                var page = OpenSettings(host);
                // A finger on the third check box, as the launcher's tap gives it (through its touch effect).
                Assert.True(host.Tap("3:(touch)"));
                // ElementAt is zero-based, so index 2 is the third check box in logical-tree
                // order, the one the tap aimed at.
                Assert.True(host.Invoke(() => AppRun.Find<CrossCheckBox>(page).ElementAt(2).Checked));
                Tap(host, host.Invoke(() => Button(page, "Сохранить")));

                // The modal hides once the save has been handled; the file reads below wait for
                // this.
                AppRun.Until(host, () => !Modal(host).IsVisible);
                Assert.True((bool)SettingsFile(data)["auto_update_book"]);
                // use_proxy was already true in the file StartServer wrote, and it must survive
                // the save.
                Assert.True((bool)SettingsFile(data)["use_proxy"]);
                Assert.Equal("[{\"page\":3}]", (string)SettingsFile(data)["bookmarks"]);
            }
            // A second launch on the same data folder stands in for a restart: the box's state can
            // only come back from settings.json.
            using (var host = AppRun.Launch(data))
            {
                var page = OpenSettings(host);
                Assert.True(host.Invoke(() => AppRun.Find<CrossCheckBox>(page).ElementAt(2).Checked));
            }
            // The server stays up through both launches and is disposed only after them.
            await server.DisposeAsync();
        }

        [Fact]
        public async Task ResetOfCoversThroughItsDialogRemovesTheCovers()
        {
            var (server, _, data) = await AppRun.StartServer();
            using (var host = AppRun.Launch(data))
            {
                // A cover file is created so the reset has something to remove; the final check
                // requires the whole directory to be gone, not just the file.
                Directory.CreateDirectory(PathHelper.CoversStoragePath);
                File.WriteAllText(Path.Combine(PathHelper.CoversStoragePath, "15001"), "cover");
                OpenSettings(host);
                // The reset buttons show only on WPF; the command they are bound to is the same.
                host.Invoke(() => AppRun.Resolve<SettingsPageViewModel>().ResetBookCoversCommand.Execute(null));
                AppRun.Until(host, () => Shows<DialogModalPage>(host));
                Assert.Contains("сброс кэшированных в портфеле обложек", host.Screen());

                // OkButton is looked up by name in the dialog, which shows its confirm button
                // under that name.
                Tap(host, host.Invoke(() => Modal(host).ItemContent.FindByName<FlatButton>("OkButton")));

                AppRun.Until(host, () => !Modal(host).IsVisible);
                Assert.False(Directory.Exists(PathHelper.CoversStoragePath));
            }
            await server.DisposeAsync();
        }

        [Fact]
        public async Task AgreementPageShowsTheAgreementAssetFromItsAddress()
        {
            var (server, _, data) = await AppRun.StartServer();
            using (var host = AppRun.Launch(data))
            {
                var page = OpenSettings(host);
                Tap(host, host.Invoke(() => Button(page, "Пользовательское соглашение")));

                string url = null;
                AppRun.Until(host, () => Content(host) is AgreementViewerPage agreement &&
                    (url = (AppRun.Find<WebViewControl>(agreement).Single().Source as UrlWebViewSource)?.Url) != null);
                // The page must point its web view at the asset scheme rather than at the server
                // stub.
                Assert.StartsWith("file:///android_asset/", url);
                // The launcher's screen dump includes the web view's source address.
                Assert.Contains(url, host.Screen());
                // Android's web view serves such an address from the app's assets.
                using (var asset = new StreamReader(Android.App.Application.Context.Assets.Open(url.Substring("file:///android_asset/".Length))))
                    Assert.Contains("<h1>Пользовательское соглашение</h1>", asset.ReadToEnd());
            }
            await server.DisposeAsync();
        }

        [Fact]
        public async Task SupportReportThroughItsDialogZipsTheLogInTheExternalStorage()
        {
            var (server, _, data) = await AppRun.StartServer();
            using (var host = AppRun.Launch(data))
            {
                var page = OpenSettings(host);
                Tap(host, host.Invoke(() => Button(page, "Отправить отчёт в техподдержку")));
                AppRun.Until(host, () => Shows<DialogModalPage>(host));
                Tap(host, host.Invoke(() => Modal(host).ItemContent.FindByName<FlatButton>("OkButton")));
                AppRun.Until(host, () => !Modal(host).IsVisible);

                // Assert.Single fails unless exactly one zip lies in the data folder's sdcard
                // directory, and it returns that path.
                var zip = Assert.Single(Directory.GetFiles(Path.Combine(data, "sdcard"), "*.zip"));
                using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
                using (var log = new StreamReader(archive.Entries.Single().Open()))
                {
                    var text = log.ReadToEnd();
                    // The log must hold the analytics event from opening the bag, an Info line and
                    // the archive step's own message, so it covers the whole run.
                    Assert.Contains("I/AppMetrica: event open_schoolbag", text);
                    Assert.Contains("I/Info: ", text);
                    Assert.Contains("Запущена процедура формирования архива с логами", text);
                }
            }
            await server.DisposeAsync();
        }

        [Fact]
        public async Task BackClosesTheOpenModalBeforeItClosesTheApp()
        {
            var (server, _, data) = await AppRun.StartServer();
            using (var host = AppRun.Launch(data))
            {
                OpenSettings(host);

                // The first Back is consumed by the modal: it closes and the activity stays alive.
                host.Back();
                AppRun.Until(host, () => !Modal(host).IsVisible);
                Assert.False(host.IsFinished);

                host.Back();
                // The second Back finishes the activity. The wait allows up to 10 seconds, and
                // Crash must stay null, so the exit happened without an error.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => host.IsFinished, 10000));
                Assert.Null(host.Crash);
            }
            await server.DisposeAsync();
        }

        [Fact]
        public async Task SixthTapOnTheVersionOpensDebugSettingsWhoseSavedUrlIsTheBaseUrl()
        {
            var (server, _, data) = await AppRun.StartServer();
            using (var host = AppRun.Launch(data))
            {
                var page = OpenSettings(host);
                var version = host.Invoke(() => AppRun.Find<Label>(page).Single(l => l.Text == "Версия 1.0.0"));
                // Five taps (i from 0 to 4) must leave the settings page in place; only the sixth
                // switches the modal to debug settings.
                for (var i = 0; i < 5; i++)
                    Tap(host, version);
                Assert.IsType<SettingsPage>(host.Invoke(() => Modal(host).ItemContent));
                Tap(host, version);
                AppRun.Until(host, () => Shows<DebugSettingsPage>(host));

                var debug = Modal(host).ItemContent;
                // Choosing Dev and then saving is expected to make the test URL the base URL and
                // to write it as api_url in the file.
                Tap(host, host.Invoke(() => Button(debug, "Dev")));
                Tap(host, host.Invoke(() => debug.FindByName<FlatButton>("SaveButton")));

                AppRun.Until(host, () => !Modal(host).IsVisible);
                var appConst = AppRun.Resolve<IAppConst>();
                Assert.Equal(appConst.TestUrl, appConst.BaseUrl);
                Assert.Equal(appConst.TestUrl, (string)SettingsFile(data)["debug_settings"]["api_url"]);
            }
            await server.DisposeAsync();
        }

        [Fact]
        public async Task MenuToolbarAndUserMenuNavigate()
        {
            var (server, _, data) = await AppRun.StartServer();
            using (var host = AppRun.Launch(data))
            {
                // Signed in, the menu shows help and the user menu shows the profile.
                AppRun.SignIn(host, "code-101");
                // The toolbar grid is found by name; its first FlatButton in tree order is the
                // navigation button, and its only SwitchButton shows the user's name.
                var toolbar = host.Invoke(() => host.CurrentPage.FindByName<Grid>("toolbarView"));
                var navigation = host.Invoke(() => AppRun.Find<FlatButton>(toolbar).First());
                var user = host.Invoke(() => AppRun.Find<SwitchButton>(toolbar).Single());

                // On the bag (its toolbar set up: the user's name shown) the toolbar's button opens the
                // menu; on help it goes back.
                AppRun.Until(host, () => Content(host) is SchoolbagPage && user.IsVisible);
                // On the bag this button opens the left panel; the wait checks the panel's IsOpen
                // rather than a screen text.
                Tap(host, navigation);
                AppRun.Until(host, () => host.CurrentPage.FindByName<NavigationMenuPanelView>("LeftPanel").IsOpen);
                host.Invoke(() => Root(host).HelpMenuItem.OpenCommand.Execute(null));
                AppRun.Until(host, () => Content(host) is HelpPage && Root(host).ToolbarViewModel.Title == "Помощь");
                // On the help page the same button goes back, so the next wait expects the bag
                // again.
                Tap(host, navigation);

                // The user's name in the toolbar (shown on the bag) opens the user menu: its items open
                // the profile, and settings, whose agreement link opens the agreement.
                AppRun.Until(host, () => Content(host) is SchoolbagPage && user.IsVisible);
                // The name comes from user 101's profile after signing in with code-101.
                Assert.Equal("Анна", host.Invoke(() => AppRun.Find<Label>(user).Single().Text));
                Tap(host, user);
                AppRun.Until(host, () => Shows<UserMenuPage>(host));
                Tap(host, host.Invoke(() => UserMenuItem(host, AppRun.Resolve<UserMenuPageViewModel>().GoToProfileCommand)));
                // The profile page shows no user switch in the toolbar, and the modal has closed.
                AppRun.Until(host, () => Content(host) is ProfilePage && !Modal(host).IsVisible && !user.IsVisible);
                // From the profile the navigation button leads back to the bag.
                Tap(host, navigation);

                AppRun.Until(host, () => Content(host) is SchoolbagPage && user.IsVisible);
                Tap(host, user);
                AppRun.Until(host, () => Shows<UserMenuPage>(host));
                Tap(host, host.Invoke(() => UserMenuItem(host, AppRun.Resolve<UserMenuPageViewModel>().GoToSettingsCommand)));
                AppRun.Until(host, () => Shows<SettingsPage>(host));
                Tap(host, host.Invoke(() => Button(Modal(host).ItemContent, "Пользовательское соглашение")));
                // The agreement opens in the main content panel, and the settings modal closes
                // with it.
                AppRun.Until(host, () => Content(host) is AgreementViewerPage && !Modal(host).IsVisible);
            }
            await server.DisposeAsync();
        }
    }

    /// <summary>The school bag's download-all dialog and the Wi-Fi-only dialog, signed in against the server.</summary>
    [Collection("App")]
    public class DownloadDialogTests : IDisposable
    {
        /// <summary>
        /// As in the other classes, each test ends with EndProcess so app work that is still
        /// running leaves the next test's database alone.
        /// </summary>
        public void Dispose() => AppRun.EndProcess();

        [Fact]
        public async Task DownloadAllThroughItsDialogDownloadsTheBag()
        {
            var (server, _, data) = await AppRun.StartServer();
            using (var host = AppRun.Launch(data))
            {
                AppRun.SignIn(host, "code-101");
                // The button is hidden in the bag's XAML; the command it is bound to is the same.
                host.Invoke(() => AppRun.Resolve<SchoolbagPageViewModel>().DownloadAllCommand.Execute(null));
                AppRun.Until(host, () => SettingsTests.Shows<DialogModalPage>(host));
                // The dialog's text carries the number of books about to be downloaded.
                Assert.Contains("Сейчас начнется загрузка 3 учебника", host.Screen());

                SettingsTests.Tap(host, host.Invoke(() => SettingsTests.Modal(host).ItemContent.FindByName<FlatButton>("OkButton")));

                // The download ends when the dialog has closed and every book item in the list
                // reports ReadyForOpen.
                AppRun.Until(host, () => !SettingsTests.Modal(host).IsVisible && AppRun.Books().All(b => b.State == BookStatus.ReadyForOpen));
            }
            await server.DisposeAsync();
        }

        [Fact]
        public async Task AllowingMobileTrafficTurnsWiFiOnlyOffAndDownloadsTheBag()
        {
            var (server, _, data) = await AppRun.StartServer();
            using (var host = AppRun.Launch(data))
            {
                AppRun.SignIn(host, "code-101");
                // What the download-all dialog opens off Wi-Fi (the stand-in device is always on Wi-Fi).
                host.Invoke(() => AppRun.Resolve<INavigationService>().NavigateModal<WiFiOnlyModalPageViewModel>());
                AppRun.Until(host, () => SettingsTests.Shows<WiFiOnlyModalPage>(host));

                // The button is matched by its bound command rather than its text, so a change to
                // its label does not break the lookup.
                SettingsTests.Tap(host, host.Invoke(() => AppRun.Find<FlatButton>(SettingsTests.Modal(host).ItemContent)
                    .First(b => b.Command == AppRun.Resolve<WiFiOnlyModalPageViewModel>().AllowUseMobileTraffic)));

                AppRun.Until(host, () => !SettingsTests.Modal(host).IsVisible && AppRun.Books().All(b => b.State == BookStatus.ReadyForOpen));
                // Allowing mobile traffic must also write use_wifi_only as false in settings.json,
                // not only start the downloads.
                Assert.False((bool)SettingsTests.SettingsFile(data)["use_wifi_only"]);
            }
            await server.DisposeAsync();
        }
    }
}
