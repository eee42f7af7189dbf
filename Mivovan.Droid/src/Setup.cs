/*
 * Builds the Android app's dependency container. The constructor points the shared Paths at the
 * app's private files folder. RegisterDependencies then adds the shared registrations, followed by
 * the Android implementations of the platform services. Each registration is a single instance.
 */
using Autofac;
using ICSharpCode.SharpZipLib.VirtualFileSystem;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.Interfaces;
using Mivovan.Core.Services.KeySource.Interfaces;
using Mivovan.Core.Services.Settings;
using Mivovan.Droid.Controls;
using Mivovan.Droid.Services;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views.Controls;

namespace Mivovan.Droid
{
    /// <summary>
    /// The shared registrations plus the Android implementations of the platform services.
    /// </summary>
    public class Setup : AppSetup
    {
        /// <summary>
        /// The settings file, the database and the books live in the app's private files folder.
        /// </summary>
        public Setup()
        {
            // The folder is read once and given to all three paths, so on Android the main and
            // alternate directories are the same folder.
            var filesFolder = Android.App.Application.Context.FilesDir.AbsolutePath;
            Paths.AppDirectoryPath = filesFolder;
            Paths.AlternateAppDirectoryPath = filesFolder;
            Paths.AlternateDataDirectoryPath = filesFolder;
        }

        protected override void RegisterDependencies(ContainerBuilder cb)
        {
            // The base registrations come first. In Autofac the last registration of a service is
            // the one resolved by default, so every service registered again below uses the
            // Android type.
            base.RegisterDependencies(cb);

            // SingleInstance gives one object per container, shared by every class that resolves
            // the service. State these services hold therefore lives for the whole app.
            cb.RegisterType<FileManagerDroid>().As<IFileManager>().SingleInstance();
            cb.RegisterType<Logger>().As<ILogger>().SingleInstance();
            cb.RegisterType<CryptoService>().As<ICryptoService>().SingleInstance();
            cb.RegisterType<ThreadService>().As<IThreadService>().SingleInstance();
            cb.RegisterType<NetworkConnectionDroid>().As<INetworkConnection>().SingleInstance();
            cb.RegisterType<OAuthService>().As<IOAuthService>().SingleInstance();
            cb.RegisterType<AnalyticsService>().As<IAnalytics>().SingleInstance();
            cb.RegisterType<AudioService>().As<IAudioService>().SingleInstance();
            cb.RegisterType<OrientationService>().As<IOrientationHandler>().SingleInstance();
            cb.RegisterType<ImageService>().As<IImageService>().SingleInstance();
            cb.RegisterType<MessageResponse>().As<IHttpMessageResponse>().SingleInstance();
            cb.RegisterType<AndroidContentProvider>().As<IAppContentProvider>().SingleInstance();
            cb.RegisterType<AndroidPlatrofmAppConst>().As<IPlatformAppConst>().SingleInstance();
            cb.RegisterType<CrossCachedImageViewResolver>().As<ICrossCachedImage>().SingleInstance();

            // These are the implementations defined in this project: version, storage folders,
            // links, resets, the zip file system and the agreement source.
            cb.RegisterType<AppVersion>().As<IAppVersion>().SingleInstance();
            cb.RegisterType<FileStorageConfig>().As<IFileStorageConfig>().SingleInstance();
            cb.RegisterType<ExternalLinkHandler>().As<IExternalLinkHandler>().SingleInstance();
            cb.RegisterType<ResetService>().As<IResetService>().SingleInstance();
            cb.RegisterType<VirtualFileSystemDroid>().As<IVirtualFileSystem>().SingleInstance();
            cb.RegisterType<AgreementSourceDroid>().As<IAgreementSource>().SingleInstance();

            // Registered after base, so it replaces the shared no-op manager.
            cb.RegisterType<LocalHttpServerDroid>().As<LocalHttpServer>().SingleInstance();
            // The manager gets the LocalHttpServerDroid registered above through its constructor.
            // Because both are single instances, every start and stop acts on that one server.
            cb.RegisterType<LocalServerManagerDroid>().As<ILocalServerManager>().SingleInstance();
        }
    }
}
