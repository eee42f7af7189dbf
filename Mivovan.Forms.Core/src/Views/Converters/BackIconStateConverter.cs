/*
 * Picks the navigation icon image for a bound NavigationIconState and returns the path that
 * ImageHelper builds for it. A null value, a value of another type and any unlisted state all fall
 * back to the back icon.
 */
using System;
using System.Globalization;
using Mivovan.Forms.Core.Views.Helpers;
using Mivovan.ViewModels;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    public class BackIconStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            NavigationIconState state;
            // A null binding falls back to the back icon instead of failing the cast.
            if (value == null)
            {
                state = NavigationIconState.BackIcon;
            }
            else
            {
                try
                {
                    state = (NavigationIconState)value;
                }
                catch (InvalidCastException)
                {
                    state = NavigationIconState.BackIcon;
                }
            }

            var imageNameBack = "_back.png";
            var imageNameBurger = "_burger.png";

            switch (state)
            {
                case NavigationIconState.BackIcon: return ImageHelper.GetImageSource(imageNameBack);
                // Menu is the only state that gets the burger image; for example,
                // NavigationIconState.Menu yields GetImageSource("_burger.png").
                case NavigationIconState.Menu: return ImageHelper.GetImageSource(imageNameBurger);

                default:
                    return ImageHelper.GetImageSource(imageNameBack);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
