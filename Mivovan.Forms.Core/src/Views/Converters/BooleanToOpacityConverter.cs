using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    public class BooleanToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// True shows the element (opacity 1); false, null or non-bool hides it (opacity 0).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isVisible && isVisible ? 1.0 : 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
