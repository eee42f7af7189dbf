/*
 * Builds the application: registers the global styles, creates the Autofac container kept in the
 * static AppContainer, opens the SQLite repository connection and shows the root page. The school
 * bag service is initialised later, when the app starts.
 */
namespace Mivovan.Forms.Core
{
    using Autofac;
    using Mivovan.Core.Models.Extensions;
    using Mivovan.Core.Services;
    using Mivovan.Core.Services.DataBase;
    using Mivovan.Core.Services.SchoolBagService;
    using Mivovan.Forms.Core.DIContainer;
    using Mivovan.Forms.Core.Resources.StyleResources;
    using Mivovan.Forms.Core.Views;
    using Xamarin.Forms;

    public class App : Application
    {
        public App(AppSetup setup)
        {
            this.Resources = new ResourceDictionary();
            AppStyle.GetGlobalStyles().ForEach(this.Resources.Add);
            // Must be set before anything resolves from it, including the database setup just
            // below.
            AppContainer.Container = setup.CreateContainer();
            SQLiteRepositoryConnection.Init(AppContainer.Container.Resolve<ISQLite>().GetConnection());

            this.MainPage = new RootPageView();
        }

        protected override void OnStart()
        {
            AppContainer.Container.Resolve<ISchoolBagService>().Init();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
