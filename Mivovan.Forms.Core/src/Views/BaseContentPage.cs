/*
 * Base view that ties a view's life cycle to its view-model. Navigating to it first runs the
 * view-model's OnNavigateTo and then the view's Init. Navigating away first runs Clear and then
 * the view-model's OnNavigateFrom. The view-model calls go through BindingContext as
 * BasePageViewModel and are skipped when it is null or another type. The logger is dropped on
 * Dispose, so every later use of it is null-conditional.
 */
namespace Mivovan.Forms.Core.Views
{
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using Autofac;
    using Mivovan.Core.Models.Extensions;
    using Mivovan.Core.Models.Interfaces;
    using Mivovan.Forms.Core.DIContainer;
    using Mivovan.Forms.Core.Views.Pages;
    using Mivovan.ViewModels;
    using Mivovan.ViewModels.PageViewModel;
    using Xamarin.Forms;

    public abstract class BaseContentPage : ContentView, IViewLifecicle, IDisposable
    {
        #region Protected Fields

        protected ILogger _logger;

        #endregion Protected Fields

        #region Private Fields

        private bool disposedValue;

        #endregion Private Fields

        #region Protected Constructors

        protected BaseContentPage()
        {
            // Requires AppContainer.Container to be set already.
            this._logger = AppContainer.Container.Resolve<ILogger>();
        }

        #endregion Protected Constructors

        #region Public Methods

        public void Dispose()
        {
            this.Dispose(true);
        }


        // Этот код добавлен для корректной реализации шаблона высвобождаемого класса.
        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first Dispose do nothing.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this._logger = null;
                }

                this.disposedValue = true;
            }
        }




        /// <summary>
        /// Each step has its own try, so a failing Clear is only logged at debug level and the
        /// view-model is still cleaned. No exception leaves this method.
        /// </summary>
        public async Task OnNavigateFrom()
        {
            try
            {
                await this.Clear(); // Очистка View
            }
            catch (Exception er)
            {
                this._logger?.Debug(er);
            }

            try
            {
                Task task = (this.BindingContext as BasePageViewModel)?.OnNavigateFrom();

                if (task != null)
                {
                    await task;
                }
            }
            catch (Exception er)
            {
                this._logger?.Error(er, " Ошибка очистки ViewModel");
            }
        }

        /// <summary>
        /// Unlike OnNavigateFrom, this method logs and rethrows every failure. A WebException is
        /// logged only at debug level. A failing view-model step stops Init from running.
        /// </summary>
        public async Task OnNavigateTo(object param)
        {
            try
            {
                Task taskToken = (this.BindingContext as BasePageViewModel)?.OnNavigateTo(param); ;

                if (taskToken != null)
                {
                    await taskToken;
                }
            }
            catch (WebException ex)
            {
                this._logger?.Debug(ex);
                throw;
            }
            catch (Exception ex)
            {
                this._logger?.Error(ex, "Ошибка навигации ViewModel");
                throw;
            }

            try
            {
                // Инициализируем View
                await this.Init();
            }
            catch (Exception er)
            {
                this._logger?.Error(er, "Ошибка инициализации View");
                throw;
            }
        }

        public virtual async Task Init()
        {
            await Task.Yield();
        }

        public virtual async Task Clear()
        {
            await Task.Yield();
        }

        /// <summary>
        /// Throws when BindingContext is null or not a BasePageViewModel, while the navigation
        /// methods skip those cases.
        /// </summary>
        public void SetToolbar(ToolbarViewModel toolbarViewModel)
        {
            ((BasePageViewModel)this.BindingContext).ToolbarViewModel = toolbarViewModel;
        }

        #endregion Public Methods
    }
}
