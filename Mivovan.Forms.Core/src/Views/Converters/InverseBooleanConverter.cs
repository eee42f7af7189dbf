/*
 * Negates a bound bool in both directions, so the same converter works for two-way bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        private bool Convert(object value)
        {
            // Null and any non-bool count as false, so they come out as true; for example, false
            // gives true and "abc" gives true.
            var boolValue = false;
            try
            {
                boolValue = value is bool && (bool)value;
            }
            catch (InvalidCastException) {}

            return !boolValue;
        }
    }
}
