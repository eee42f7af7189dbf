/*
 * Gives the highlight colour for text from a selection flag: light blue when the text is selected,
 * white otherwise.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    class IsTextSelectedToColorConverter : IValueConverter
    {
        /// <summary>
        /// White unless the value is exactly true; null or non-bool also gives white.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var defaultColor = Color.White;

            bool isSelected;
            // Unboxing a null value throws NullReferenceException, and the filter catches it along
            // with a wrong-type cast, so neither exception reaches the binding.
            try
            {
                isSelected = (bool)value;
            }
            catch (Exception e) when (e is InvalidCastException || e is NullReferenceException)
            {
                return defaultColor;
            }

            return isSelected ? Color.FromHex("#3399FF") : defaultColor;
        }

        /// <summary>
        /// Converting back throws, so only one-way bindings may use this converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
