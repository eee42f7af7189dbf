/*
 * Builds the application's Autofac registrations, mapping each service interface to the class that
 * implements it so the container can build constructor dependencies on request. The caller passes
 * in a ContainerBuilder, calls Register, and then builds the container; resolving happens only
 * after that, so the order of registrations here does not decide which dependency is built first.
 * Most entries are singletons: services, factories, and page view models. The item view models are
 * the exception and get a new instance each time they are resolved.
 */
using Autofac;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.ActionCode;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Bookmarks;
using Mivovan.Core.Services.Container;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.Core.Services.Content;
using Mivovan.Core.Services.DataBase;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.HttpService;
using Mivovan.Core.Services.HttpService.Interfaces;
using Mivovan.Core.Services.Notes;
using Mivovan.Core.Services.PaymentService;
using Mivovan.Core.Services.Reader;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.Core.Services.Settings;
using Mivovan.DataProvider.AdHoc;
using Mivovan.ViewModels;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;
 
namespace Mivovan.DIContainer.CommonDependencies
{
    /// <summary>
    /// Has no state of its own; its only member is the static Register method.
    /// </summary>
    public class CommonDependencies
    {

       /// <summary>
       /// Adds registrations to the given builder and builds nothing itself. Each interface here is
       /// mapped once, so no registration hides another. Calling Register twice on one builder adds
       /// every mapping again, and in Autofac the later duplicate is the one resolved.
       /// </summary>
       public static void Register(ContainerBuilder cb)
       {
        
            // SingleInstance makes Autofac create one RequestManager the first time
            // IRequestManager is resolved. Every later consumer then shares that same object,
            // along with any state it holds, for the life of the container.
            cb.RegisterType<RequestManager>().As<IRequestManager>().SingleInstance();
         
            cb.RegisterType<NetworkService>().As<INetworkService>().SingleInstance();
          
            cb.RegisterType<AuthService>().As<IAuthService>().SingleInstance();
       
            cb.RegisterType<HttpRequestWorker>().As<IRequestWorker>().SingleInstance();
          
            cb.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            
            cb.RegisterType<ShopService>().As<IShopService>().SingleInstance();

            cb.RegisterType<PaymentService>().As<IPaymentService>().SingleInstance();
            
            cb.RegisterType<UnitOfWorkRepository>().As<IRepository>().SingleInstance();
           
            cb.RegisterType<HttpResponseProvider>().As<IHttpResponseProvider>().SingleInstance();

            cb.RegisterType<SqLiteImplementation>().As<ISQLite>().SingleInstance();

            cb.RegisterType<EventBusManager>().As<IEventBusManager>().SingleInstance();

            cb.RegisterType<AppSettings>().As<IAppSettings>().SingleInstance();

            cb.RegisterType<HttpClientHandlerProvider>().As<IHttpClientHandlerProvider>().SingleInstance();

            cb.RegisterType<DownloadService>().As<IDownloadService>().SingleInstance();

            cb.RegisterType<SchoolBagService>().As<ISchoolBagService>().SingleInstance();

       
          
            cb.RegisterType<ActivationCodeService>().As<IActivationCodeService>().SingleInstance();

            cb.RegisterType<AppConst>().As<IAppConst>().SingleInstance();

            /*VM*/
            cb.RegisterType<SchoolBagItemsViewModel>().As<ISchoolBagItemsViewModel>();
         
            // These item view models have no lifetime call, so Autofac's default applies and each
            // resolve returns a fresh instance. A singleton that takes one in its constructor
            // still keeps the single instance it received when it was created.
            cb.RegisterType<DemoItemsViewModel>().As<IDemoItemsViewModel>();
         
            cb.RegisterType<ShopItemsViewModel>().As<IShopItemsViewModel>();

            /*FACTORYS*/
            cb.RegisterType<FileDataProvider>().As<IDataProvider>().SingleInstance();
            // ContainerManager and ContentFactory are singletons, so whatever they cache is shared
            // by every page.
            cb.RegisterType<ContainerFactory>().As<IContainerFactory>().SingleInstance();
            cb.RegisterType<ContainerManager>().As<IContainerManager>().SingleInstance();
            cb.RegisterType<ContentFactory>().As<IContentFactory>().SingleInstance();


            // ReaderCore is one shared instance, so all reader pages see the same reader state.
            cb.RegisterType<ReaderCore>().As<IReaderCore>().SingleInstance();

            cb.RegisterType<LocalServerManager>().As<ILocalServerManager>().SingleInstance();

            // The sync services and the bookmark and notes services are separate registrations. A
            // class needing both kinds must ask for each interface.
            cb.RegisterType<BookmarkSyncService>().As<IBookmarkSyncService>().SingleInstance();
            cb.RegisterType<NoteSyncService>().As<INoteSyncService>().SingleInstance();
            cb.RegisterType<BookmarksService>().As<IBookmarkService>().SingleInstance();
            cb.RegisterType<NotesService>().As<INotesService>().SingleInstance();

            cb.RegisterType<BookSearchService>().As<IBookSearchService>().SingleInstance();
                                 
            // Registered with no As call, so RootViewModel is resolvable only by its concrete
            // type, not by any interface it implements.
            cb.RegisterType<RootViewModel>().SingleInstance();

            // Page view models are singletons resolved by concrete type. Returning to a page
            // therefore gives back the same instance with the state it had, instead of building a
            // new one.
            cb.RegisterType<DemoPageViewModel>().SingleInstance();
            cb.RegisterType<BookSearchPageViewModel>().SingleInstance();
            cb.RegisterType<SchoolbagPageViewModel>().SingleInstance();
            cb.RegisterType<AuthPageViewModel>().SingleInstance();
            cb.RegisterType<ContextMenuPageViewModel>().SingleInstance();
            cb.RegisterType<ReaderPageViewModel>().SingleInstance();
            cb.RegisterType<HelpPageViewModel>().SingleInstance();

            cb.RegisterType<BookInfoPageViewModel>().SingleInstance();
            cb.RegisterType<BookCardPageViewModel>().SingleInstance();
            cb.RegisterType<SettingsPageViewModel>().SingleInstance();
            cb.RegisterType<DebugSettingsPageViewModel>().SingleInstance();
            cb.RegisterType<NotificationPageViewModel>().SingleInstance();
            cb.RegisterType<UserMenuPageViewModel>().SingleInstance();
            cb.RegisterType<AgreementViewerPageViewModel>().SingleInstance();
            cb.RegisterType<InteractivePageViewModel>().SingleInstance();
            cb.RegisterType<ActivationPageViewModel>().SingleInstance();
            cb.RegisterType<WiFiOnlyModalPageViewModel>().SingleInstance();
            cb.RegisterType<ShopPageViewModel>().SingleInstance();
            cb.RegisterType<ShowcasePageViewModel>().SingleInstance();
            cb.RegisterType<ShowcaseProductPageViewModel>().SingleInstance();
            cb.RegisterType<PaymentWebPageViewModel>().SingleInstance();
            cb.RegisterType<ProfilePageViewModel>().SingleInstance();
            cb.RegisterType<DialogModalPageViewModel>().SingleInstance();

        }
    }
}
