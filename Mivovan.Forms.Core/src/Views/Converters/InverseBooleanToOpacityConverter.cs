using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    public class InverseBooleanToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// True hides the element (opacity 0); false, null or non-bool shows it (opacity 1).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isHidden && isHidden ? 0.0 : 1.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
