/*
 * Tests that the Forms App, built with a TestSetup that registers fakes for the platform services,
 * opens the settings page in the root page's modal view. The test replaces the device platform
 * services with one that also lists assemblies and makes a timer ticker. It then builds App, runs
 * the settings command and polls until the page shows the version from the fake IAppVersion.
 * TestSetup is also a registration source, answering any unregistered non-generic interface with a
 * fake that has no handlers. ElementExtensions walks logical children depth first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Forms.Core;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Forms.Core.Views.Pages;
using Mivovan.Core.Services.Settings;
using Mivovan.Tests.Core;
using Mivovan.ViewModels;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Mivovan.Tests.Forms
{
    /// <summary>
    /// The Forms app as its platform starts it, the platform's services answered by fakes: a view
    /// model navigated to is shown by the page named after it, in the root page.
    /// </summary>
    [Collection("App")]
    public class RootPageTests
    {
        /// <summary>Runs the animations' ticks on a timer, as a platform's ticker would.</summary>
        private class TimerTicker : Ticker
        {
            private Timer _timer;
            /// <summary>
            /// The first tick is immediate and then one comes every 16 ms, about sixty a second.
            /// </summary>
            protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 0, 16);
            /// <summary>
            /// Null-conditional, since the timer may never have been enabled.
            /// </summary>
            protected override void DisableTimer() => _timer?.Dispose();
        }

        /// <summary>The shared registrations, with a fake for every service the platform hands in.</summary>
        private class TestSetup : AppSetup, IRegistrationSource
        {
            private readonly string _folder;

            public TestSetup(string folder) => _folder = folder;

            public bool IsAdapterForIndividualComponents => false;

            protected override void RegisterDependencies(ContainerBuilder cb)
            {
                base.RegisterDependencies(cb);
                // Every main-thread action runs at once on the calling thread, and the caller is
                // always told it is on the UI thread.
                cb.RegisterInstance(Fake<IThreadService>.Create(("IsOnUIThread", _ => true),
                    ("InvokeOnMainThread", a => { ((Action)a[0])(); return null; })));
                cb.RegisterInstance(Fake<IFileStorageConfig>.Create(("get_SQLiteDatabaseFolder", _ => _folder)));
                // The version the test later expects to see on the settings page.
                cb.RegisterInstance(Fake<IAppVersion>.Create(("GetApplicationVersion", _ => "2.4.1")));
                // Lets this class supply fakes for interfaces that nothing else registers.
                cb.RegisterSource(this);
            }

            public IEnumerable<IComponentRegistration> RegistrationsFor(Service service,
                Func<Service, IEnumerable<ServiceRegistration>> registrationAccessor)
            {
                // Declines non-typed services, classes, generic interfaces and anything already
                // registered, so real registrations always win.
                if (!(service is IServiceWithType typed) || !typed.ServiceType.IsInterface ||
                    typed.ServiceType.IsGenericType || registrationAccessor(service).Any())
                    return Enumerable.Empty<IComponentRegistration>();
                // Calls Fake<T>.Create by reflection for the requested interface, with an empty
                // handler array.
                var fake = typeof(Fake<>).MakeGenericType(typed.ServiceType)
                    .GetMethod("Create", new[] { typeof((string, Func<object[], object>)[]) })
                    .Invoke(null, new object[] { new (string, Func<object[], object>)[0] });
                // Each resolve of that service returns this one fake instance.
                return new[] { RegistrationBuilder.ForDelegate(typed.ServiceType, (c, p) => fake).As(service).CreateRegistration() };
            }
        }

        [Fact]
        public void SettingsMenuItemShowsSettingsPageInModalWindow()
        {
            // Set after the shared minimal platform, which is put in only while none is set.
            PlatformServices.EnsureAndroid();
            // Replaces the minimal services, adding the assemblies Forms scans and a ticker that
            // actually ticks.
            Device.PlatformServices = Fake<IPlatformServices>.Create(("get_RuntimePlatform", _ => Device.Android),
                ("GetAssemblies", _ => AppDomain.CurrentDomain.GetAssemblies()), ("CreateTicker", _ => new TimerTicker()));
            // Clears the cached ticker, so the next one is made by CreateTicker from the services
            // just set.
            Ticker.SetDefault(null);
            // Forms' system resource lookups get an empty dictionary.
            DependencyService.RegisterSingleton(Fake<ISystemResourcesProvider>.Create(("GetSystemResources", _ => new ResourceDictionary())));
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mivovan-forms-" + Guid.NewGuid())).FullName;

            var app = new App(new TestSetup(folder));
            var root = Assert.IsType<RootPageView>(app.MainPage);
            ((RootViewModel)root.BindingContext).SettingsMenuItem.OpenCommand.Execute(null);

            var modal = root.FindByName<ModalView>("ModalView");
            // The page is shown from a continuation, and the view model fills it after that.
            Assert.True(SpinWait.SpinUntil(() => modal.ItemContent is SettingsPage page &&
                page.LogicalChildren().OfType<Label>().Any(l => l.Text == "Версия 2.4.1"), 5000));
            // The modal view must be shown, not only filled.
            Assert.True(modal.IsVisible);
            // The page must be bound to the settings view model the container hands out.
            Assert.Same(AppContainer.Container.Resolve<SettingsPageViewModel>(), modal.ItemContent.BindingContext);
            Assert.Equal("Настройки", modal.Title);
        }
    }

    internal static class ElementExtensions
    {
        /// <summary>
        /// Pre-order: each child comes before its own descendants, gathered recursively.
        /// </summary>
        public static IEnumerable<Element> LogicalChildren(this Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(c.LogicalChildren()));
    }
}
