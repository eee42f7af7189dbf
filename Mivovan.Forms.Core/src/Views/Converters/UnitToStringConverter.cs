/*
 * Formats a bound nullable integer as text, and shows a fixed word instead of a number when no
 * count applies.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    class UnitToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var input = (int?)value;

            // Null and every negative value get that label; zero and positive values print as
            // digits.
            if (!input.HasValue || input.Value < 0) 
            {
                return "Все";
            }

            return input.Value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
