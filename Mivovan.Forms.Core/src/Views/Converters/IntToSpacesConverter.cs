/*
 * Renders an integer as runs of spaces, three per unit, for indenting bound text.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    public class IntToSpacesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 turns null into 0, so a null binding yields an empty string; zero
            // and negative counts also yield an empty string.
            var number = System.Convert.ToInt32(value);
            if (number <= 0) return string.Empty;

            var stringBuilder = new StringBuilder();

            // For example, 2 appends two runs, giving six spaces.
            for (var i = 0; i < number; i++)
            {
                stringBuilder.Append("   ");
            }

            return stringBuilder.ToString();

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
