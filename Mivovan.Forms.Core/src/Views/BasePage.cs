/*
 * Generic base view that resolves its view-model of type T from the shared container when it is
 * constructed. It binds that view-model as its BindingContext and exposes it through ViewModel.
 */
namespace Mivovan.Forms.Core.Views
{
    using Autofac;
    using Mivovan.Forms.Core.DIContainer;
    using Mivovan.ViewModels.PageView;
    using Xamarin.Forms;

    /// <summary>
    /// Класс базовой реализации представления.
    /// </summary>
    /// <typeparam name="T">Класс вью-модели.</typeparam>
    public class BasePage<T> : ContentView
        where T : IContentPage
    {
        #region Private Fields

        /// <summary>
        /// Set once in the constructor and never replaced, so ViewModel and BindingContext start
        /// out as the same instance.
        /// </summary>
        private T _viewModel;

        #endregion Private Fields

        #region Public Constructors

        public BasePage()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                this._viewModel = AppContainer.Container.Resolve<T>();
            }

            // Set after the resolve, so bindings see the resolved view-model from the start.
            this.BindingContext = this._viewModel;
        }

        #endregion Public Constructors

        #region Public Properties

        public T ViewModel
        {
            get
            {
                return this._viewModel;
            }
        }

        #endregion Public Properties
    }
}
