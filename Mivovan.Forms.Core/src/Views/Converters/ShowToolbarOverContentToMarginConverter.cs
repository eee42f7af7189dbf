/*
 * Chooses a top margin from a bool binding: true gives a zero margin, and false takes the top
 * inset from the converter parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    class ShowToolbarOverContentToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            var margin = 0;

            // A missing, non-string or unparsable parameter leaves the margin at 0.
            if(parameter != null)
            {
                try
                {
                    margin = int.Parse((string)parameter);
                }
                catch (Exception)
                {
                }
            }

            // Defaults to true, so a null or non-bool value gives Thickness(0).
            bool showToolbarOverContent = true;

            if(value != null)
            {
                try
                {
                    showToolbarOverContent = (bool)value;
                }
                catch (InvalidCastException)
                {
                }
            }


            // For example, value false with parameter "56" gives Thickness(0, 56, 0, 0), which
            // offsets only the top.
            return showToolbarOverContent
                ? new Thickness(0)
                : new Thickness(0, margin, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
