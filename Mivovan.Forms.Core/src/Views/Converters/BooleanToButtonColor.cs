using System;
using System.Globalization;
using Mivovan.Forms.Core.Resources.StyleResources;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    public class BooleanToButtonColor : IValueConverter
    {
        /// <summary>
        /// An available action gets the link colour of the other buttons; anything else the
        /// disabled grey.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isEnabled && isEnabled
                ? AppColors.ReaderLinksOrIconsColor
                : AppColors.BottomBarsDisabledNavigationButtonsTextColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
