/*
 * Hosts one BookView in an absolute layout and sizes it from the display size and the list
 * orientation in the resolved app settings. Whenever a BookItemViewModel becomes the binding
 * context, the book view's opacity is reset to 1 and it is raised to the top.
 */
using Autofac;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Core.Services.Helper;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.SchoolbagControls
{
	public class DemoItemView : AbsoluteLayout
	{
		private readonly IAppSettings _appSettings;
		/// <summary>
		/// Read once for the type, so every instance uses the same display-size result.
		/// </summary>
		private static bool _isSmallDisplay = DisplayMetric.IsSmallDisplay;

        private BookView _bookView = new BookView
        {
            Opacity = 1
        };

        public DemoItemView()
        {
            _appSettings = AppContainer.Container.Resolve<IAppSettings>();

            // On a small display a vertical list lets the book fill the width, a horizontal one
            // makes it 135 wide, and any other display makes it 156 wide.
            if (_isSmallDisplay)
            {
                if (_appSettings.Settings.IsListViewVertical)
                {
                    _bookView.HorizontalOptions = LayoutOptions.FillAndExpand;
                }
                else
                {
                    _bookView.WidthRequest = 135;
                }
            }
            else
            {
                _bookView.WidthRequest = 156;
            }

            Children.Add(_bookView);
        }

        protected override void OnBindingContextChanged()
        {
            if (BindingContext is BookItemViewModel)
            {
                _bookView.Opacity = 1;
                // Puts the book view on top of any other children.
                RaiseChild(_bookView);
            }

            base.OnBindingContextChanged();
        }
    }
}
