/*
 * Tests starting the Android app through AppRun on a data folder. The first screen must be the
 * schoolbag page, bound to the container's view model, with the user signed out. A notice the test
 * server turns on must show exactly once, and Back on the first page must finish the app. Dispose
 * ends the app process after each test, and the "App" collection keeps these tests from running in
 * parallel with other tests in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Mivovan.Core.Services.Auth;
using Mivovan.Droid;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Services;
using Mivovan.Forms.Core.Views;
using Mivovan.Forms.Core.Views.Pages;
using Mivovan.Stubs.Android;
using Mivovan.Tests.AppRuns;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;
using Xunit;

namespace Mivovan.Tests.Droid
{
    /// <summary>
    /// The app started as Android starts it: MainActivity on a fresh data folder, with Mivovan.Droid's Setup.
    /// </summary>
    [Collection("App")]
    public class AppStartTests : IDisposable
    {
        public void Dispose() => AppRun.EndProcess();

        private static string NewDataFolder() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mivovan-droid-" + Guid.NewGuid())).FullName;

        /// <summary>The page shown in the root page once it is there (shown from a continuation of the start).</summary>
        private static View WaitForContent(AndroidHost host)
        {
            // The root page must already be current when this is called.
            var root = Assert.IsType<RootPageView>(host.CurrentPage);
            View page = null;
            // Reads the panel's content through host.Invoke, polling for up to ten seconds. If
            // time runs out it returns null, and the callers' type checks then fail.
            SpinWait.SpinUntil(() => (page = host.Invoke(() => root.FindByName<ContentView>("ContentPanel").Content)) != null, 10000);
            return page;
        }

        [Fact]
        public void StartShowsSchoolBagPageSignedOut()
        {
            using var host = AppRun.Launch(NewDataFolder());

            var page = Assert.IsType<SchoolbagPage>(WaitForContent(host));
            // The same instance shows the page is bound to the view model the container hands out.
            Assert.Same(AppContainer.Container.Resolve<SchoolbagPageViewModel>(), host.Invoke(() => page.BindingContext));
            Assert.False(AppContainer.Container.Resolve<IAuthService>().IsAuthorize);
            Assert.Null(host.Crash);
        }

        [Fact]
        public async Task NoticeTheServerTurnsOnShowsOnceOnStart()
        {
            var (server, store, data) = await AppRun.StartServer();
            // Single throws if the key is missing or appears twice in the fetched setup.
            store.Setup.Single(s => s.Key == "notify_enable").Value = "true";
            store.Setup.Single(s => s.Key == "notify_only_old_builds").Value = "false";
            // The setup list is kept for the process once fetched.
            UIHelper.SetupCollection = null;
            try
            {
                using var host = AppRun.Launch(data);
                var shown = 0;
                // Counts only navigations to the dialog view model.
                AppRun.Resolve<INavigationService>().OnNavigationChanged += (sender, page) => shown += page == typeof(DialogModalPageViewModel) ? 1 : 0;
                AppRun.Until(host, () => host.Screen().Contains("Сервис временно работает с ограничениями."));
                // Gives a second showing time to happen and be counted.
                Thread.Sleep(2000);
                Assert.Equal(1, shown);
            }
            finally
            {
                // Cleared again so later tests fetch the setup afresh.
                UIHelper.SetupCollection = null;
                await server.DisposeAsync();
            }
        }

        [Fact]
        public void BackOnFirstPageClosesApp()
        {
            using var host = AppRun.Launch(NewDataFolder());
            WaitForContent(host);

            host.Back();

            Assert.True(SpinWait.SpinUntil(() => host.IsFinished, 10000));
            Assert.Null(host.Crash);
        }
    }
}
