/*
 * Maps a page view model type to a page type, creates a fresh page, and binds it to a view model
 * instance resolved from the app's Autofac container. The page type comes from _dic when the view
 * model type is registered there, otherwise from a naming rule over the Views.Pages namespace.
 * Each resolved page is kept in _cachedPages. Before a new page is built, any earlier cached page
 * of the same type is torn down and dropped, so the list holds at most one page per page type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mivovan.Core.Models.Extensions;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views;
using Autofac;
using Mivovan.ViewModels.PageViewModel;

namespace Mivovan.Forms.Core.Services
{
    public class ViewResolver
    {
        private List<BaseContentPage> _cachedPages = new List<BaseContentPage>();

        private Lazy<Dictionary<Type, Type>> _dic = new Lazy<Dictionary<Type, Type>>(() => new Dictionary<Type, Type>());

		private static void Add<TViewModel, TView>(Dictionary<Type, Type> dic)
			where TViewModel : BasePageViewModel
			where TView : BaseContentPage
            => dic.Add(typeof(TViewModel), typeof(TView));

        public BaseContentPage Resolve<T>() where T : BasePageViewModel => ResolveByType(typeof(T));

        public BaseContentPage ResolveType(Type contentViewModelType) => ResolveByType(contentViewModelType);

        BaseContentPage ResolveByType(Type contentViewModelType)
        {
            var type = _dic.Value.ContainsKey(contentViewModelType) ? _dic.Value[contentViewModelType] : CreatePageView(contentViewModelType);
            foreach (var page in _cachedPages)
            {
                if (page.GetType() == type)
                {
                    page.BindingContext = null;
                    page.Resources?.Clear();
                    page.Dispose();
                    _cachedPages.Remove(page);
                    // Breaking right after Remove stops the foreach from going on over a modified
                    // list, which would throw.
                    break;
                }
            }

			var log = AppContainer.Container.Resolve<ILogger>();
            log.Debug("Create new: " + type.Name);
            // Activator needs a public parameterless constructor on the page type.
            var view = (BaseContentPage)Activator.CreateInstance(type);

            using (var innerScope = AppContainer.Container.BeginLifetimeScope())
            {
                view.BindingContext = AppContainer.Container.Resolve(contentViewModelType);
            }
            _cachedPages.Add(view);

            return view;

        }

        /// <summary>
        /// Returns null when the name lacks the ViewModel suffix, or when Type.GetType finds no
        /// type of that full name in the calling assembly.
        /// </summary>
        Type CreatePageView(Type viewModelType)
        {
            var typeName = viewModelType.GetTypeInfo().Name;

            if (!typeName.EndsWith("ViewModel"))
            {
                return null;
            }

            var viewFullName = @"Mivovan.Forms.Core.Views.Pages." + typeName.TrimEnd("ViewModel".Length);
            var typeFullName = viewFullName;

            return Type.GetType(typeFullName);
        }
    }
}
