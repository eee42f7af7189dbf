/*
 * Static service locator over an Autofac container: each page view model property calls
 * Container.Resolve on every read. Container must be assigned before any property is read, for
 * example with the result of AppSetup.CreateContainer, or there is no container to resolve from.
 * Whether repeated reads return one shared instance or a new one depends on the lifetime each type
 * was registered with. Reading a type that was never registered makes Autofac throw.
 */
using Autofac;
using Mivovan.ViewModels;
using Mivovan.ViewModels.PageViewModel;

namespace Mivovan.Forms.Core.DIContainer
{
    public class AppContainer
    {
        /// <summary>
        /// Any code can set this, and replacing it changes which container every property below
        /// resolves from.
        /// </summary>
        public static IContainer Container { get; set; }

        public static AuthPageViewModel AuthPageViewModel => Container.Resolve<AuthPageViewModel>();

        public static SettingsPageViewModel SettingsPageViewModel => Container.Resolve<SettingsPageViewModel>();
        public static DebugSettingsPageViewModel DebugSettingsPageViewModel => Container.Resolve<DebugSettingsPageViewModel>();

        public static UserMenuPageViewModel UserMenuPageViewModel => Container.Resolve<UserMenuPageViewModel>();

        public static ContextMenuPageViewModel ContextMenuPageViewModel => Container.Resolve<ContextMenuPageViewModel>();

        public static WiFiOnlyModalPageViewModel WiFiOnlyModalPageViewModel => Container.Resolve<WiFiOnlyModalPageViewModel>();

        public static AgreementViewerPageViewModel AgreementViewerPageViewModel => Container.Resolve<AgreementViewerPageViewModel>();

        public static RootViewModel RootViewModel => Container.Resolve<RootViewModel>();

        public static BookInfoPageViewModel BookInfoPageViewModel => Container.Resolve<BookInfoPageViewModel>();

        public static ActivationPageViewModel ActivationPageViewModel => Container.Resolve<ActivationPageViewModel>();

        public static BookSearchPageViewModel BookSearchPageViewModel => Container.Resolve<BookSearchPageViewModel>();

        public static ShowcasePageViewModel ShowcasePageViewModel => Container.Resolve<ShowcasePageViewModel>();

        public static ShowcaseProductPageViewModel ShowcaseProductPageViewModel => Container.Resolve<ShowcaseProductPageViewModel>();

        public static NotificationPageViewModel NotificationPageViewModel => Container.Resolve<NotificationPageViewModel>();

        public static ProfilePageViewModel ProfilePageViewModel => Container.Resolve<ProfilePageViewModel>();

        public static DialogModalPageViewModel DialogModalPageViewModel => Container.Resolve<DialogModalPageViewModel>();

        public static BookCardPageViewModel BookCardPageViewModel => Container.Resolve<BookCardPageViewModel>();
    }
}
