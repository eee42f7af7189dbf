/*
 * Shows a shop page that, when tapped, records an analytics event and opens the shop URL from app
 * constants. The four services are resolved once from the shared Autofac container in the
 * constructor. The binding context is captured as a typed view model whenever it changes.
 */
using System;
using Xamarin.Forms.Xaml;
using Autofac;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Interfaces;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Pages
{
    public partial class ShopPage : BaseContentPage, IEventBusSubscriber
    {
        readonly IEventBusManager _eventBus;
        readonly IAppConst        _appConst;
        readonly IExternalLinkHandler _externalLinkHandler;
        readonly IAnalytics       _analytics;
        ShopPageViewModel         _viewModel;
        
        public ShopPage()
        {
            InitializeComponent();

            // The container must already hold registrations for these four services, or Resolve
            // throws and the page cannot be built.
            _appConst = AppContainer.Container.Resolve<IAppConst>();
            _eventBus = AppContainer.Container.Resolve<IEventBusManager>();
            _externalLinkHandler = AppContainer.Container.Resolve<IExternalLinkHandler>();
            _analytics = AppContainer.Container.Resolve<IAnalytics>();
        }

        public void MessageReceived(object message)
        {
        }
        
        /// <summary>
        /// Nothing here is awaited, so the whole handler runs synchronously on the tapping thread.
        /// </summary>
        async void GoShop_Tapped(object sender, EventArgs eventArgs)
        {
            _analytics.LogEvent("go_to_web_shop");
            
            // WPF and GTK backends open the link through the injected handler; every other
            // platform uses Device.OpenUri.
            if (Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "GTK")
            {
                // Windows WPF (or GTK)
                _externalLinkHandler.OpenLink(_appConst.ShopUrl);
            }
            else
            {
                // The Uri constructor throws UriFormatException if ShopUrl is not a valid absolute
                // URI.
                Device.OpenUri(new Uri(_appConst.ShopUrl));
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null or differently typed context leaves the previously stored view model in
            // place.
            if (!(BindingContext is ShopPageViewModel viewModel))
                return;

            _viewModel = viewModel;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
