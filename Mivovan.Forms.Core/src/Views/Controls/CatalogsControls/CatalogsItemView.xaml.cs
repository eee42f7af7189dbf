/*
 * A Xamarin.Forms catalog tile that shows one item's cover image, formatted label and a bought
 * marker. The constructor resolves settings and the event bus from the Autofac container and
 * subscribes the view to catalog update messages. When a CatalogsItemViewModel becomes the binding
 * context, the view copies its cover, text and state and remembers its nomenklatura. Later update
 * messages carrying the same nomenklatura change only the bought marker. Taps on the tile run the
 * view model's get command.
 */
using System;
using Autofac;
using FFImageLoading.Forms;
using Mivovan.Core.Models.DataBaseEntity;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.ItemViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Mivovan.Forms.Core.Views.Controls.CatalogsControls {
    public partial class CatalogsItemView : StackLayout, IEventBusSubscriber {
        private readonly IAppSettings _appSettings;
        private readonly IEventBusManager _eventBus;
        private string _nomenklatura;
        public CatalogsItemView() {
            this.InitializeComponent();
            _appSettings = AppContainer.Container.Resolve<IAppSettings>();
            _eventBus = AppContainer.Container.Resolve<IEventBusManager>();
            _eventBus.Unsubscribe<CatalogsItemUpdateMessage>(this);
            _eventBus.Subscribe<CatalogsItemUpdateMessage>(this);
            layout.Orientation = StackOrientation.Vertical;
            // Small displays keep the default cover size and switch to a horizontal layout only
            // when the vertical list setting is on; other displays stay vertical with a fixed 156
            // by 220 cover.
            if (DisplayMetric.IsSmallDisplay) {
                if (_appSettings.Settings.IsListViewVertical) {
                    layout.Orientation = StackOrientation.Horizontal;
                }
            }
            else {
                cover.WidthRequest = 156;
                cover.HeightRequest = 220;
            }
            label.SetBinding(Label.FormattedTextProperty, "FormattedText");
        }
        public void MessageReceived(object message) {
            if (message == null) {return;}
            if (message is CatalogsItemUpdateMessage) {
                var obj = message as CatalogsItemUpdateMessage;
                // Until a view model is bound, _nomenklatura is null, so only messages whose
                // Nomenklatura is also null match.
                if (obj.Nomenklatura == _nomenklatura) {
                    SetBoughtState(obj.State);
                }
            }
        }
        protected override void OnBindingContextChanged() {
            var obj = BindingContext as CatalogsItemViewModel;
            if (obj == null) {return;}
            // Stored so MessageReceived can match later updates to this item.
            _nomenklatura = obj.Nomenklatura;
            coverImage.SetValue(CrossCachedImage.SourceProperty, obj.Cover);
            label.SetValue(Label.FormattedTextProperty, obj.FormattedText);
            SetBoughtState(obj.CatalogsEntity.CatalogState);
        }
        private void SetBoughtState(ShowcaseState state) {
            // Only Bought shows the marker at full opacity; every other state hides it and sets
            // opacity to 0.
            var opacity = state == ShowcaseState.Bought;
            isBought.IsVisible = opacity;
            isBought.SetValue(VisualElement.OpacityProperty, opacity ? 1.0 : 0.0);
        }
        /// <summary>
        /// BookTapped and GetBookTapped run the same command; a missing view model or command
        /// leaves the tap with no effect.
        /// </summary>
        public void BookTapped(object sender, EventArgs e) {
            (BindingContext as CatalogsItemViewModel)?.GetCommand?.Execute(null);
        }
        public void GetBookTapped(object sender, EventArgs e) {
            (BindingContext as CatalogsItemViewModel)?.GetCommand?.Execute(null);
        }
        public void EmptyTapped(object sender, EventArgs e) {
            // Catch the tap event
        }
    }
}
