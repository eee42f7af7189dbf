/*
 * Hosts one BookView in an AbsoluteLayout and fixes its width once, at construction. On small
 * displays, the vertical-list setting lets the book fill the width; otherwise it is 135. Larger
 * displays always use 156. Binding a BookItemViewModel makes the book fully opaque and brings it
 * to the top of the child order.
 */
using System.Diagnostics.CodeAnalysis;

using Autofac;

using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.SchoolbagControls
{
    [SuppressMessage("Major Design", "CA1001:Types that own disposable fields should be disposable", Justification = "<Pending>")]
    public class SchoolBagItemView : AbsoluteLayout
    {
        private readonly IAppSettings _appSettings;
        private BookView _bookView = new BookView { Opacity = 1 };

        /// <summary>
        /// Set once for the type, so every instance uses the value read at first use.
        /// </summary>
        private static bool _isSmallDisplay = DisplayMetric.IsSmallDisplay;

        public SchoolBagItemView()
        {
            _appSettings = AppContainer.Container.Resolve<IAppSettings>();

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

                RaiseChild(_bookView);
            }

            base.OnBindingContextChanged();
        }
    }
}
