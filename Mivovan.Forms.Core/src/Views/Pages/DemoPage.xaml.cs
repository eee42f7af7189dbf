/*
 * Code-behind for a page that puts a book list into BookListContainer, with the list view chosen
 * by platform. The constructor loads the XAML and resolves the app settings and event bus from the
 * Autofac container. It then registers the page for ChangeListModeMessage, sets the margins, and
 * shows the container only for a horizontal list. Dispose passes straight to the base class.
 */
using System;
using Autofac;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Forms.Core.Views.Controls.SchoolbagControls;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DemoPage : BaseContentPage, IEventBusSubscriber
    {
        private readonly IEventBusManager _eventBus;
        private readonly IAppSettings     _appSettings;

        #region Constructor

        public DemoPage()
        {
            // This must run first, because BookListContainer and Panel only exist after the XAML
            // is loaded.
            InitializeComponent();

            _appSettings = AppContainer.Container.Resolve<IAppSettings>();
            _eventBus = AppContainer.Container.Resolve<IEventBusManager>();

            // Unsubscribe runs before Subscribe so that any earlier registration of this page is
            // cleared first.
            _eventBus.Unsubscribe<ChangeListModeMessage>(this);
            _eventBus.Subscribe<ChangeListModeMessage>(this);

            BookListContainer.Margin = Device.RuntimePlatform == Device.WPF ? new Thickness(40, 0, 40, 0) : new Thickness(30, 0, 30, 0);
            // On small displays these margins replace the platform ones, so the sides change from
            // 40 or 30 each to 20 on the left and 10 on the right.
            if (DisplayMetric.IsSmallDisplay)
            {
                Panel.Margin             = new Thickness(20, 0, 10, 0);
                BookListContainer.Margin = new Thickness(20, 0, 10, 0);
            }

            // WPF gets its own Windows list view, and every other platform uses DemoListView.
            if (Device.RuntimePlatform == Device.WPF)
            {
                BookListContainer.Content = new DemoListViewWindows();
            }
            else
            {
                BookListContainer.Content = new DemoListView();
            }

            // The container is hidden when the settings say the list is vertical.
            BookListContainer.IsVisible = !_appSettings.Settings.IsListViewVertical;

        }

        #endregion

        #region Message Receive

        public void MessageReceived(object message)
        {

        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

        }
        #endregion
    }
}
