using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    public class InverseBooksCountToBoolean : IValueConverter
    {
        /// <summary>
        /// True when there are no books (a count of 0 or no count at all), false otherwise.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is int count && count > 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
