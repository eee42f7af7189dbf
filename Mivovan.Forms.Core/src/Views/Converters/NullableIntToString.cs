/*
 * Formats a bound nullable integer as text for display.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    class NullableIntToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var input = (int?)value;

            // A null binding shows as "0", the same text as an actual zero, so the two look the
            // same on screen.
            if (!input.HasValue) 
            {
                return "0";
            }

            return input.Value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
