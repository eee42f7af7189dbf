/*
 * Shows one shop book tile whose cover and label sit either stacked or side by side, depending on
 * the vertical-list setting and the display size. Services come from the app container at
 * construction, and the view subscribes itself to list-mode messages so it can re-apply the layout
 * when the mode changes. When the binding context becomes a ShopItemViewModel, its values are
 * copied into the child controls, and taps run that view model's book click command.
 */
using System;
using Autofac;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.ShopControls
{
    public partial class ShopItemView : StackLayout, IEventBusSubscriber
    {
        private readonly INavigationService _navigationService;
        private readonly IAppSettings _appSettings;
        private readonly IEventBusManager _eventBus;

        public ShopItemView()
        {
            InitializeComponent();

            _navigationService = AppContainer.Container.Resolve<INavigationService>();
            _appSettings = AppContainer.Container.Resolve<IAppSettings>();
            _eventBus = AppContainer.Container.Resolve<IEventBusManager>();

            _eventBus.Unsubscribe<ChangeListModeMessage>(this);
            _eventBus.Subscribe<ChangeListModeMessage>(this);

            // Vertical is the default; only small displays can switch to horizontal here.
            shopItemBlock.Orientation = StackOrientation.Vertical;

            if (DisplayMetric.IsSmallDisplay)
            {
                if (_appSettings.Settings.IsListViewVertical)
                {
                    shopItemBlock.Orientation = StackOrientation.Horizontal;
                    // Side by side, the label sits right of the cover, so it gets a left gap;
                    // stacked, it gets a top gap instead.
                    labelBlock.SetValue(MarginProperty, new Thickness(20, 0, 0, 0));
                }
                else
                {
                    labelBlock.SetValue(MarginProperty, new Thickness(0, 10, 0, 0));
                }
            }
            else
            {
                // Large displays keep the vertical stack and only get a fixed cover size.
                cover.WidthRequest = 156;
                cover.HeightRequest = 220;
            }
        }
        
        public void MessageReceived(object message)
        {
            if (message == null)
            {
                return;
            }

            if (message is ChangeListModeMessage)
            {
                // Unlike the constructor, this does not check the display size, so a large display
                // also changes orientation and margins after a mode change.
                if (_appSettings.Settings.IsListViewVertical)
                {
                    shopItemBlock.Orientation = StackOrientation.Horizontal;
                    labelBlock.Margin = new Thickness(20, 0, 0, 0);
                }
                else
                {
                    shopItemBlock.Orientation = StackOrientation.Vertical;
                    labelBlock.Margin = new Thickness(0, 10, 0, 0);
                }
            }
        }

        /// <summary>
        /// Does nothing when the context is not a ShopItemViewModel or it has no command.
        /// </summary>
        public void BookTapped(object sender, EventArgs e)
        {
            (BindingContext as ShopItemViewModel)?.BookClickCommand?.Execute(null);
        }

        #region Override methods

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context type leaves the child controls showing their previous values.
            if (!(BindingContext is ShopItemViewModel viewModel))
            {
                return;
            }

            // SetValue copies the current values instead of binding to them, so later changes on
            // the view model are not shown until the context changes again.
            coverImage.SetValue(CrossCachedImage.SourceProperty, viewModel.Book.Cover);
            slug.SetValue(IsVisibleProperty, viewModel.SlugIsVisible);
            label.SetValue(Label.FormattedTextProperty, viewModel.FormattedText);
            button.SetValue(FlatButton.CommandProperty, viewModel.BookClickCommand);
        }

        private void ProductTapped(object sender, EventArgs e)
        {
            var viewModel = BindingContext as ShopItemViewModel;
        }

        #endregion
    }
}
