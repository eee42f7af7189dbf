/*
 * Turns a view-model type into a shown view in one of two ways. Navigate resolves the page and
 * hands it to the RootPageView as its main content. NavigateModal, NavigateMobileModal and
 * NavigateContextMenu resolve the page and its view model from the container, initialize the page
 * if it has a lifecycle, and send an open message on the event bus to whichever host listens; they
 * then call OnNavigateTo with the parameter. Every path needs Application.Current.MainPage to be a
 * RootPageView and does nothing otherwise, and errors are logged rather than thrown.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Messages;
using Mivovan.Forms.Core.Views;
using Mivovan.Forms.Core.Views.Pages;
using Mivovan.ViewModels.ControlViewModel;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Services
{
    public class ViewResolveService : IViewResolveService
    {
        private readonly ILogger _logger;
        private readonly IEventBusManager _eventManager;
        private readonly IThreadService _threadService;
        /// <summary>
        /// Each service instance owns its own resolver, which every navigation method uses to map T
        /// to a view.
        /// </summary>
        private readonly ViewResolver _viewResolver = new ViewResolver();

        public ViewResolveService(ILogger logger, IEventBusManager busManager, IThreadService threadService)
        {
            _logger = logger;
            _eventManager = busManager;
            _threadService = threadService;
        }

        /// <summary>
        /// Callers get no task back, so this navigation can't be awaited.
        /// </summary>
        public async void Navigate<T>(object param = null) where T : BasePageViewModel
        {
            if (Application.Current.MainPage is RootPageView rootView)
            {
                try
                {
                    var contentPage = _viewResolver.Resolve<T>();
                    // On the UI thread, navigation starts directly and is not awaited. From any
                    // other thread it is marshalled through InvokeOnMainThread, so the view
                    // changes on the main thread.
                    if (AppContainer.Container.Resolve<IThreadService>().IsOnUIThread())
                        rootView.NavigateToContent(contentPage, param, false);
                    else
                        _threadService.InvokeOnMainThread(async () =>
                        {
                            await rootView.NavigateToContent(contentPage, param, false);
                        });
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Navigation error");
                }
                
            }
        }

        public  void NavigateToAuth<T>() where T : IShowContent
        {
        }

        public async Task NavigateModal<T>(object param = null) where T : BasePageViewModel
        {
            // The method awaits nothing itself, so its returned task finishes once
            // InvokeOnMainThread returns, not when the modal is shown.
            _threadService.InvokeOnMainThread(async () =>
            {
                if (Application.Current.MainPage is RootPageView rootView)
                {
                    try
                    {
                        var page = _viewResolver.Resolve<T>();
                        // Init is awaited before the view model is resolved and the message is
                        // sent, so the page is ready by the time the host displays it.
                        if (page is IViewLifecicle pageLifecicle)
                            await pageLifecicle.Init();
                        var vm = AppContainer.Container.Resolve<T>();

                        // Example: an ExtendedPageInfo with PageName "Notes" gives the modal the
                        // title "Notes", while any other param, or null, gives an empty title.
                        var extInfo = param as ExtendedPageInfo;
                        
                        var modalMessage = new OpenModalWindowMessage()
                        {
                            Title = extInfo?.PageName ?? "",
                            DropView = page,
                            BindingContext = vm
                        };

                        _eventManager.Send(modalMessage);

                        // The view model receives param only after the open message has been sent,
                        // so the view has already been handed to the host.
                        await vm.OnNavigateTo(param);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Navigation error");
                    }
                }
            });
        }

        public async Task NavigateMobileModal<T>(object param = null) where T : BasePageViewModel
        {
            // Follows the same flow as NavigateModal, except that the title is always empty and
            // param is used only for OnNavigateTo.
            _threadService.InvokeOnMainThread(async () =>
            {
                if (Application.Current.MainPage is RootPageView rootView)
                {
                    try
                    {
                        var page = _viewResolver.Resolve<T>();
                        if (page is IViewLifecicle pageLifecicle)
                            await pageLifecicle.Init();
                        var vm = AppContainer.Container.Resolve<T>();

                        var modalMessage = new OpenModalWindowMessage()
                        {
                            Title = "",
                            DropView = page,
                            BindingContext = vm
                        };

                        _eventManager.Send(modalMessage);

                        await vm.OnNavigateTo(param);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Navigation error");
                    }
                }
            });
        }

        public async Task NavigateContextMenu<T>(object hostRectangle, object position,  object param) where T : BasePageViewModel
        {
            _threadService.InvokeOnMainThread(async () =>
            {
                if (Application.Current.MainPage is RootPageView rootView)
                {
                    try
                    {
                        var page = _viewResolver.Resolve<T>();
                        if (page is IViewLifecicle pageLifecicle)
                            await pageLifecicle.Init();
                        var vm = AppContainer.Container.Resolve<T>();
                        // This check comes after the page's Init. So if the rectangle or position
                        // is missing, the page is initialized but nothing is shown, and
                        // OnNavigateTo isn't called.
                        if (position is null || hostRectangle is null) return;
                        // These are unboxing casts: a value that isn't a Rectangle or Point throws
                        // InvalidCastException, which the catch below logs.
                        var rect = (Rectangle) hostRectangle;
                        var point = (Point) position;

                        var modalMessage = new OpenContextMenu
                        {
                            DropView = page,
                            PositionRectangle = rect,
                            BindingContext = vm,
                            Position = point,
                            IsOpen = true
                        };

                        _eventManager.Send(modalMessage);

                        await vm.OnNavigateTo(param);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Navigation error");
                    }
                }
            });
        }
    }
}
