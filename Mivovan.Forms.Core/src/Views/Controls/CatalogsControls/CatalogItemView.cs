/*
 * Wraps one catalog item view in an absolute layout. Its size is set once, at construction, from
 * the small-display flag and the app's list-orientation setting. Whenever a catalog item view
 * model becomes the binding context, the view is made fully opaque and brought to the front.
 */
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels.ItemViewModel;
using Autofac;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Mivovan.Forms.Core.Views.Controls.CatalogsControls
{
    public class CatalogItemView : AbsoluteLayout
    {
        /// <summary>
        /// Static, so the display check runs once for the type and is shared by every instance.
        /// </summary>
        private static bool _isSmallDisplay = DisplayMetric.IsSmallDisplay;

        private readonly IAppSettings _appSettings;

        private CatalogsItemView _catalogView = new CatalogsItemView {Opacity = 1};

        public CatalogItemView()
        {
            // Needs the global container to be built before any instance is created.
            _appSettings = AppContainer.Container.Resolve<IAppSettings>();
            // A small display with a vertical list fills the available width, a small display with
            // a horizontal list gets 135, and any other display gets 156.
            if (_isSmallDisplay)
            {
                if (_appSettings.Settings.IsListViewVertical)
                {
                    _catalogView.HorizontalOptions = LayoutOptions.FillAndExpand;
                }
                else
                {
                    _catalogView.WidthRequest = 135.0;
                }
            }
            else
            {
                _catalogView.WidthRequest = 156.0;
            }


            Children.Add(_catalogView);
        }

        protected override void OnBindingContextChanged()
        {
            if (BindingContext is CatalogsItemViewModel)
            {
                _catalogView.Opacity = 1;
                RaiseChild(_catalogView);
            }

            base.OnBindingContextChanged();
        }
        
    }
}
