/*
 * Builds the app's Autofac container: CreateContainer makes a fresh builder, lets the virtual
 * RegisterDependencies fill it, then builds it. Subclasses can override RegisterDependencies to
 * add registrations, and in Autofac the last registration for a service wins by default.
 */
using Autofac;
using Mivovan.DIContainer.CommonDependencies;
using Mivovan.ViewModels.Services;
using Mivovan.Core.Services;
using Mivovan.Forms.Core.Services;
using Xamarin.Essentials;

namespace Mivovan.Forms.Core.DIContainer
{
    public class AppSetup
    {
        public IContainer CreateContainer()
        {
            var builder = new ContainerBuilder();

            RegisterDependencies(builder);

            return builder.Build();
        }

        protected virtual void RegisterDependencies(ContainerBuilder cb)
        {
            CommonDependencies.Register(cb);

            cb.RegisterType<ViewResolveService>().As<IViewResolveService>();
        }
    }
}
